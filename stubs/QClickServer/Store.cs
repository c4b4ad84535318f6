// Part of the stand-in for QClick's cloud service: what it keeps in memory while it runs (accounts,
// scripts, run records, their files and the cloud task queue).
using System.Security.Cryptography;
using System.Text;
using QClick.Enums;
using QClickServer.Models;

namespace QClickServer;

public class Account(string email, string password)
{
    public string Email { get; } = email;
    public string Password { get; } = password;

    /// <summary>
    /// Stable for an e-mail address across runs: derived from it.
    /// </summary>
    public string UserId { get; } = new Guid(SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))[..16]).ToString();

    /// <summary>
    /// 0 the free plan, 10 premium, 1 a cloud bot.
    /// </summary>
    public int UserType { get; set; }
}

public class Store(IEnumerable<Account> accounts, string? latestVersion)
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Account> _accounts =
        accounts.ToDictionary(account => account.Email, StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Account> _tokens = new();
    private readonly Dictionary<(string UserId, string ReferenceId), long> _scriptExecuteTimes = new();
    private readonly Dictionary<(string UserId, string ReferenceId), CloudScript> _scripts = new();
    private readonly Dictionary<(string UserId, string ReferenceId), HistoryDataDto> _histories = new();
    private readonly Dictionary<string, byte[]> _files = new();
    private readonly List<CloudTask> _tasks = new();

    /// <summary>
    /// How long a bot may run a task's script, in ticks (the app's unit for times).
    /// </summary>
    public static readonly long MaxExecuteTime = TimeSpan.FromMinutes(10).Ticks;

    public string? LatestVersion { get; } = latestVersion;

    /// <summary>
    /// The account whose e-mail and password these are, or null.
    /// </summary>
    public Account? SignIn(string? email, string? password)
    {
        lock (_lock)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return null;
            return _accounts.TryGetValue(email, out var account) && account.Password == password ? account : null;
        }
    }

    /// <summary>
    /// A fresh bearer token for the account.
    /// </summary>
    public string IssueToken(Account account)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        lock (_lock) _tokens[token] = account;
        return token;
    }

    public Account? FindAccount(string? email)
    {
        lock (_lock) return email != null && _accounts.TryGetValue(email, out var account) ? account : null;
    }

    public Account? FindByToken(string token)
    {
        lock (_lock) return _tokens.GetValueOrDefault(token);
    }

    /// <summary>
    /// When the account's script (by reference id) last ran, in UTC ticks.
    /// </summary>
    public void SetScriptExecuteTime(Account account, string referenceId, long ticks)
    {
        lock (_lock) _scriptExecuteTimes[(account.UserId, referenceId)] = ticks;
    }

    public CloudScript? FindScript(string userId, string? referenceId)
    {
        lock (_lock) return _scripts.GetValueOrDefault((userId, referenceId ?? ""));
    }

    public List<string> ScriptIds(string userId)
    {
        lock (_lock) return _scripts.Keys.Where(key => key.UserId == userId).Select(key => key.ReferenceId).ToList();
    }

    /// <summary>
    /// Keeps the script under its user and reference id; update_at is when it came in (UTC ticks).
    /// </summary>
    public void UpsertScript(CloudScript script)
    {
        script.update_at = DateTime.UtcNow.Ticks;
        lock (_lock) _scripts[(script.user_id!, script.reference_id!)] = script;
    }

    public HistoryDataDto? FindHistory(string userId, string? referenceId)
    {
        lock (_lock) return _histories.GetValueOrDefault((userId, referenceId ?? ""));
    }

    public List<HistoryDataDto> Histories(string userId)
    {
        lock (_lock) return _histories.Where(pair => pair.Key.UserId == userId).Select(pair => pair.Value).ToList();
    }

    public void UpsertHistory(HistoryDataDto history)
    {
        lock (_lock) _histories[(history.user_id!, history.reference_id!)] = history;
    }

    /// <summary>
    /// Removes a script or run record (kind "scripts" or "histories") and its file; false when the
    /// user has none by that id.
    /// </summary>
    public bool Delete(string userId, string kind, string? referenceId)
    {
        lock (_lock)
        {
            _files.Remove(FileKey(userId, kind, referenceId ?? ""));
            return kind == "scripts" ? _scripts.Remove((userId, referenceId ?? "")) : _histories.Remove((userId, referenceId ?? ""));
        }
    }

    /// <summary>
    /// Files go by their owner, kind ("scripts": the .qclick, "histories": the run's zipped folder)
    /// and reference id.
    /// </summary>
    public static string FileKey(string userId, string kind, string referenceId) => $"{userId}/{kind}/{referenceId}";

    public void PutFile(string key, byte[] data)
    {
        lock (_lock) _files[key] = data;
    }

    public byte[]? GetFile(string key)
    {
        lock (_lock) return _files.GetValueOrDefault(key);
    }

    /// <summary>
    /// Queues a run of the user's script and starts its run record (In Queue); null when the
    /// script has no cloud copy or the record id is taken.
    /// </summary>
    public CloudTask? CreateTask(string userId, TaskRequest request)
    {
        lock (_lock)
        {
            var script = FindScript(userId, request.script_reference_id);
            if (script == null || string.IsNullOrEmpty(request.history_reference_id) || FindHistory(userId, request.history_reference_id) != null
                || !_files.ContainsKey(FileKey(userId, "scripts", script.reference_id!)))
                return null;
            var task = new CloudTask(userId, request);
            _tasks.Add(task);
            UpsertHistory(new HistoryDataDto
            {
                reference_id = request.history_reference_id,
                script_code = script.id,
                user_id = userId,
                script_reference_id = script.reference_id,
                script_title = script.title,
                status = ScriptExecuteResultStatus.InQueue,
                start_at = request.client_request_at,
                total_step = script.total_step,
                is_run_on_cloud = true,
                is_scheduler = request.scheduler_at > 0,
                scheduler_at = request.scheduler_at,
            });
            return task;
        }
    }

    public CloudTask? FindTask(string userId, string? historyReferenceId)
    {
        lock (_lock) return _tasks.FirstOrDefault(task => task.UserId == userId && task.Request.history_reference_id == historyReferenceId);
    }

    /// <summary>
    /// The queued task due first (a scheduled one only from its time), now processed by the bot.
    /// </summary>
    public CloudTask? TakeDueTask(Account bot)
    {
        lock (_lock)
        {
            var now = DateTime.UtcNow.Ticks;
            var task = _tasks.Where(task => task.Status == QEnum.QTaskStatus.InQueue && task.Request.scheduler_at <= now)
                .MinBy(task => Math.Max(task.Request.scheduler_at, task.Request.client_request_at));
            if (task == null) return null;
            task.Status = QEnum.QTaskStatus.Processing;
            task.BotUserId = bot.UserId;
            if (FindHistory(task.UserId, task.Request.history_reference_id) is { } history)
            {
                history.status = ScriptExecuteResultStatus.Processing;
                history.user_id_execute = bot.UserId;
            }
            return task;
        }
    }

    /// <summary>
    /// The bot's report on a task it processes: the task ends and its record takes the run's
    /// outcome. False when the bot has no such task in process.
    /// </summary>
    public bool CompleteTask(Account bot, TaskReport report)
    {
        lock (_lock)
        {
            var task = _tasks.FirstOrDefault(task => task.TaskReferenceId == report.task_reference_id);
            if (task == null || task.Status != QEnum.QTaskStatus.Processing || task.BotUserId != bot.UserId) return false;
            task.Status = QEnum.QTaskStatus.Completed;
            if (FindHistory(task.UserId, task.Request.history_reference_id) is { } history)
            {
                history.status = report.task_execute_status;
                history.start_at = report.actualy_start_at;
                history.final_at = report.completed_at;
                history.message = report.history?.message;
                history.size_in_bytes = report.history?.size_in_bytes ?? 0;
                history.total_time_execute = report.history?.total_time_execute ?? 0;
                history.total_step_execute = report.history?.total_step_execute ?? 0;
            }
            return true;
        }
    }

    /// <summary>
    /// Cancels a queued task that is due more than 10 minutes from now; its record turns Cancel.
    /// </summary>
    public bool CancelTask(string userId, string? historyReferenceId)
    {
        lock (_lock)
        {
            var task = FindTask(userId, historyReferenceId);
            if (task?.Status != QEnum.QTaskStatus.InQueue || task.Request.scheduler_at <= DateTime.UtcNow.AddMinutes(10).Ticks) return false;
            task.Status = QEnum.QTaskStatus.Completed;
            if (FindHistory(userId, historyReferenceId) is { } history)
                history.status = ScriptExecuteResultStatus.Cancel;
            return true;
        }
    }
}

