using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Services;
using QClick.Services.LanguageServices;
using QClick.Services.ScriptServices;
using SukiUI.Demo.Features.ControlsLibrary.Dialogs;
using SukiUI.Dialogs;
using SukiUI.Toasts;
using Xunit;

namespace QClick.Tests;

/// <summary>
/// ScriptService against the stand-in service: runs on the cloud, the bot's task states, the sync
/// of scripts and run records; and the scheduler dialog.
/// </summary>
[Collection("server")]
public class CloudTests
{
    private readonly ServerFixture _server;
    private readonly Toasts _toasts = new();
    private readonly QClickApiService _api;
    private readonly ScriptService _service;

    /// <summary>
    /// Every test gets a fresh bot task state. The bot account is given user type 1 on the service
    /// before any test signs in with it.
    /// </summary>
    public CloudTests(ServerFixture server)
    {
        _server = server;
        TestApp.Reset();
        GlobalUserData.CurrentTaskBotProcessing = new BotProcessing();
        _server.SetUserType(ServerFixture.BotEmail, 1);
        _api = new QClickApiService(server.BaseUrl);
        _service = Service(_api);
    }

    /// <summary>
    /// The service and its QBot share one api instance.
    /// </summary>
    private ScriptService Service(QClickApiService api) =>
        new(api, new FileService(), new QBot(null, null, null, null, new LanguageService(), api), new LanguageService(), _toasts);

    /// <summary>
    /// Records the toasts' texts.
    /// </summary>
    private sealed class Toasts : ISukiToastManager
    {
        public List<string> Texts { get; } = new();
        /// <summary>
        /// Toasts built here are queued back to this manager, so TryQueue records every message.
        /// </summary>
        public SukiToastBuilder CreateInfoToast() => new(this, NotificationType.Information);

        public bool TryQueue(Notification toast)
        {
            Texts.Add(toast.Message);
            return true;
        }
    }

    /// <summary>
    /// Pending dispatcher jobs run before the list is read, so toasts raised by a finished call are
    /// included.
    /// </summary>
    private List<string> ToastTexts()
    {
        Dispatcher.UIThread.RunJobs();
        return _toasts.Texts;
    }

    private static string Text(string key) => new LanguageService().GetString(key);

    /// <summary>
    /// Signs in through the API alone and sets the globals. Calling it again switches between the
    /// user and the bot.
    /// </summary>
    private async Task SignIn(string email, string password)
    {
        var answer = await _api.PostJson<LoginDto>(new { email, password }, "api/auth/login");
        GlobalUserData.userID = answer!.user_id;
        GlobalUserData.BearerToken = answer.token;
        GlobalUserData.UserType = answer.user_type;
    }

