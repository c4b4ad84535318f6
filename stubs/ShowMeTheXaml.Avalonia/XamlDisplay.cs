// Stand-in for ShowMeTheXaml.Avalonia's XamlDisplay, written from QClick's callers
// (ShowMeTheXaml/XamlDisplayInternalData.cs, Styles/ShowMeTheXamlStyles.axaml): a control that shows
// the control written inside it through its template, and holds the registered snippets.
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Metadata;

namespace ShowMeTheXaml;

/// <summary>
/// A snippet of markup and the file it comes from.
/// </summary>
public record XamlDisplayInstanceData(string Data, string FileName);

public class XamlDisplay : TemplatedControl
{
    public static readonly StyledProperty<object?> RenderContainerProperty =
        AvaloniaProperty.Register<XamlDisplay, object?>(nameof(RenderContainer));

    public static readonly StyledProperty<object?> XamlPopupProperty =
        AvaloniaProperty.Register<XamlDisplay, object?>(nameof(XamlPopup));

    public static readonly StyledProperty<bool> IsEditableProperty =
        AvaloniaProperty.Register<XamlDisplay, bool>(nameof(IsEditable));

    /// <summary>
    /// Snippet key -> markup, as registered by the app.
    /// </summary>
    public static Dictionary<string, XamlDisplayInstanceData> DisplayContent { get; set; } = new();

    /// <summary>
    /// File name -> (prefix -> XML namespace) of the files the snippets come from.
    /// </summary>
    public static Dictionary<string, Dictionary<string, string>> XamlFilesNamespaceAliases { get; set; } = new();

    /// <summary>
    /// What the control shows: the content written inside it. The template presents it, so the
    /// control itself does not take it as a logical child.
    /// </summary>
    [Content]
    public object? RenderContainer
    {
        get => GetValue(RenderContainerProperty);
        set => SetValue(RenderContainerProperty, value);
    }

    public object? XamlPopup
    {
        get => GetValue(XamlPopupProperty);
        set => SetValue(XamlPopupProperty, value);
    }

    public bool IsEditable
    {
        get => GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }
}
