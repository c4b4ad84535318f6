using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using QClick.Globals;

[assembly: AvaloniaTestApplication(typeof(QClick.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QClick.Tests;

/// <summary>
/// The app's own App (its resources, styles and strings) on the headless platform. The app's
/// folders (ApplicationData) point at a fresh temp folder for this test run.
/// </summary>
public static class TestApp
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "qclick-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void PointApplicationDataAtTemp()
    {
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    private static Window _window;

    /// <summary>
    /// Shows content in a window of its own, closing the one shown before, so dialogs find it.
    /// </summary>
    public static Window Show(Control content)
    {
        _window?.Close();
        _window = new Window { Content = content, Width = 1200, Height = 900 };
        _window.Show();
        return _window;
    }

    /// <summary>
    /// Forgets the signed-in user and every saved file, as on a fresh install.
    /// </summary>
    public static void Reset()
    {
        GlobalUserData.userID = GlobalUserData.BearerToken = GlobalUserData.lang = GlobalUserData.ThemeVariantQ = string.Empty;
        GlobalUserData.UserType = -1;
        GlobalUserData.SaveHistory = false;
        GlobalUserData.ClearScripts();
        GlobalUserData.scripts_result.Clear();
        foreach (var dir in Directory.GetDirectories(ConfigHome))
            Directory.Delete(dir, true);
    }
}

/// <summary>
/// The cloud service stand-in (stubs/QClickServer) on a free loopback port, with the accounts the
/// tests sign in with.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    public const string Email = "user@qclick.test", Password = "pa:ss", BotEmail = "bot@qclick.test", LatestVersion = "1.2.0";
    private readonly Process _process;
    public string BaseUrl { get; }

    public ServerFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "QClick.sln")))
            root = Path.GetDirectoryName(root)!;
        var dll = Directory.GetFiles(Path.Combine(root, "stubs", "QClickServer", "bin"), "QClickServer.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        _process = Process.Start(new ProcessStartInfo("dotnet",
            $"\"{dll}\" --urls {BaseUrl} --account {Email}:{Password} --account {BotEmail}:bot --latest-version {LatestVersion}")
        { RedirectStandardOutput = true, RedirectStandardError = true })!;
        using var client = new HttpClient();
        for (var i = 0; i < 100; i++)
        {
            try
            {
                if (client.GetAsync(BaseUrl + "releases").Result.IsSuccessStatusCode)
                    return;
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(100);
        }
        throw new InvalidOperationException("The stand-in server did not start.");
    }

    public string UpdateUrl => BaseUrl + "releases";

    /// <summary>
    /// The stand-in's test-only call: 10 premium, 1 bot.
    /// </summary>
    public void SetUserType(string email, int userType)
    {
        using var client = new HttpClient();
        client.PostAsJsonAsync(BaseUrl + "test/user-type", new { email, user_type = userType }).Result.EnsureSuccessStatusCode();
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
    }
}

[Xunit.CollectionDefinition("server")]
public class ServerCollection : Xunit.ICollectionFixture<ServerFixture>
{
}
