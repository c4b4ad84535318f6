// Stand-in for SukiUI's dialogs, written from the callers here: a dialog card over a dimmed
// backdrop in the overlay layer of the app's active window (else its main window).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace SukiUI.Dialogs;

public interface ISukiDialog
{
    object Title { get; }
    object Content { get; }
    void Dismiss();
}

public interface ISukiDialogManager
{
    SukiDialogBuilder CreateDialog();
    bool TryShowDialog(SukiDialog dialog);
    bool TryDismissDialog(ISukiDialog dialog);
}

public class SukiDialog : ISukiDialog
{
    internal ISukiDialogManager Manager;
    public object Title { get; set; }
    public object Content { get; set; }
    public bool CanDismissWithBackgroundClick { get; set; }
    public List<(object Content, Action<ISukiDialog> OnClicked, bool DismissOnClick)> ActionButtons { get; } = new();
    public void Dismiss() => Manager?.TryDismissDialog(this);
}

public class SukiDialogBuilder(ISukiDialogManager manager)
{
    public SukiDialog Dialog { get; } = new() { Manager = manager };

    public SukiDialogBuilder WithTitle(object title)
    {
        Dialog.Title = title;
        return this;
    }

    public SukiDialogBuilder WithContent(object content)
    {
        Dialog.Content = content;
        return this;
    }

    public SukiDialogBuilder WithActionButton(object content, Action<ISukiDialog> onClicked, bool dismissOnClick = false)
    {
        Dialog.ActionButtons.Add((content, onClicked, dismissOnClick));
        return this;
    }

    public DismissBuilder Dismiss() => new(this);

    public bool TryShow() => manager.TryShowDialog(Dialog);

    public class DismissBuilder(SukiDialogBuilder builder)
    {
        public SukiDialogBuilder ByClickingBackground()
        {
            builder.Dialog.CanDismissWithBackgroundClick = true;
            return builder;
        }
    }
}

public class SukiDialogManager : ISukiDialogManager
{
    private readonly Dictionary<ISukiDialog, (OverlayLayer Layer, Control View)> _shown = new();

    public SukiDialogBuilder CreateDialog() => new(this);

    /// <summary>
    /// False when no window is there to show it on.
    /// </summary>
    public bool TryShowDialog(SukiDialog dialog)
    {
        // In this stub the dialog goes into the overlay layer of the active window. SukiUI instead
        // shows dialogs only in a SukiDialogHost whose Manager is this manager.
        if (FindHostWindow() is not { } window || OverlayLayer.GetOverlayLayer(window) is not { } layer)
            return false;
        dialog.Manager = this;
        var view = BuildView(dialog);
        // The overlay layer is a canvas: the backdrop takes its size to cover the window.
        view.Bind(Layoutable.WidthProperty, layer.GetObservable(Visual.BoundsProperty, b => b.Width));
        view.Bind(Layoutable.HeightProperty, layer.GetObservable(Visual.BoundsProperty, b => b.Height));
        layer.Children.Add(view);
        _shown[dialog] = (layer, view);
        return true;
    }

    public bool TryDismissDialog(ISukiDialog dialog)
    {
        if (!_shown.Remove(dialog, out var shown))
            return false;
        shown.Layer.Children.Remove(shown.View);
        return true;
    }

    // Without a desktop lifetime (headless tests), the windows opened since the first manager.
    private static readonly List<Window> OpenWindows = new();

    static SukiDialogManager()
    {
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (window, _) => OpenWindows.Add((Window)window));
        Window.WindowClosedEvent.AddClassHandler(typeof(Window), (window, _) => OpenWindows.Remove((Window)window));
    }

    /// <summary>
    /// The active window, else the main (first open) one.
    /// </summary>
    internal static Window FindHostWindow()
    {
        var desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        var windows = desktop?.Windows ?? OpenWindows;
        return windows.FirstOrDefault(w => w.IsActive) ?? desktop?.MainWindow ?? windows.FirstOrDefault();
    }

    private Control BuildView(SukiDialog dialog)
    {
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var action in dialog.ActionButtons)
        {
            var button = new Button { Content = action.Content, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            button.Click += (_, _) =>
            {
                action.OnClicked?.Invoke(dialog);
                if (action.DismissOnClick)
                    TryDismissDialog(dialog);
            };
            buttons.Children.Add(button);
        }

        var card = new Border
        {
            MinWidth = 320,
            MaxWidth = 560,
            Padding = new Thickness(24, 20),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel
            {
                Spacing = 16,
                Children =
                {
                    new TextBlock { Text = dialog.Title?.ToString(), FontSize = 18, FontWeight = FontWeight.SemiBold },
                    dialog.Content is string text ? new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap } : new ContentControl { Content = dialog.Content },
                    buttons
                }
            }
        };
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("SukiPopupBackground"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("SukiBorderBrush"));

        var backdrop = new Panel { Background = new SolidColorBrush(Colors.Black, 0.4), Children = { card } };
        backdrop.PointerPressed += (_, e) =>
        {
            if (dialog.CanDismissWithBackgroundClick && ReferenceEquals(e.Source, backdrop))
                TryDismissDialog(dialog);
        };
        return backdrop;
    }
}
