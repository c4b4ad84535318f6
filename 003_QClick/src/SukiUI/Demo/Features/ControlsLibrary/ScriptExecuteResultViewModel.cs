using CommunityToolkit.Mvvm.ComponentModel;
using QClick.Models;

namespace SukiUI.Demo.Features.ControlsLibrary;

/// <summary>
/// The History page's view model; one instance, which GlobalUserData points at the newest run.
/// </summary>
public partial class ScriptExecuteResultViewModel : ViewModelBase
{
    public static ScriptExecuteResultViewModel Instance { get; } = new();

    [ObservableProperty] private QScriptExecuteResult? _selectedScriptsResult;
}