/// <summary>
/// A script's cloud copy: the fields the app's UpSertQScriptCommand sends.
/// </summary>
public class CloudScript
{
    public string? reference_id { get; set; }
    public string? id { get; set; }
    public string? user_id { get; set; }
    public string? title { get; set; }
    public string? description { get; set; }
    public int total_step { get; set; }
    public int index { get; set; }
    public long update_at { get; set; }
    public long client_update_at { get; set; }
}

/// <summary>
/// The app's CreateUserTaskCommand: times in UTC ticks, scheduler_at 0 for "now".
/// </summary>
public record TaskRequest(string? history_reference_id, string? script_reference_id, long scheduler_at, long client_request_at, QEnum.QTaskType task_type);

/// <summary>
/// The app's UpdateUserTaskCommand.
/// </summary>
public record TaskReport(string? task_reference_id, long actualy_start_at, long completed_at, QEnum.QTaskStatus task_status, ScriptExecuteResultStatus task_execute_status, HistoryDataDto? history);

/// <summary>
/// A run of a user's script on a cloud bot.
/// </summary>
public class CloudTask(string userId, TaskRequest request)
{
    public string TaskReferenceId { get; } = Guid.NewGuid().ToString();
    public string UserId { get; } = userId;
    public TaskRequest Request { get; } = request;
    public QEnum.QTaskStatus Status { get; set; } = QEnum.QTaskStatus.InQueue;
    public string? BotUserId { get; set; }
}
