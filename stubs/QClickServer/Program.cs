// Stand-in for QClick's cloud service (sign-in, update feed, e-mail to oneself, scripts' run times), in memory, for runs and tests on
// this machine. Usage:
//   dotnet run --project stubs/QClickServer -- --urls http://127.0.0.1:5099 \
//       --account EMAIL:PASSWORD [--account ...] [--latest-version 1.0.1]
// It knows only the accounts given; everyone signs in on the free plan (user_type 0) until the
// test-only call POST test/user-type changes it.
using System.IO.Compression;
using System.Text.Json;
using QClickServer;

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
    var body = await ReadJson<ScriptExecuteTimeRequest>(request);
    if (string.IsNullOrEmpty(body?.reference_id)) return Results.BadRequest(new { message = "A JSON body {reference_id} is expected." });
    store.SetScriptExecuteTime(account, body.reference_id, DateTime.UtcNow.Ticks);
    return Results.Ok(true);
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

// The account of the request's Bearer token, or null.
static Account? SignedIn(HttpRequest request, Store store)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.Ordinal) ? store.FindByToken(header["Bearer ".Length..]) : null;
}

record LoginRequest(string? email, string? password);

record UserTypeRequest(string? email, int user_type);

record EmailRequest(string? title, string? body, string? user_id, long token);

record ScriptExecuteTimeRequest(string? reference_id);
