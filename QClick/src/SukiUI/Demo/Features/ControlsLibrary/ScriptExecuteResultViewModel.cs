using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Services.LanguageServices;
using SukiUI.Dialogs;

namespace SukiUI.Demo.Features.ControlsLibrary;

/// <summary>
/// The History page's view model; one instance, which GlobalUserData points at the newest run.
/// </summary>
public partial class ScriptExecuteResultViewModel : ViewModelBase
{
    public static ScriptExecuteResultViewModel Instance { get; } = new();

    [ObservableProperty] private QScriptExecuteResult? _selectedScriptsResult;
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _totalHistorySizeText = string.Empty;

    /// <summary>
    /// The start hands in its service; deleting a synced record and cancelling a task call it.
    /// </summary>
    public QClickApiService? ApiService { get; set; }

    private readonly LanguageService _languageService = new();
    private readonly SukiDialogManager _dialogManager = new();
    private ObservableCollection<QScriptExecuteResult>? _watched;

    private ScriptExecuteResultViewModel() => _ = Refresh();

    /// <summary>
    /// The last 100 runs, newest first.
    /// </summary>
    public List<QScriptExecuteResult> Histories => GlobalUserData.scripts_result.OrderByDescending(x => x.StartAt).Take(100).ToList();

    public string HistoryCountText => $"({GlobalUserData.scripts_result.Count})";

    /// <summary>
    /// Follows GlobalUserData.scripts_result, also when sign-in replaces it with the saved one; the
    /// selection stays when the record is still listed, else it moves to the newest run.
    /// </summary>
    public async Task Refresh()
    {
        if (_watched != GlobalUserData.scripts_result)
        {
            if (_watched != null)
                _watched.CollectionChanged -= OnResultsChanged;
            _watched = GlobalUserData.scripts_result;
            _watched.CollectionChanged += OnResultsChanged;
        }
        // Cleared first: the list takes the selection again from its new items.
        var selected = SelectedScriptsResult;
        SelectedScriptsResult = null;
        OnPropertyChanged(nameof(Histories));
        OnPropertyChanged(nameof(HistoryCountText));
        SelectedScriptsResult = selected != null && Histories.Contains(selected) ? selected : Histories.FirstOrDefault();
        var size = await QHelper.GetDirectorySizeAsync(AppPaths.GetAppConfigDirectory("histories"));
        TotalHistorySizeText = $"{_languageService.GetString("Common_TotalHistorySize")} {size.FormatBytes()}";
    }

    private void OnResultsChanged(object? sender, NotifyCollectionChangedEventArgs e) => _ = Refresh();

    [RelayCommand]
    private async Task DeleteHistory(string id)
    {
        if (GlobalUserData.scripts_result.FirstOrDefault(x => x.ID == id) is { } record)
            await Remove(record);
        GlobalUserData.UpdateExecuteScriptResult();
    }

    [RelayCommand]
    private async Task DeleteAllHistory()
    {
        foreach (var record in GlobalUserData.scripts_result.ToList())
            await Remove(record);
        GlobalUserData.UpdateExecuteScriptResult();
    }

    /// <summary>
    /// The record, its folder and, when it was synced, its cloud copy.
    /// </summary>
    private async Task Remove(QScriptExecuteResult record)
    {
        if (record.AlreadySync && ApiService != null)
            await ApiService.DeleteHistoryAsync(new { history_reference_id = record.ID });
        if (Directory.Exists(record.FolderPath))
            Directory.Delete(record.FolderPath, true);
        GlobalUserData.scripts_result.Remove(record);
    }

    /// <summary>
    /// Asks the cloud to cancel a queued task; the record turns Cancel when it agrees.
    /// </summary>
    [RelayCommand]
    private async Task RequestCancelTask(string id)
    {
        var record = GlobalUserData.scripts_result.FirstOrDefault(x => x.ID == id);
        if (record == null)
            return;
        if (ApiService == null || !await ApiService.CancelTaskOnCloud(new { history_reference_id = id }))
        {
            ShowMessage(_languageService.GetString("Common_CancelFail"));
            return;
        }
        record.Status = ScriptExecuteResultStatus.Cancel;
        GlobalUserData.UpdateExecuteScriptResult();
        await Refresh();
    }

    /// <summary>
    /// Opens the selected run's folder (its screenshots and log) in the system's file manager.
    /// </summary>
    [RelayCommand]
    private async Task Screenshot(Window? window)
    {
        if (SelectedScriptsResult == null)
            return;
        if (!Directory.Exists(SelectedScriptsResult.FolderPath))
            ShowMessage(_languageService.GetString("WarningScreenShotNotExisted"));
        else if (window != null)
            await window.Launcher.LaunchDirectoryInfoAsync(new DirectoryInfo(SelectedScriptsResult.FolderPath));
    }

    /// <summary>
    /// Shows the selected run's log (log.txt in its folder).
    /// </summary>
    [RelayCommand]
    private async Task LogsDetail()
    {
        if (SelectedScriptsResult == null)
            return;
        var logPath = Path.Combine(SelectedScriptsResult.FolderPath, "log.txt");
        if (!File.Exists(logPath))
        {
            ShowMessage(_languageService.GetString("WarningScreenShotNotExisted"));
            return;
        }
        var log = new SelectableTextBlock { Text = await File.ReadAllTextAsync(logPath), TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        _dialogManager.CreateDialog()
            .WithTitle(_languageService.GetString("BtnLogsDetail"))
            .WithContent(new ScrollViewer { MaxHeight = 500, Content = log })
            .Dismiss().ByClickingBackground()
            .WithActionButton("OK", _ => { }, true)
            .TryShow();
    }

    private void ShowMessage(string message) =>
        _dialogManager.CreateDialog()
            .WithTitle(_languageService.GetString("Notification"))
            .WithContent(message)
            .Dismiss().ByClickingBackground()
            .WithActionButton("OK", _ => { }, true)
            .TryShow();
}
