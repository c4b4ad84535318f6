// Stand-in for SukiUI's theme attached properties, written from the callers here: each has a
// small visible effect.
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace SukiUI.Theme;

public static class TextBoxExtensions
{
    /// <summary>
    /// Text shown inside the box before what is typed (e.g. "https://"); empty shows nothing.
    /// </summary>
    public static readonly AttachedProperty<string> PrefixProperty =
        AvaloniaProperty.RegisterAttached<TextBox, string>("Prefix", typeof(TextBoxExtensions));

    /// <summary>
    /// True adds a button inside the box that clears it.
    /// </summary>
    public static readonly AttachedProperty<bool> AddDeleteButtonProperty =
        AvaloniaProperty.RegisterAttached<TextBox, bool>("AddDeleteButton", typeof(TextBoxExtensions));

    static TextBoxExtensions()
    {
        PrefixProperty.Changed.AddClassHandler<TextBox>((box, e) =>
            box.InnerLeftContent = string.IsNullOrEmpty(e.NewValue as string)
                ? null
                : new TextBlock { Text = (string)e.NewValue, Opacity = 0.6, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        AddDeleteButtonProperty.Changed.AddClassHandler<TextBox>((box, e) =>
        {
            Button delete = null;
            if (e.NewValue is true)
            {
                delete = new Button { Content = "✕", Padding = new Thickness(6, 0), Background = Avalonia.Media.Brushes.Transparent, VerticalAlignment = VerticalAlignment.Center };
                delete.Click += (_, _) => box.Clear();
            }
            box.InnerRightContent = delete;
        });
    }

    public static string GetPrefix(TextBox box) => box.GetValue(PrefixProperty);
    public static void SetPrefix(TextBox box, string value) => box.SetValue(PrefixProperty, value);
    public static bool GetAddDeleteButton(TextBox box) => box.GetValue(AddDeleteButtonProperty);
    public static void SetAddDeleteButton(TextBox box, bool value) => box.SetValue(AddDeleteButtonProperty, value);
}

public static class ButtonExtensions
{
    /// <summary>
    /// While true, a running progress bar stands in for the button's content; the content comes
    /// back (bindings and all) when it turns false.
    /// </summary>
    public static readonly AttachedProperty<bool> ShowProgressProperty =
        AvaloniaProperty.RegisterAttached<Button, bool>("ShowProgress", typeof(ButtonExtensions));

    private static readonly AttachedProperty<IDisposable> ProgressContentProperty =
        AvaloniaProperty.RegisterAttached<Button, IDisposable>("ProgressContent", typeof(ButtonExtensions));

    static ButtonExtensions()
    {
        ShowProgressProperty.Changed.AddClassHandler<Button>((button, e) =>
        {
            button.GetValue(ProgressContentProperty)?.Dispose();
            // Animation priority sits over the local value without replacing it.
            button.SetValue(ProgressContentProperty, e.NewValue is true
                ? button.SetValue(ContentControl.ContentProperty, new ProgressBar { IsIndeterminate = true, MinWidth = 80 }, BindingPriority.Animation)
                : null);
        });
    }

    public static bool GetShowProgress(Button button) => button.GetValue(ShowProgressProperty);
    public static void SetShowProgress(Button button, bool value) => button.SetValue(ShowProgressProperty, value);
}

public static class WrapPanelExtensions
{
    /// <summary>
    /// True makes each child fade in as it comes on screen.
    /// </summary>
    public static readonly AttachedProperty<bool> AnimatedScrollProperty =
        AvaloniaProperty.RegisterAttached<WrapPanel, bool>("AnimatedScroll", typeof(WrapPanelExtensions));

    static WrapPanelExtensions()
    {
        AnimatedScrollProperty.Changed.AddClassHandler<WrapPanel>((panel, e) =>
        {
            if (e.OldValue is true || e.NewValue is not true)
                return;
            foreach (var child in panel.Children)
                FadeInWhenShown(panel, child);
            panel.Children.CollectionChanged += (_, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                    foreach (Control child in args.NewItems)
                        FadeInWhenShown(panel, child);
            };
        });
    }

    private static void FadeInWhenShown(WrapPanel panel, Control child) =>
        child.AttachedToVisualTree += (_, _) =>
        {
            if (GetAnimatedScroll(panel))
                child.Animate(Visual.OpacityProperty, 0d, 1d);
        };

    public static bool GetAnimatedScroll(WrapPanel panel) => panel.GetValue(AnimatedScrollProperty);
    public static void SetAnimatedScroll(WrapPanel panel, bool value) => panel.SetValue(AnimatedScrollProperty, value);
}

public static class ListBoxExtensions
{
    /// <summary>
    /// True marks the selected item with a bar in the primary colour on its left (the style is in
    /// Theme/SukiControls.axaml).
    /// </summary>
    public static readonly AttachedProperty<bool> AddSelectionMarkProperty =
        AvaloniaProperty.RegisterAttached<ListBox, bool>("AddSelectionMark", typeof(ListBoxExtensions));

    public static bool GetAddSelectionMark(ListBox listBox) => listBox.GetValue(AddSelectionMarkProperty);
    public static void SetAddSelectionMark(ListBox listBox, bool value) => listBox.SetValue(AddSelectionMarkProperty, value);
}
