using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using QClick.Services.LanguageServices;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace SukiUI.Demo.Features.ControlsLibrary.Dialogs;

/// <summary>
/// The scheduler of a cloud run: a date and a time (local). Save hands a time within a month from
/// now to onSave and closes the dialog; any other time is refused with a toast.
/// </summary>
public partial class SetSchedulerViewModel
{
    public DateTime? SelectedDateTimeOffset { get; set; }

    /// <summary>
    /// Evaluated on every read, so the allowed range moves with the clock rather than being fixed
    /// when the dialog opens.
    /// </summary>
    public DateTime MinDate => DateTime.Now;
    /// <summary>
    /// Upper bound is one year after the current moment at the time of each read.
    /// </summary>
    public DateTime MaxDate => DateTime.Now.AddYears(1);

    public TimeSpan SelectedTime { get; set; }
    
    public IRelayCommand CancelCommand { get; }
    public IRelayCommand SaveAndCloseCommand { get; }

    public SetSchedulerViewModel(ISukiDialog dialog, Func<DateTime, Task> onSave, ISukiToastManager toastManager)
    {
        // A quarter of an hour ahead at first: a task can be cancelled until 10 minutes before it.
        var start = DateTime.Now.AddMinutes(15);
        SelectedDateTimeOffset = start.Date;
        SelectedTime = new TimeSpan(start.Hour, start.Minute, 0);
        CancelCommand = new RelayCommand(dialog.Dismiss);
        SaveAndCloseCommand = new AsyncRelayCommand(async () =>
        {
            var at = SelectedDateTimeOffset?.Date + SelectedTime;
            if (at == null || at <= DateTime.Now || at > DateTime.Now.AddMonths(1))
            {
                var languageService = new LanguageService();
                toastManager.CreateInfoToast().WithTitle(languageService.GetString("Notification"))
                    .WithContent(languageService.GetString("Common_MessageWrongScheduler")).Queue();
                return;
            }
            dialog.Dismiss();
            await onSave(at.Value);
        });
    }

    /// <summary>
    /// Shows the scheduler in a dialog over the app's window.
    /// </summary>
    public static bool Show(ISukiDialogManager dialogManager, ISukiToastManager toastManager, Func<DateTime, Task> onSave)
    {
        var builder = dialogManager.CreateDialog().WithTitle(new LanguageService().GetString("Common_SchedulerSetUp"));
        return builder.WithContent(new SetSchedulerView { DataContext = new SetSchedulerViewModel(builder.Dialog, onSave, toastManager) }).TryShow();
    }
}
