using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using SukiUI.Dialogs;
using SukiUI.Models;
using SukiUI.Toasts;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class ButtonsViewModel(ISukiDialogManager manager, ISukiToastManager toastManager) : ViewModelBase
{

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isEnabled = true;

    [RelayCommand]
    private async Task ButtonClicked()
    {
        // IsBusy stays true for the whole one-second delay, so bound controls show the busy state
        // until it finishes.
        IsBusy = true;
        await Task.Delay(1000);
        IsBusy = false;
        // The toast is queued only after IsBusy is cleared, so it appears once the busy state has
        // ended.
        toastManager.CreateInfoToast()
            .WithTitle("Button Clicked!")
            .WithContent("This button has been clicked!")
            .Queue();
    }
}
