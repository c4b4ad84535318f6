// Stand-in for SukiUI's toasts, written from the callers here: shown through Avalonia's
// WindowNotificationManager on the app's active window (else its main window).
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using SukiUI.Dialogs;

namespace SukiUI.Toasts;

public interface ISukiToastManager
{
    SukiToastBuilder CreateInfoToast();
    bool TryQueue(Notification toast);
}

public class SukiToastBuilder(ISukiToastManager manager, NotificationType type)
{
    private string _title;
    private object _content;

    public SukiToastBuilder WithTitle(string title)
    {
        _title = title;
        return this;
    }

    public SukiToastBuilder WithContent(object content)
    {
        _content = content;
        return this;
    }

    public bool Queue() => manager.TryQueue(new Notification(_title, _content?.ToString(), type));
}

public class SukiToastManager : ISukiToastManager
{
    private static readonly ConditionalWeakTable<Window, WindowNotificationManager> Managers = new();

    public SukiToastBuilder CreateInfoToast() => new(this, NotificationType.Information);

    /// <summary>
    /// False when no window is there to show it on.
    /// </summary>
    public bool TryQueue(Notification toast)
    {
        if (SukiDialogManager.FindHostWindow() is not { } window)
            return false;
        Managers.GetValue(window, w =>
        {
            // Show drops what comes before the manager's template is applied.
            var manager = new WindowNotificationManager(w) { Position = NotificationPosition.BottomRight };
            manager.ApplyTemplate();
            return manager;
        }).Show(toast);
        return true;
    }
}
