/*
 * Stores an info bar's closable, opaque and open flags, plus a command tied to the open state.
 */
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class InfoBarViewModel
{
    public IRelayCommand RefreshIsOpenStatusCommand { get; }
    public bool IsClosable { get; set; }
    public bool IsOpaque { get; set; }
    public bool IsOpen { get; set; }
}
