using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using SukiUI.Controls;
using SukiUI.Demo.Features.ControlsLibrary;
using Xunit;

namespace QClick.Tests;

/// <summary>
/// The History page: the run records, their folders and the commands on them.
/// </summary>
[Collection("server")]
public class HistoryTests
{
    private readonly ScriptExecuteResultViewModel _vm = ScriptExecuteResultViewModel.Instance;
    private readonly Window _window;

    /// <summary>
    /// The view model is a singleton. Each test resets app state and gives it a fresh API service.
    /// </summary>
    public HistoryTests(ServerFixture server)
    {
        TestApp.Reset();
        GlobalUserData.userID = "history-user";
        _vm.ApiService = new QClickApiService(server.BaseUrl);
        _window = TestApp.Show(new ScriptExecuteResultView { DataContext = _vm });
    }

    /// <summary>
    /// A run record in the app's list, with its folder and log unless withFolder is false.
    /// </summary>
    private static QScriptExecuteResult AddRecord(string title, int minutesAgo = 0, bool withFolder = true,
        ScriptExecuteResultStatus status = ScriptExecuteResultStatus.Success)
    {
        // Records share the script Id and ReferenceId and differ only in title, time and status.
        var record = new QScriptExecuteResult(new QScript { Id = "s1234", Title = title, ReferenceId = "ref-1", Steps = new() })
        {
            Status = status,
            Message = title + " message",
            StartAt = DateTime.UtcNow.AddMinutes(-minutesAgo).Ticks,
            AlreadySync = true
        };
        if (withFolder)
        {
            Directory.CreateDirectory(record.FolderPath);
            File.WriteAllText(Path.Combine(record.FolderPath, "log.txt"), title + " log line");
        }
        GlobalUserData.scripts_result.Add(record);
        return record;
    }

    private bool Shows(string text)
    {
        Dispatcher.UIThread.RunJobs();
        return _window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == text);
    }

    [AvaloniaFact]
    public async Task Histories_follow_the_saved_records_newest_first_the_last_100()
    {
        // i runs 50..151, so i % 102 gives ids 0..101 saved out of order (50..101, then 0..49).
        // Newest first, the last 100 are 101 down to 2, while the count text still says 102.
        var saved = Enumerable.Range(50, 102).Select(i => new QScriptExecuteResult { ID = "id" + i % 102, ScriptTitle = "run " + i % 102, StartAt = 1000 + i % 102 }).ToList();
        await ResourceFileHelper.SaveJsonToFile(saved, "history-user_results.json");

        await GlobalUserData.LoadAllResult();

        Assert.Equal(100, _vm.Histories.Count);
        Assert.Equal("run 101", _vm.Histories[0].ScriptTitle);
        Assert.Equal("run 2", _vm.Histories[^1].ScriptTitle);
        Assert.Equal("(102)", _vm.HistoryCountText);
        Assert.True(Shows("run 50"));
        Assert.Same(_vm.SelectedScriptsResult, _window.GetVisualDescendants().OfType<ListBox>().Single().SelectedItem);
        // Clearing the global list must empty the view, drop the selection and hide every status
        // bar.
        GlobalUserData.scripts_result.Clear();
        Assert.Empty(_vm.Histories);
        Assert.Null(_vm.SelectedScriptsResult);
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(_window.GetVisualDescendants().OfType<InfoBar>(), b => b.IsVisible);
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Deleting_a_record_removes_it_and_its_folder_also_when_the_cloud_refuses(bool withFolder)
    {
        var kept = AddRecord("kept", 5);
        // With withFolder false, a record without a folder must still delete without error.
        var deleted = AddRecord("deleted", 0, withFolder);

        await _vm.DeleteHistoryCommand.ExecuteAsync(deleted.ID);
        // The record is removed locally even when the service refuses. Reloading from disk shows
        // the removal was saved.
        await GlobalUserData.LoadAllResult();

        Assert.Equal(new[] { kept.ID }, _vm.Histories.Select(x => x.ID));
        Assert.False(Directory.Exists(deleted.FolderPath));
        Assert.True(Directory.Exists(kept.FolderPath));
        Assert.Equal(kept.ID, _vm.SelectedScriptsResult!.ID);
    }

    [AvaloniaFact]
    public async Task Deleting_all_removes_every_record_and_folder_and_updates_the_size()
    {
        var records = new[] { AddRecord("one"), AddRecord("two", 1, false) };
        await _vm.Refresh();
        // Only "one" has a folder. Its log "one log line" is 12 bytes.
        Assert.Equal("Total History File Size: 12 B", _vm.TotalHistorySizeText);

        await _vm.DeleteAllHistoryCommand.ExecuteAsync(null);
        await _vm.Refresh();

        Assert.Empty(GlobalUserData.scripts_result);
        Assert.All(records, r => Assert.False(Directory.Exists(r.FolderPath)));
        Assert.Equal("Total History File Size: 0 B", _vm.TotalHistorySizeText);
    }

    [AvaloniaFact]
    public async Task A_refused_cancel_shows_the_failure_and_keeps_the_record()
    {
        var record = AddRecord("queued", status: ScriptExecuteResultStatus.InQueue);

        // The service refuses the cancel, so the record keeps its InQueue status.
        await _vm.RequestCancelTaskCommand.ExecuteAsync(record.ID);

        Assert.True(Shows("Cancel failed"));
        Assert.Equal(ScriptExecuteResultStatus.InQueue, record.Status);
        Assert.Contains(record, GlobalUserData.scripts_result);
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Screenshot_and_logs_show_the_run_folder_or_warn_when_it_is_gone(bool withFolder)
    {
        _vm.SelectedScriptsResult = AddRecord("run", 0, withFolder);

        await _vm.ScreenshotCommand.ExecuteAsync(_window);
        // The warning appears only without the folder, and the log text only with it.
        Assert.Equal(!withFolder, Shows("The execution screenshot directory does not exist"));
        await _vm.LogsDetailCommand.ExecuteAsync(null);

        Assert.Equal(withFolder, Shows("run log line"));
        Assert.Equal(!withFolder, Shows("The execution screenshot directory does not exist"));
    }

    [AvaloniaFact]
    public void The_view_shows_the_selected_record_and_its_status_bar()
    {
        AddRecord("older", 10);
        var record = AddRecord("failed run", 0, status: ScriptExecuteResultStatus.Fail);
        // IsRunOnCloud makes the view show the "Cloud" label.
        record.IsRunOnCloud = true;
        _vm.SelectedScriptsResult = record;

        Assert.True(Shows("failed run message"));
        Assert.True(Shows(record.StartAtText));
        Assert.True(Shows("ref-1"));
        Assert.True(Shows("Cloud"));
        Assert.True(Shows("older"));
        var bars = _window.GetVisualDescendants().OfType<InfoBar>().Where(b => b.IsVisible).ToList();
        Assert.Equal("Execution Error", Assert.Single(bars).Title);
        var card = _window.GetVisualDescendants().OfType<GlassCard>().First(c => c.ContextMenu != null);
        card.ContextMenu!.Open(card);
        Dispatcher.UIThread.RunJobs();
        Assert.Same(_vm.DeleteHistoryCommand, ((MenuItem)card.ContextMenu.Items[0]!).Command);
        card.ContextMenu.Close();
        Assert.True(Shows("View Logs"));
        // While a run is in progress the View Logs entry is hidden.
        _vm.IsRunning = true;
        Assert.False(Shows("View Logs"));
        _vm.IsRunning = false;
    }
}
