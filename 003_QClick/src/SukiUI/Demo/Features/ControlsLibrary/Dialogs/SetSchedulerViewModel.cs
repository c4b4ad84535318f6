using System;
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary.Dialogs;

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
}