    /// <summary>
    /// A saved scenario: a browser that cannot start, then the given steps; an image in its folder.
    /// </summary>
    private static QScript Script(StepActions first = StepActions.OpenBrowser, params Step[] more)
    {
        // The first step points at a browser path that does not exist, so a real run fails at
        // once. The bot test relies on the Fail status and on that path appearing in the message.
        var script = new QScript
        {
            Id = "s4321", ReferenceId = Guid.NewGuid().ToString("N"), Title = "cloud", HasAlready = true, UpdateAt = DateTime.UtcNow.Ticks,
            Steps = [new Step { Code = "step10001", StepAction = first, StepIsEnable = true, BrowserFilePath = "/nonexistent/chrome", UrlGoto = "http://127.0.0.1:9/" }, .. more],
        };
        Directory.CreateDirectory(Path.GetDirectoryName(script.SavePath)!);
        // The image shows that the whole script folder travels, not only its JSON.
        File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(script.SavePath)!, "mark.png"), [1, 2, 3]);
        GlobalUserData.AddScript(script);
        return script;
    }

    /// <summary>
    /// The saves in the background are done: a read takes the same file lock after them.
    /// </summary>
    private static Task SavesDone() => ResourceFileHelper.ReadJsonFromFile<object>(GlobalUserData.userID + "_results.json");

    [AvaloniaFact]
    public async Task A_run_on_the_cloud_is_taken_run_and_reported_by_a_bot_and_the_user_sees_it_completed()
    {
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        var script = Script();

        Assert.True(await _service.RunOnCloud(script, null));

        // SyncAt > 0 in the saved scripts file shows the script was uploaded before the run was
        // queued.
        Assert.True((await ResourceFileHelper.ReadJsonFromFile<List<QScript>>(GlobalUserData.userID + "_" + GlobalUserData.scriptsFileName))!.Single().SyncAt > 0);
        var record = Assert.Single(GlobalUserData.scripts_result);
        Assert.True(record.IsRunOnCloud && !record.IsScheduler);
        Assert.Equal(ScriptExecuteResultStatus.InQueue, record.Status);
        Assert.Equal([Text("ScriptProcess_InitializingWindowsChrome"), Text("ScriptProcess_InitSuccessViewHistory")], ToastTexts());

        // The bot, on a machine of its own.
        GlobalUserData.scripts_result.Clear();
        // With the local folder deleted, the bot's download is the only way the script and its
        // image can come back.
        Directory.Delete(Path.GetDirectoryName(script.SavePath)!, true);
        await SignIn(ServerFixture.BotEmail, "bot");
        await _service.FetchTask();
        var bot = GlobalUserData.CurrentTaskBotProcessing;
        // The fetched task must refer to the record the user just queued.
        Assert.Equal((ProcessingTaskStatus.DownloadingTaskScript, record.ID), (bot.Status, bot.Data.history_reference_id));
        // Each call moves the bot one state on, in order: download, execute, upload history,
        // update task status, then ready to fetch again.
        await _service.DownloadScript();
        Assert.Equal(ProcessingTaskStatus.ReadyExecutionScript, bot.Status);
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(script.SavePath)!, "mark.png")));
        await _service.RunTaskAlreadyClone();
        Assert.Equal((ProcessingTaskStatus.ReadyUpdateLoadHistory, record.ID, ScriptExecuteResultStatus.Fail), (bot.Status, bot.History.ID, bot.History.Status));
        await _service.SyncHistoryToCloud();
        Assert.Equal(ProcessingTaskStatus.ReadyUpdateTaskStatus, bot.Status);
        await _service.UpdateHistoryToServer();
        Assert.Equal(ProcessingTaskStatus.ReadyFetchingTaskData, GlobalUserData.CurrentTaskBotProcessing.Status);
        await SavesDone();

        // The user again, on the first machine.
        Directory.Delete(record.FolderPath, true);
        // The list holds only the record and its folder is gone. FetchTaskStatus must therefore
        // bring back the status, the message and the log.
        GlobalUserData.scripts_result.Clear();
        GlobalUserData.scripts_result.Add(record);
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        await _service.FetchTaskStatus();
        await SavesDone();

        // The bot's failure message reaches the user unchanged, including the missing browser
        // path.
        Assert.Equal((ScriptExecuteResultStatus.Fail, bot.History.Message), (record.Status, record.Message));
        Assert.Contains("/nonexistent/chrome", record.Message);
        Assert.Equal(bot.History.UserIDExecute, record.UserIDExecute);
        Assert.Contains(bot.History.Message, File.ReadAllText(Path.Combine(record.FolderPath, QBot.LogFileName)));
        Assert.Equal(Text("Common_CompletedRunOnCloud"), ToastTexts()[^1]);
    }

    [AvaloniaFact]
    public async Task A_scheduled_run_waits_in_the_queue_until_its_time()
    {
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        // Twenty minutes ahead is inside the allowed month but not yet due.
        var at = DateTime.Now.AddMinutes(20);

        Assert.True(await _service.RunOnCloud(Script(), at));
        await SavesDone();
        await SignIn(ServerFixture.BotEmail, "bot");
        await _service.FetchTask();

        var record = Assert.Single(GlobalUserData.scripts_result);
        Assert.True(record.IsScheduler && record.IsShowCancelTask);
        // SchedulerAt holds the UTC ticks of the chosen local time.
        Assert.Equal(at.ToUniversalTime().Ticks, record.SchedulerAt);
        // The bot stays ready to fetch, because a task not yet due is not handed out.
        Assert.Equal(ProcessingTaskStatus.ReadyFetchingTaskData, GlobalUserData.CurrentTaskBotProcessing.Status);
    }

    [AvaloniaTheory]
    [InlineData(StepActions.FillText, true, "Common_LimitFirstStepRunOnCloud")]
    [InlineData(StepActions.OpenBrowser, false, "ScriptProcess_SyncError")]
    public async Task A_run_on_the_cloud_needs_a_browser_first_and_a_synced_script(StepActions first, bool serverUp, string message)
    {
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        // With serverUp false the api points at an address with no listener, so the sync before
        // the run fails.
        var service = serverUp ? _service : Service(new QClickApiService("http://127.0.0.1:9/"));

        Assert.False(await service.RunOnCloud(Script(first), null));

        // Neither refusal leaves a run record behind.
        Assert.Empty(GlobalUserData.scripts_result);
        Assert.Equal(Text(message), ToastTexts()[^1]);
    }

    [AvaloniaFact]
    public async Task Changed_scripts_and_finished_records_go_up_and_come_down_into_a_fresh_profile()
    {
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        var script = Script(StepActions.OpenBrowser, new Step { Code = "step10002", StepAction = StepActions.StopInTime, ConfigData = "1" });
        var record = new QScriptExecuteResult(script) { Status = ScriptExecuteResultStatus.Success, Message = "done" };
        Directory.CreateDirectory(record.FolderPath);
        File.WriteAllText(Path.Combine(record.FolderPath, QBot.LogFileName), "run log");
        GlobalUserData.scripts_result.Add(record);
        // The second record is still Processing, so it must stay unsynced, which gives the [true,
        // false] below.
        GlobalUserData.scripts_result.Add(new QScriptExecuteResult(script) { Status = ScriptExecuteResultStatus.Processing });

        await _service.SyncAllScriptToCloud();
        await _service.SyncAllHistoryToCloud();
        await SavesDone();

        Assert.True(script.SyncAt >= script.UpdateAt);
        Assert.Equal([true, false], GlobalUserData.scripts_result.Select(r => r.AlreadySync));
        // A second sync of an unchanged script must not upload it again, so update_at on the
        // service stays put.
        var uploaded = (await _api.GetQScriptAsync(script.ReferenceId))!.update_at;
        await _service.SyncAllScriptToCloud();
        Assert.Equal(uploaded, (await _api.GetQScriptAsync(script.ReferenceId))!.update_at);

        // A fresh profile that holds an older copy of the script.
        TestApp.Reset();
        await SignIn(ServerFixture.Email, ServerFixture.Password);
        // UpdateAt 1 makes this local copy older than the cloud one. The sync must replace it in
        // place rather than add a second entry.
        var old = new QScript { ReferenceId = script.ReferenceId, Title = "old", HasAlready = true, UpdateAt = 1, Steps = [] };
        GlobalUserData.AddScript(old);
        await _service.SyncFromCloud();
        // Other tests' scripts and records of the user are on the service too.
        var down = Assert.Single(GlobalUserData.scripts, s => s.ReferenceId == script.ReferenceId);
        // A repeated SyncFromCloud must keep the same object and add no duplicate.
        await _service.SyncFromCloud();
        await SavesDone();

        Assert.Same(down, Assert.Single(GlobalUserData.scripts, s => s.ReferenceId == script.ReferenceId));
        Assert.Equal(("cloud", 2), (down.Title, down.Steps.Count));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(script.SavePath)!, "mark.png")));
        Assert.Contains(JsonConvert.DeserializeObject<List<QScript>>(File.ReadAllText(
            Path.Combine(AppPaths.GetAppConfigDirectory(), GlobalUserData.userID + "_scripts.json")))!, s => s.ReferenceId == script.ReferenceId && s.Title == "cloud");
        var back = Assert.Single(GlobalUserData.scripts_result, r => r.ScriptReferenceID == script.ReferenceId);
        Assert.Equal((record.ID, "done", true), (back.ID, back.Message, back.AlreadySync));
        Assert.Equal("run log", File.ReadAllText(Path.Combine(back.FolderPath, QBot.LogFileName)));
    }

    [AvaloniaFact]
    public async Task The_bot_stops_a_run_past_its_time_and_fails_a_task_whose_script_it_cannot_get()
    {
        await SignIn(ServerFixture.BotEmail, "bot");
        // The run must be cut off by max_execute_time (300 ms, given in ticks) well inside the 5 s
        // bound below, and end as Cancel.
        var script = Script(StepActions.StopInTime, new Step { Code = "step10002", StepAction = StepActions.StopInTime, ConfigData = "10000", StepIsEnable = true });
        script.Steps[0].ConfigData = "1";
        // The script is written where the bot reads a downloaded one, so the task can start at
        // ReadyExecutionScript without a download.
        await ResourceFileHelper.SaveJsonToFile(script, Path.GetDirectoryName(script.SavePath)!, GlobalUserData.scriptFileName);
        var task = new BotFetchTaskDto { history_reference_id = "h1", script_reference_id = script.ReferenceId, max_execute_time = TimeSpan.FromMilliseconds(300).Ticks };
        GlobalUserData.CurrentTaskBotProcessing = new BotProcessing { Data = task, Status = ProcessingTaskStatus.ReadyExecutionScript };

        var watch = System.Diagnostics.Stopwatch.StartNew();
        await _service.RunTaskAlreadyClone();
        await SavesDone();

        Assert.True(watch.ElapsedMilliseconds < 5000);
        Assert.Equal(("h1", ScriptExecuteResultStatus.Cancel), (GlobalUserData.CurrentTaskBotProcessing.History.ID, GlobalUserData.CurrentTaskBotProcessing.History.Status));

        // The service has no file at this path. The task goes straight to reporting, as Fail, with
        // no execution.
        task.path_fetch_script = _server.BaseUrl + "files/nobody/scripts/missing";
        GlobalUserData.CurrentTaskBotProcessing = new BotProcessing { Data = task, Status = ProcessingTaskStatus.DownloadingTaskScript };
        await _service.DownloadScript();

        Assert.Equal(ProcessingTaskStatus.ReadyUpdateTaskStatus, GlobalUserData.CurrentTaskBotProcessing.Status);
        Assert.Equal(("h1", ScriptExecuteResultStatus.Fail), (GlobalUserData.CurrentTaskBotProcessing.History.ID, GlobalUserData.CurrentTaskBotProcessing.History.Status));
    }

    [AvaloniaTheory]
    [InlineData(-5, false)]
    [InlineData(120, true)]
    [InlineData(60 * 24 * 32, false)]
    public async Task The_scheduler_saves_only_a_time_within_a_month_from_now(int minutesAhead, bool saved)
    {
        // The dialog needs a shown window to attach to.
        var window = TestApp.Show(new TextBlock());
        DateTime? handedOn = null;
        Assert.True(SetSchedulerViewModel.Show(new SukiDialogManager(), _toasts, at =>
        {
            handedOn = at;
            return Task.CompletedTask;
        }));
        Dispatcher.UIThread.RunJobs();
        var view = window.GetVisualDescendants().OfType<SetSchedulerView>().Single();
        Assert.Single(view.GetVisualDescendants().OfType<CalendarDatePicker>());
        var vm = (SetSchedulerViewModel)view.DataContext!;
        // -5 minutes is in the past, and 60*24*32 minutes is 32 days ahead. Only the 120-minute
        // case falls within a month.
        var at = DateTime.Now.AddMinutes(minutesAhead);
        vm.SelectedDateTimeOffset = at.Date;
        vm.SelectedTime = new TimeSpan(at.Hour, at.Minute, 0);

        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)vm.SaveAndCloseCommand).ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();

        // The expected value is the date plus the picked time, because SelectedTime drops the
        // seconds.
        Assert.Equal(saved, handedOn == at.Date + vm.SelectedTime);
        Assert.Equal(saved, !window.GetVisualDescendants().OfType<SetSchedulerView>().Any());
        Assert.Equal(saved ? 0 : 1, ToastTexts().Count(t => t == Text("Common_MessageWrongScheduler")));
    }
}
