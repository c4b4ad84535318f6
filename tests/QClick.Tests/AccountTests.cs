using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QClick.Globals;
using QClick.Services.LanguageServices;
using SukiUI.Demo.Features.Dashboard;
using SukiUI.Demo.Features.Theming;
using SukiUI.Dialogs;
using Xunit;

namespace QClick.Tests;

/// <summary>
/// The Account and Settings pages: sign-in against the stand-in, saved credentials, language,
/// theme and the update check.
/// </summary>
[Collection("server")]
public class AccountTests
{
    private readonly ServerFixture _server;

    /// <summary>
    /// Each test starts from a reset app state. AppVersion is set below the feed's latest version,
    /// so an update is offered unless a test changes it.
    /// </summary>
    public AccountTests(ServerFixture server)
    {
        _server = server;
        TestApp.Reset();
        GlobalUserData.AppVersion = "1.0.0";
    }

    private (LoginViewModel Login, Window Window) OpenAccountPage(string apiUrl = null)
    {
        var login = new LoginViewModel(new QClickApiService(apiUrl ?? _server.BaseUrl), new FileService(), new LanguageService(),
            new SukiDialogManager(), _server.UpdateUrl);
        return (login, TestApp.Show(new LoginView { DataContext = login }));
    }

    /// <summary>
    /// Pending dispatcher jobs run first, so text raised by the commands has reached the visual
    /// tree before the search.
    /// </summary>
    private static bool ShowsText(Window window, string text)
    {
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text);
    }

    [AvaloniaFact]
    public async Task Signing_in_keeps_the_user_and_the_credentials_and_reads_the_feed()
    {
        var (login, window) = OpenAccountPage();
        login.Email = ServerFixture.Email;
        login.Password = ServerFixture.Password;

        await login.LoginCommand.ExecuteAsync(null);

        Assert.True(login.IsLoggedIn);
        Assert.False(string.IsNullOrEmpty(GlobalUserData.userID));
        Assert.False(string.IsNullOrEmpty(GlobalUserData.BearerToken));
        // The regular account signs in with user type 0. Only the bot account is raised to 1, in
        // CloudTests.
        Assert.Equal(0, GlobalUserData.UserType);
        Assert.Equal(ServerFixture.Email, CredentialStorage.LoadCredentials()!.Username);
        Assert.Equal(ServerFixture.LatestVersion, login.LatestVersion);
        Assert.True(login.IsUpdateAvailable);
        Assert.True(ShowsText(window, "Welcome, you are logged in"));
    }

    [AvaloniaTheory]
    [InlineData(ServerFixture.Email, "wrong", false)]
    [InlineData("", "", false)]
    [InlineData(ServerFixture.Email, ServerFixture.Password, true)]
    public async Task A_refused_or_failed_sign_in_shows_the_failure_dialog(string email, string password, bool serverDown)
    {
        // With serverDown the service points at a loopback address taken to have no listener. A
        // transport failure must then show the same dialog as a refused password.
        var (login, window) = OpenAccountPage(serverDown ? "http://127.0.0.1:9/" : null);
        login.Email = email;
        login.Password = password;

        await login.LoginCommand.ExecuteAsync(null);

        Assert.False(login.IsLoggedIn);
        Assert.False(login.IsBusy);
        Assert.Equal(string.Empty, GlobalUserData.userID);
        Assert.Null(CredentialStorage.LoadCredentials());
        Assert.True(ShowsText(window, "Login Failed!"));
        // The message is read from the app resources, so the check follows the current language.
        Assert.True(ShowsText(window, (string)Application.Current!.FindResource("Login_Message_CheckPassword")!));
    }

    [AvaloniaFact]
    public async Task A_later_start_signs_in_by_itself_until_logout()
    {
        var (first, _) = OpenAccountPage();
        first.Email = ServerFixture.Email;
        first.Password = ServerFixture.Password;
        await first.LoginCommand.ExecuteAsync(null);
        // Clearing userID acts as a new start of the app. TryAutoLogin then has only the saved
        // credentials to go on.
        GlobalUserData.userID = string.Empty;

        var (second, _) = OpenAccountPage();
        await second.TryAutoLogin();
        Assert.True(second.IsLoggedIn);
        Assert.Equal(ServerFixture.Email, second.Email);

        second.LogoutCommand.Execute(null);
        Assert.False(second.IsLoggedIn);
        Assert.Equal(string.Empty, GlobalUserData.BearerToken);

        // After logout the saved credentials must no longer sign in.
        var (third, _) = OpenAccountPage();
        await third.TryAutoLogin();
        Assert.False(third.IsLoggedIn);
    }

    [AvaloniaFact]
    public void The_language_switches_at_once_and_is_kept()
    {
        var (login, window) = OpenAccountPage();

        login.SetLanguageCommand.Execute("vi-VN");
        Assert.True(ShowsText(window, "Mật khẩu"));
        Assert.Equal("vi-VN", CredentialStorage.LoadCredentials()!.lang);

        login.SetLanguageCommand.Execute("en-US");
        Assert.True(ShowsText(window, "Password"));
        Assert.Equal("en-US", CredentialStorage.LoadCredentials()!.lang);
    }

    [AvaloniaFact]
    public async Task The_theme_and_the_history_switch_are_applied_and_kept()
    {
        var (login, _) = OpenAccountPage();
        login.Email = ServerFixture.Email;
        login.Password = ServerFixture.Password;
        await login.LoginCommand.ExecuteAsync(null);
        var settings = new ThemingViewModel();

        settings.IsLightTheme = false;
        settings.SaveHistory = true;
        Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
        Assert.Equal("Dark", CredentialStorage.LoadCredentials()!.ThemeVariantQ);
        Assert.True(CredentialStorage.LoadCredentials()!.SaveHistory);

        settings.IsLightTheme = true;
        Assert.Equal(ThemeVariant.Light, Application.Current.ActualThemeVariant);
        Assert.Equal("Light", CredentialStorage.LoadCredentials()!.ThemeVariantQ);
    }

    [AvaloniaFact]
    public async Task The_update_downloads_the_latest_release_and_applies_it()
    {
        var (login, _) = OpenAccountPage();
        var applied = false;
        GlobalUserData.ApplyUpdateAsync = () => { applied = true; return Task.CompletedTask; };
        // ApplyUpdateAsync is replaced so the call is recorded instead of run. At the latest
        // version no update may be offered.
        GlobalUserData.AppVersion = ServerFixture.LatestVersion;
        await login.CheckVersionCommand.ExecuteAsync(null);
        Assert.False(login.IsUpdateAvailable);

        GlobalUserData.AppVersion = "1.0.0";
        await login.CheckVersionCommand.ExecuteAsync(null);
        Assert.True(login.IsUpdateAvailable);
        await login.UpdateCommand.ExecuteAsync(null);

        Assert.True(applied);
        // The release is kept in the updates folder as QClick-<version>.zip.
        Assert.True(File.Exists(Path.Combine(AppPaths.GetAppConfigDirectory("updates"), $"QClick-{ServerFixture.LatestVersion}.zip")));

        // A download with a token leaves none behind for a later one without it to another server.
        var files = new FileService();
        Assert.True(await files.DownloadFileAsync(_server.UpdateUrl, Path.Combine(TestApp.ConfigHome, "feed.json"), "cloud-token"));
        // Port 0 lets the OS pick a free port. The listener is stopped at once so HttpListener can
        // bind the same port.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var other = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        using var listener = new HttpListener { Prefixes = { other } };
        listener.Start();
        // This call passes no token, and its request must carry no Authorization header left from
        // the "cloud-token" call.
        var download = files.DownloadFileAsync(other + "release.zip", Path.Combine(TestApp.ConfigHome, "release.zip"));
        var request = await listener.GetContextAsync();
        Assert.Null(request.Request.Headers["Authorization"]);
        // An empty response that is closed still counts as a successful download.
        request.Response.Close();
        Assert.True(await download);
    }
}
