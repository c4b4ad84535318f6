// Stand-in for QClick's cloud service (sign-in, update feed, e-mail to oneself, scripts' run times,
// script and run record sync with their files, the cloud task queue that bots take), in memory, for
// runs and tests on this machine. Usage:
//   dotnet run --project stubs/QClickServer -- --urls http://127.0.0.1:5099 \
//       --account EMAIL:PASSWORD [--account ...] [--latest-version 1.0.1]
// It knows only the accounts given; everyone signs in on the free plan (user_type 0) until the
// test-only call POST test/user-type changes it.
using System.IO.Compression;
using System.Text.Json;
using QClick.Enums;
using QClickServer;
using QClickServer.Models;

var accounts = new List<Account>();
string? latestVersion = null;
var hostArgs = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    var value = i + 1 < args.Length ? args[i + 1] : null;
    switch (args[i])
    {
        case "--account" when value?.IndexOf(':') > 0:
            var colon = value.IndexOf(':');
            accounts.Add(new Account(value[..colon], value[(colon + 1)..]));
            i++;
            break;
        case "--latest-version" when !string.IsNullOrEmpty(value):
            latestVersion = value;
            i++;
            break;
        case "--account":
        case "--latest-version":
            Console.Error.WriteLine($"{args[i]} needs a value (--account EMAIL:PASSWORD, --latest-version VERSION).");
            return 2;
        default:
            hostArgs.Add(args[i]);
            break;
    }
}

var builder = WebApplication.CreateBuilder(hostArgs.ToArray());
builder.Services.AddSingleton(new Store(accounts, latestVersion));
var app = builder.Build();

// Sign-in: {email, password} -> {user_id, token, user_type}.
app.MapPost("api/auth/login", async (HttpRequest request, Store store) =>
{
    var body = await ReadJson<LoginRequest>(request);
    if (body == null) return Results.BadRequest(new { message = "A JSON body {email, password} is expected." });
    var account = store.SignIn(body.email, body.password);
    if (account == null) return Results.Unauthorized();
    return Results.Ok(new { user_id = account.UserId, token = store.IssueToken(account), user_type = account.UserType });
});

// Test-only: {email, user_type} with user_type 10 (premium) or 1 (bot). Nothing in the app calls it.
app.MapPost("test/user-type", async (HttpRequest request, Store store) =>
{
    var body = await ReadJson<UserTypeRequest>(request);
    if (body == null || body.user_type is not (10 or 1))
        return Results.BadRequest(new { message = "A JSON body {email, user_type} with user_type 10 or 1 is expected." });
    var account = store.FindAccount(body.email);
    if (account == null) return Results.NotFound();
    account.UserType = body.user_type;
    return Results.Ok(new { email = account.Email, user_type = account.UserType });
});

// Update feed: {version, url}, the url being where that release downloads from this server.
app.MapGet("releases", (HttpRequest request, Store store) =>
    store.LatestVersion == null
        ? Results.NotFound()
        : Results.Ok(new
        {
            version = store.LatestVersion,
            url = $"{request.Scheme}://{request.Host}{request.PathBase}/releases/download/{Uri.EscapeDataString(store.LatestVersion)}/QClick-{Uri.EscapeDataString(store.LatestVersion)}.zip",
        }));

// The release file: a zip holding version.txt.
app.MapGet("releases/download/{version}/{file}", (string version, string file, Store store) =>
{
    if (version != store.LatestVersion || file != $"QClick-{version}.zip") return Results.NotFound();
    using var zipBytes = new MemoryStream();
    using (var zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, leaveOpen: true))
    using (var entry = new StreamWriter(zip.CreateEntry("version.txt").Open()))
        entry.Write(version);
    return Results.File(zipBytes.ToArray(), "application/zip", $"QClick-{version}.zip");
});

// E-mail to oneself: SendEmailCommand {title, body, user_id} from a signed-in user ->
// {is_success, message, token}. Sends no mail: the server's log records it.
app.MapPost("api/home/email-to-myself", async (HttpRequest request, Store store, ILogger<Store> log) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<EmailRequest>(request);
    if (body == null) return Results.BadRequest(new { message = "A JSON body {title, body, user_id} is expected." });
    log.LogInformation("E-mail to {Email}: {Title}\n{Body}", account.Email, body.title, body.body);
    return Results.Ok(new { is_success = true, message = $"Recorded for {account.Email}", token = body.token });
});

