/*
 * Exposes a single getter-only command for closing a dialog.
 */
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary.Dialogs;

public partial class VmDialogViewModel
{
    public IRelayCommand CloseDialogCommand { get; }
}
