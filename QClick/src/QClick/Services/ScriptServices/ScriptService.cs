using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Models.Command;
using QClick.Services.LanguageServices;
using QClickServer.Models;
using SukiUI.Demo.Features.ControlsLibrary;
using SukiUI.Toasts;
using static QClick.Enums.QEnum;

namespace QClick.Services.ScriptServices;

/// <summary>
/// Keeps the user's scripts and run records in step with the cloud service, runs scripts on the
/// cloud, and drives the cloud bot's task states. A script travels as a .qclick file (its
/// resources folder zipped, then encrypted), a run record's folder as a zip.
/// </summary>
public class ScriptService(QClickApiService apiService, FileService fileService, QBot qbot, ILanguageService languageService, ISukiToastManager toastManager)
{
    /// <summary>
    /// A deleted script's cloud copy goes too, so that SyncFromCloud does not bring it back.
    /// </summary>
    public async Task RemoveFromCloud(QScript script)
    {
        if (script.SyncAt > 0)
            await apiService.DeleteQScriptAsync(new { reference_id = script.ReferenceId });
    }

    /// <summary>
    /// Runs the script on a cloud bot (Windows, Chrome) now, or at schedulerAt (local time): step 1
    /// must open a browser; the script's cloud copy is brought up to date, the task is created and
    /// its record heads the History (In Queue, or Fail when the service refused). Toasts tell each
    /// outcome. True when the task was queued.
    /// </summary>
    public async Task<bool> RunOnCloud(QScript script, DateTime? schedulerAt)
    {
        if (script.Steps?.FirstOrDefault()?.StepAction != StepActions.OpenBrowser)
        {
            Toast("Common_LimitFirstStepRunOnCloud");
            return false;
        }
        Toast("ScriptProcess_InitializingWindowsChrome");
        if (!await UploadScript(script))
        {
            Toast("ScriptProcess_SyncError");
            return false;
        }
        await Dispatcher.UIThread.InvokeAsync(SaveScripts);
        var record = new QScriptExecuteResult(script)
        {
            IsRunOnCloud = true,
            AlreadySync = true,
            IsScheduler = schedulerAt != null,
            SchedulerAt = schedulerAt?.ToUniversalTime().Ticks ?? 0,
            Status = ScriptExecuteResultStatus.InQueue,
        };
        var answer = await apiService.ExecQScriptOnCloud(new CreateUserTaskCommand
        {
            history_reference_id = record.ID,
            script_reference_id = script.ReferenceId,
            scheduler_at = record.SchedulerAt,
            client_request_at = record.StartAt,
            task_type = QTaskType.RunOnWindowsChrome,
        });
        var queued = answer?.status == ScriptExecuteResultStatus.InQueue;
        if (!queued)
        {
            record.Status = ScriptExecuteResultStatus.Fail;
            record.AlreadySync = false;
            record.Message = answer?.Message;
        }
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            GlobalUserData.scripts_result.Insert(0, record);
            GlobalUserData.UpdateExecuteScriptResult();
        });
        Toast(queued ? "ScriptProcess_InitSuccessViewHistory" : "ScriptProcess_InitErrorViewHistory");
        return queued;
    }

    /// <summary>
    /// The user's cloud scripts whose copy is newer than the local one (or that are not here) come
    /// down into their resources folders and the script list; cloud run records not here come
    /// down with their folders.
    /// </summary>
    public async Task SyncFromCloud()
    {
        foreach (var referenceId in await apiService.GetAsync<List<string>>("api/home/qscripts") ?? [])
        {
            var cloud = await apiService.GetQScriptAsync(referenceId);
            var local = await Dispatcher.UIThread.InvokeAsync(() => GlobalUserData.scripts.FirstOrDefault(s => s.ReferenceId == referenceId));
            if (cloud == null || local != null && local.UpdateAt >= cloud.client_update_at)
                continue;
            var script = await DownloadScriptFile(cloud.script_resource_path, referenceId);
            if (script == null)
                continue;
            script.SyncAt = DateTime.UtcNow.Ticks;
            await GlobalUserData.ProcessLoadForAScript(script);
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                var index = GlobalUserData.scripts.IndexOf(local);
                if (index >= 0)
                    GlobalUserData.scripts[index] = script;
                else
                    GlobalUserData.AddScript(script);
                GlobalUserData.RememberSaved(script);
                return SaveScripts();
            });
        }

        foreach (var history in await apiService.GetAsync<List<HistoryDataDto>>("api/home/histories") ?? [])
        {
            if (await Dispatcher.UIThread.InvokeAsync(() => GlobalUserData.scripts_result.Any(r => r.ID == history.reference_id)))
                continue;
            var record = new QScriptExecuteResult { ID = history.reference_id, AlreadySync = true };
            Apply(history, record);
            await DownloadFolder(record);
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                GlobalUserData.scripts_result.Add(record);
                GlobalUserData.UpdateExecuteScriptResult();
            });
        }
    }

    /// <summary>
    /// Scripts changed since their last sync go up (their fields, then their .qclick).
    /// </summary>
    public async Task SyncAllScriptToCloud()
    {
        var changed = await Dispatcher.UIThread.InvokeAsync(() => GlobalUserData.scripts.Where(s => s.HasAlready && s.UpdateAt > s.SyncAt).ToList());
        var synced = false;
        foreach (var script in changed)
            synced |= await UploadScript(script);
        if (synced)
            await Dispatcher.UIThread.InvokeAsync(SaveScripts);
    }

    /// <summary>
    /// Finished run records not yet synced go up (the record, then its zipped folder).
    /// </summary>
    public async Task SyncAllHistoryToCloud()
    {
        var pending = await Dispatcher.UIThread.InvokeAsync(() => GlobalUserData.scripts_result
            .Where(r => !r.AlreadySync && r.Status is ScriptExecuteResultStatus.Fail or ScriptExecuteResultStatus.Success or ScriptExecuteResultStatus.Cancel).ToList());
        var synced = false;
        foreach (var record in pending)
        {
            var answer = await apiService.UpsertHistoryAsync(ToDto(record));
            if (answer?.is_success != true || !await UploadFolder(answer.path_to_update, record.FolderPath))
                continue;
            record.AlreadySync = synced = true;
        }
        if (synced)
            await Dispatcher.UIThread.InvokeAsync(GlobalUserData.UpdateExecuteScriptResult);
    }

    /// <summary>
    /// The user's cloud records still In Queue or Processing take their task's state; a task that
    /// ended brings its run folder down and says so in a toast.
    /// </summary>
    public async Task FetchTaskStatus()
    {
        var waiting = await Dispatcher.UIThread.InvokeAsync(() => GlobalUserData.scripts_result
            .Where(r => r.IsRunOnCloud && r.Status is ScriptExecuteResultStatus.InQueue or ScriptExecuteResultStatus.Processing).ToList());
        foreach (var record in waiting)
        {
            var answer = await apiService.UserFetchTaskStatus(new FetchUserTaskStatusCommand { history_reference_id = record.ID });
            var completed = answer?.status == QTaskStatus.Completed;
            if (answer?.history == null || !completed && answer.history.status == record.Status)
                continue;
            if (completed)
                await DownloadFolder(record);
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                Apply(answer.history, record);
                GlobalUserData.UpdateExecuteScriptResult();
                await ScriptExecuteResultViewModel.Instance.Refresh();
            });
            if (completed)
                Toast("Common_CompletedRunOnCloud");
        }
    }

    /// <summary>
    /// Bot: asks for the task due first; with one, its script is downloaded next.
    /// </summary>
    public async Task FetchTask()
    {
        var task = await apiService.BotFetchTask(new BotFetchTaskCommand());
        if (task != null)
            GlobalUserData.CurrentTaskBotProcessing = new BotProcessing { Data = task, Status = ProcessingTaskStatus.DownloadingTaskScript };
    }

    /// <summary>
    /// Bot: the task's .qclick unpacked into the script's resources folder, then the run; a script
    /// that cannot be had fails the task, which is reported at once.
    /// </summary>
    public async Task DownloadScript()
    {
        var processing = GlobalUserData.CurrentTaskBotProcessing;
        try
        {
            _ = await DownloadScriptFile(processing.Data.path_fetch_script, processing.Data.script_reference_id)
                ?? throw new InvalidOperationException($"{languageService.GetString("ScriptProcess_SyncError")}: {processing.Data.path_fetch_script}");
            processing.Status = ProcessingTaskStatus.ReadyExecutionScript;
        }
        catch (Exception ex)
        {
            var now = DateTime.UtcNow.Ticks;
            processing.History = new QScriptExecuteResult
            {
                ID = processing.Data.history_reference_id,
                UserID = processing.Data.user_id,
                UserIDExecute = GlobalUserData.userID,
                ScriptReferenceID = processing.Data.script_reference_id,
                IsRunOnCloud = true,
                Status = ScriptExecuteResultStatus.Fail,
                Message = ex.Message,
                StartAt = now,
                FinalAt = now,
            };
            processing.Status = ProcessingTaskStatus.ReadyUpdateTaskStatus;
        }
    }

    /// <summary>
    /// Bot: runs the downloaded script with QBot under the task's record id, stopped when it runs
    /// longer than the task's max_execute_time (ticks; 0 for no limit). While another run goes on,
    /// it throws, and the background loop tries again later.
    /// </summary>
    public async Task RunTaskAlreadyClone()
    {
        var processing = GlobalUserData.CurrentTaskBotProcessing;
        var path = Path.Combine(AppPaths.GetAppConfigDirectory("resources"), processing.Data.script_reference_id, GlobalUserData.scriptFileName);
        var script = await GlobalUserData.ProcessLoadForAScript(JsonConvert.DeserializeObject<QScript>(await File.ReadAllTextAsync(path)));
        script.max_execute_time = processing.Data.max_execute_time;
        using var timeout = new CancellationTokenSource();
        if (script.max_execute_time > 0)
            timeout.CancelAfter(TimeSpan.FromTicks(script.max_execute_time));
        using (timeout.Token.Register(qbot.Stop))
            processing.History = await qbot.ExecuteScript(script, processing.Data.history_reference_id)
                ?? throw new InvalidOperationException(languageService.GetString("WarningScriptProcessing"));
        processing.History.IsRunOnCloud = true;
        processing.Status = ProcessingTaskStatus.ReadyUpdateLoadHistory;
    }

    /// <summary>
    /// Bot: the run's folder (log, screenshots) goes to the task's path; the outcome is reported
    /// next even when it could not.
    /// </summary>
    public async Task SyncHistoryToCloud()
    {
        var processing = GlobalUserData.CurrentTaskBotProcessing;
        if (!await UploadFolder(processing.Data.path_push_history_script_result, processing.History.FolderPath))
            Console.WriteLine($"[qclick] the run folder of task {processing.Data.task_reference_id} did not go up.");
        processing.Status = ProcessingTaskStatus.ReadyUpdateTaskStatus;
    }

    /// <summary>
    /// Bot: reports the task completed with the run's outcome, then waits for the next task. A
    /// report the service did not take throws, and the background loop tries again later.
    /// </summary>
    public async Task UpdateHistoryToServer()
    {
        var processing = GlobalUserData.CurrentTaskBotProcessing;
        var history = processing.History;
        var taken = await apiService.BotUpdateTaskStatus(new UpdateUserTaskCommand
        {
            task_reference_id = processing.Data.task_reference_id,
            actualy_start_at = history.StartAt,
            completed_at = history.FinalAt,
            task_status = QTaskStatus.Completed,
            task_execute_status = history.Status,
            history = ToDto(history),
        });
        if (!taken)
            throw new InvalidOperationException($"bot-update-task-status {processing.Data.task_reference_id}");
        GlobalUserData.CurrentTaskBotProcessing = new BotProcessing();
    }

    /// <summary>
    /// The script's fields, then its folder as a .qclick at the path the service answers (its
    /// script.json written from the script first); SyncAt is set when both went up.
    /// </summary>
    private async Task<bool> UploadScript(QScript script)
    {
        var answer = await apiService.UpsertQScriptAsync(new UpSertQScriptCommand
        {
            reference_id = script.ReferenceId,
            id = script.Id,
            user_id = GlobalUserData.userID,
            title = script.Title,
            description = script.Description,
            total_step = script.Steps?.Count ?? 0,
            index = GlobalUserData.scripts.IndexOf(script),
            update_at = script.UpdateAt,
            client_update_at = script.UpdateAt,
        });
        if (answer?.is_success != true)
            return false;
        var folder = Path.GetDirectoryName(script.SavePath);
        await ResourceFileHelper.SaveJsonToFile(script, folder, GlobalUserData.scriptFileName);
        var qclick = TempFile(".qclick");
        try
        {
            QHelper.MakeZipFile(folder, qclick + ".zip");
            QHelper.EncryptZipToQClick(qclick + ".zip", qclick);
            if (!await fileService.UploadFileAsync(answer.path_to_update, qclick, GlobalUserData.BearerToken))
                return false;
        }
        finally
        {
            File.Delete(qclick);
            File.Delete(qclick + ".zip");
        }
        script.SyncAt = DateTime.UtcNow.Ticks;
        Dispatcher.UIThread.Post(script.Refresh);
        return true;
    }

    /// <summary>
    /// The .qclick at url unpacked into resources/referenceId; its script, or null when the
    /// download failed.
    /// </summary>
    private async Task<QScript?> DownloadScriptFile(string url, string referenceId)
    {
        var qclick = TempFile(".qclick");
        try
        {
            if (!await fileService.DownloadFileAsync(url, qclick, GlobalUserData.BearerToken))
                return null;
            var folder = Path.Combine(AppPaths.GetAppConfigDirectory("resources"), referenceId);
            QHelper.DecryptQClickToZip(qclick, qclick + ".zip");
            QHelper.UnZipFile(qclick + ".zip", folder);
            return JsonConvert.DeserializeObject<QScript>(await File.ReadAllTextAsync(Path.Combine(folder, GlobalUserData.scriptFileName)));
        }
        finally
        {
            File.Delete(qclick);
            File.Delete(qclick + ".zip");
        }
    }

    private async Task<bool> UploadFolder(string url, string folder)
    {
        var zip = TempFile(".zip");
        try
        {
            QHelper.MakeZipFile(folder, zip);
            return await fileService.UploadFileAsync(url, zip, GlobalUserData.BearerToken);
        }
        finally
        {
            File.Delete(zip);
        }
    }

    /// <summary>
    /// The record's cloud folder (log, screenshots) unzipped into its own folder, when it has one.
    /// </summary>
    private async Task DownloadFolder(QScriptExecuteResult record)
    {
        var history = await apiService.GetHistoryAsync(record.ID);
        if (string.IsNullOrEmpty(history?.script_resource_path))
            return;
        var zip = TempFile(".zip");
        try
        {
            if (await fileService.DownloadFileAsync(history.script_resource_path, zip, GlobalUserData.BearerToken))
                QHelper.UnZipFile(zip, record.FolderPath);
        }
        finally
        {
            File.Delete(zip);
        }
    }

    private static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

    private static Task SaveScripts() => ResourceFileHelper.SaveJsonToFile(GlobalUserData.scripts, GlobalUserData.userID + "_" + GlobalUserData.scriptsFileName);

    private void Toast(string key) => Dispatcher.UIThread.Post(() => toastManager.CreateInfoToast()
        .WithTitle(languageService.GetString("Notification")).WithContent(languageService.GetString(key)).Queue());

    private static UpSertHistoryCommand ToDto(QScriptExecuteResult record) => new()
    {
        reference_id = record.ID,
        script_code = record.ScriptCode,
        user_id = record.UserID,
        user_id_execute = record.UserIDExecute,
        script_reference_id = record.ScriptReferenceID,
        script_title = record.ScriptTitle,
        message = record.Message,
        status = record.Status,
        start_at = record.StartAt,
        final_at = record.FinalAt,
        size_in_bytes = record.SizeInBytes,
        total_time_execute = record.TotalTimeExecute,
        total_step_execute = record.TotalStepExecute,
        total_step = record.TotalStep,
        is_run_on_cloud = record.IsRunOnCloud,
        is_scheduler = record.IsScheduler,
        scheduler_at = record.SchedulerAt,
        token = record.Token,
    };

    private static void Apply(HistoryDataDto history, QScriptExecuteResult record)
    {
        record.ScriptCode = history.script_code;
        record.UserID = history.user_id;
        record.UserIDExecute = history.user_id_execute;
        record.ScriptReferenceID = history.script_reference_id;
        record.ScriptTitle = history.script_title;
        record.Message = history.message;
        record.Status = history.status;
        record.StartAt = history.start_at;
        record.FinalAt = history.final_at;
        record.SizeInBytes = history.size_in_bytes;
        record.TotalTimeExecute = history.total_time_execute;
        record.TotalStepExecute = history.total_step_execute;
        record.TotalStep = history.total_step;
        record.IsRunOnCloud = history.is_run_on_cloud;
        record.IsScheduler = history.is_scheduler;
        record.SchedulerAt = history.scheduler_at;
        record.Token = history.token;
    }
}