// A script's last run time: {reference_id} from a signed-in user -> true.
app.MapPost("api/home/update-script-execute-time", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<ScriptReferenceRequest>(request);
    if (string.IsNullOrEmpty(body?.reference_id)) return Results.BadRequest(new { message = "A JSON body {reference_id} is expected." });
    store.SetScriptExecuteTime(account, body.reference_id, DateTime.UtcNow.Ticks);
    return Results.Ok(true);
});

// The user's scripts on the cloud: their reference ids.
app.MapGet("api/home/qscripts", (HttpRequest request, Store store) =>
    SignedIn(request, store) is { } account ? Results.Ok(store.ScriptIds(account.UserId)) : Results.Unauthorized());

// One script's cloud copy: {reference_id, total_step, update_at, client_update_at, script_resource_path}.
app.MapGet("api/home/qscript", (HttpRequest request, string? reference_id, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var script = store.FindScript(account.UserId, reference_id);
    return script == null
        ? Results.NotFound()
        : Results.Ok(new
        {
            script.reference_id,
            script.total_step,
            script.update_at,
            script.client_update_at,
            script_resource_path = FileUrl(request, account.UserId, "scripts", script.reference_id!),
        });
});

// A script's fields (UpSertQScriptCommand) -> {is_success, path_to_update}: the .qclick goes there.
app.MapPost("api/home/qscript", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var script = await ReadJson<CloudScript>(request);
    if (string.IsNullOrEmpty(script?.reference_id)) return Results.BadRequest(new { message = "A script with its reference_id is expected." });
    script.user_id = account.UserId;
    store.UpsertScript(script);
    return Results.Ok(new { is_success = true, path_to_update = FileUrl(request, account.UserId, "scripts", script.reference_id) });
});

app.MapDelete("api/home/qscript", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<ScriptReferenceRequest>(request);
    return Results.Ok(store.Delete(account.UserId, "scripts", body?.reference_id));
});

// The user's run records on the cloud (HistoryDataDto).
app.MapGet("api/home/histories", (HttpRequest request, Store store) =>
    SignedIn(request, store) is { } account ? Results.Ok(store.Histories(account.UserId)) : Results.Unauthorized());

// One run record: {ID, script_resource_path}, the path of its zipped folder.
app.MapGet("api/home/history", (HttpRequest request, string? history_reference_id, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var history = store.FindHistory(account.UserId, history_reference_id);
    return history == null
        ? Results.NotFound()
        : Results.Ok(new { ID = history.reference_id, script_resource_path = FileUrl(request, account.UserId, "histories", history.reference_id!) });
});

// A run record (HistoryDataDto) -> {is_success, path_to_update}: its zipped folder goes there.
app.MapPost("api/home/upsert-history", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var history = await ReadJson<HistoryDataDto>(request);
    if (string.IsNullOrEmpty(history?.reference_id)) return Results.BadRequest(new { message = "A record with its reference_id is expected." });
    history.user_id = account.UserId;
    store.UpsertHistory(history);
    return Results.Ok(new { is_success = true, path_to_update = FileUrl(request, account.UserId, "histories", history.reference_id) });
});

app.MapDelete("api/home/history", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<HistoryReferenceRequest>(request);
    return Results.Ok(store.Delete(account.UserId, "histories", body?.history_reference_id));
});

// The files behind path_to_update, script_resource_path, path_fetch_script and
// path_push_history_script_result: their owner and the bots may read and write them.
app.MapMethods("files/{userId}/{kind}/{referenceId}", ["GET", "PUT"], async (HttpRequest request, string userId, string kind, string referenceId, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    if (account.UserId != userId && account.UserType != 1) return Results.StatusCode(403);
    var key = Store.FileKey(userId, kind, referenceId);
    if (HttpMethods.IsGet(request.Method))
        return store.GetFile(key) is { } data ? Results.File(data, "application/octet-stream") : Results.NotFound();
    using var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    store.PutFile(key, body.ToArray());
    return Results.Ok(true);
});

