/*
 * Holds a busy flag toggled by an async command, plus independent DateTimeOffset and DateTime
 * selections.
 */
using System;
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class MiscViewModel
{
    public bool IsBusy { get; set; }

    public IAsyncRelayCommand ToggleBusyCommand { get; }

    public DateTimeOffset SelectedDateTimeOffset { get; set; }

    public DateTime SelectedDateTime { get; set; }
}
