using Avalonia.Controls;

namespace SukiUI.Demo.Features.ControlsLibrary.Dialogs;

/// <summary>
/// SetSchedulerViewModel's dialog content: the cancel note, the date, the time, Cancel and Save.
/// </summary>
public partial class SetSchedulerView : UserControl
{
    public SetSchedulerView()
    {
        InitializeComponent();
    }
}