// Run a script on the cloud (CreateUserTaskCommand) -> {history_reference_id, Message, status}:
// status In Queue (3) once queued, Fail (1) when the script has no cloud copy.
app.MapPost("api/home/user-request-run-task-oncloud", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<TaskRequest>(request);
    if (body == null) return Results.BadRequest(new { message = "A CreateUserTaskCommand body is expected." });
    var task = store.CreateTask(account.UserId, body);
    return Results.Ok(task == null
        ? new { body.history_reference_id, Message = $"No cloud copy of script {body.script_reference_id}, or record {body.history_reference_id} exists.", status = ScriptExecuteResultStatus.Fail }
        : new { body.history_reference_id, Message = $"Queued as task {task.TaskReferenceId}", status = ScriptExecuteResultStatus.InQueue });
});

// {history_reference_id} -> {status, history}: the task's QTaskStatus and its run record.
app.MapPost("api/home/user-fetch-task-status", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<HistoryReferenceRequest>(request);
    var task = store.FindTask(account.UserId, body?.history_reference_id);
    return task == null ? Results.NotFound() : Results.Ok(new { status = task.Status, history = store.FindHistory(account.UserId, body!.history_reference_id) });
});

// {history_reference_id} -> true when the queued task was cancelled.
app.MapPost("api/home/cancel-task-oncloud", async (HttpRequest request, Store store) =>
{
    var account = SignedIn(request, store);
    if (account == null) return Results.Unauthorized();
    var body = await ReadJson<HistoryReferenceRequest>(request);
    return Results.Ok(store.CancelTask(account.UserId, body?.history_reference_id));
});

// Bots only: the task due first (BotFetchTaskDto), or null when none is due.
app.MapPost("api/home/bot-fetch-task", (HttpRequest request, Store store) =>
{
    var bot = SignedIn(request, store);
    if (bot == null) return Results.Unauthorized();
    if (bot.UserType != 1) return Results.StatusCode(403);
    var task = store.TakeDueTask(bot);
    if (task == null) return Results.Content("null", "application/json");
    return Results.Ok(new
    {
        task_reference_id = task.TaskReferenceId,
        task.Request.history_reference_id,
        task.Request.script_reference_id,
        user_id = task.UserId,
        path_fetch_script = FileUrl(request, task.UserId, "scripts", task.Request.script_reference_id!),
        path_push_history_script_result = FileUrl(request, task.UserId, "histories", task.Request.history_reference_id!),
        max_execute_time = Store.MaxExecuteTime,
        task.Request.task_type,
    });
});

// Bots only: the outcome of a task (UpdateUserTaskCommand) -> true when it was the bot's task.
app.MapPost("api/home/bot-update-task-status", async (HttpRequest request, Store store) =>
{
    var bot = SignedIn(request, store);
    if (bot == null) return Results.Unauthorized();
    if (bot.UserType != 1) return Results.StatusCode(403);
    var body = await ReadJson<TaskReport>(request);
    return Results.Ok(body != null && store.CompleteTask(bot, body));
});

app.Run();
return 0;

// The body as T, or null when it is empty or not such JSON.
static async Task<T?> ReadJson<T>(HttpRequest request) where T : class
{
    try
    {
        return await request.ReadFromJsonAsync<T>();
    }
    catch (Exception ex) when (ex is JsonException or InvalidOperationException)
    {
        return null;
    }
}

// Where a file of the user's is read and written on this server.
static string FileUrl(HttpRequest request, string userId, string kind, string referenceId) =>
    $"{request.Scheme}://{request.Host}{request.PathBase}/files/{Uri.EscapeDataString(userId)}/{kind}/{Uri.EscapeDataString(referenceId)}";

// The account of the request's Bearer token, or null.
static Account? SignedIn(HttpRequest request, Store store)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.Ordinal) ? store.FindByToken(header["Bearer ".Length..]) : null;
}

record LoginRequest(string? email, string? password);

record UserTypeRequest(string? email, int user_type);

record EmailRequest(string? title, string? body, string? user_id, long token);

record ScriptReferenceRequest(string? reference_id);

record HistoryReferenceRequest(string? history_reference_id);
