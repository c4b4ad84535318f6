// Stand-in for SukiUI's controls, written from the callers here: each does its visible job
// simply. Their templates are in Theme/SukiControls.axaml.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace SukiUI.Controls;

/// <summary>
/// A bordered, semi-transparent card around its content.
/// </summary>
public class GlassCard : ContentControl
{
}

/// <summary>
/// The header over the content, with a rule between them.
/// </summary>
public class GroupBox : HeaderedContentControl
{
}

/// <summary>
/// While IsBusy, a busy indicator and BusyText cover the content and keep it from being used.
/// </summary>
public class BusyArea : ContentControl
{
    public static readonly StyledProperty<bool> IsBusyProperty =
        AvaloniaProperty.Register<BusyArea, bool>(nameof(IsBusy));

    public static readonly StyledProperty<string> BusyTextProperty =
        AvaloniaProperty.Register<BusyArea, string>(nameof(BusyText));

    public bool IsBusy
    {
        get => GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public string BusyText
    {
        get => GetValue(BusyTextProperty);
        set => SetValue(BusyTextProperty, value);
    }
}

/// <summary>
/// A bar coloured by Severity showing Title; when IsClosable, its close button hides it.
/// </summary>
public class InfoBar : TemplatedControl
{
    public static readonly StyledProperty<string> TitleProperty =
        AvaloniaProperty.Register<InfoBar, string>(nameof(Title));

    public static readonly StyledProperty<NotificationType> SeverityProperty =
        AvaloniaProperty.Register<InfoBar, NotificationType>(nameof(Severity));

    public static readonly StyledProperty<bool> IsClosableProperty =
        AvaloniaProperty.Register<InfoBar, bool>(nameof(IsClosable), true);

    public string Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public NotificationType Severity
    {
        get => GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public bool IsClosable
    {
        get => GetValue(IsClosableProperty);
        set => SetValue(IsClosableProperty, value);
    }

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Button>("PART_CloseButton") is { } close)
            close.Click += (_, _) => SetCurrentValue(IsVisibleProperty, false);
    }
}

/// <summary>
/// Hosts a page's content.
/// </summary>
public class SukiStackPage : ContentControl
{
    protected override Type StyleKeyOverride => typeof(ContentControl);
}

/// <summary>
/// A window whose title bar can be hidden (IsTitleBarVisible false leaves only the border).
/// </summary>
public class SukiWindow : Window
{
    public static readonly StyledProperty<bool> IsTitleBarVisibleProperty =
        AvaloniaProperty.Register<SukiWindow, bool>(nameof(IsTitleBarVisible), true);

    public bool IsTitleBarVisible
    {
        get => GetValue(IsTitleBarVisibleProperty);
        set => SetValue(IsTitleBarVisibleProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(Window);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == IsTitleBarVisibleProperty)
            SystemDecorations = change.GetNewValue<bool>() ? SystemDecorations.Full : SystemDecorations.BorderOnly;
    }
}

/// <summary>
/// One entry of a SettingsLayout: a header over its content.
/// </summary>
public class SettingsLayoutItem : AvaloniaObject
{
    public static readonly StyledProperty<string> HeaderProperty =
        AvaloniaProperty.Register<SettingsLayoutItem, string>(nameof(Header));

    public static readonly StyledProperty<object> ContentProperty =
        AvaloniaProperty.Register<SettingsLayoutItem, object>(nameof(Content));

    public string Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public object Content
    {
        get => GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }
}

/// <summary>
/// Shows its Items stacked: each header over its content in a card. The content keeps the
/// layout's DataContext.
/// </summary>
public class SettingsLayout : UserControl
{
    private ObservableCollection<SettingsLayoutItem> _items;
    private readonly List<GlassCard> _cards = new();

    public ObservableCollection<SettingsLayoutItem> Items
    {
        get => _items;
        set
        {
            if (_items != null)
                _items.CollectionChanged -= OnItemsChanged;
            _items = value;
            if (_items != null)
                _items.CollectionChanged += OnItemsChanged;
            Rebuild();
        }
    }

    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

    private void Rebuild()
    {
        // A content control can have one parent only, so the old cards let go of it first.
        foreach (var card in _cards)
            card.Content = null;
        _cards.Clear();

        var panel = new StackPanel { Spacing = 24 };
        foreach (var item in _items ?? new ObservableCollection<SettingsLayoutItem>())
        {
            var header = new TextBlock { FontSize = 18, FontWeight = FontWeight.SemiBold, Margin = new Thickness(4, 0, 0, 10) };
            header.Bind(TextBlock.TextProperty, item.GetObservable(SettingsLayoutItem.HeaderProperty));
            var card = new GlassCard { Content = item.Content };
            _cards.Add(card);
            panel.Children.Add(new StackPanel { Children = { header, card } });
        }
        Content = panel;
    }
}
