using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using QClick.Common;
using QClick.Consts;
using QClick.Globals;
using QClick.Services;
using QClick.Services.ImageProcessServices;
using QClick.Services.LanguageServices;
using QClick.Services.MouseServices;
using QClick.Services.ScriptServices;
using SukiUI.Demo.Features.ControlsLibrary;
using SukiUI.Demo.Features.Dashboard;
using SukiUI.Demo.Features.Theming;
using SharpHook.Data;
using SukiUI.Dialogs;
using SukiUI.Toasts;

namespace QClick;

/// <summary>
/// The start: creates the services, joins them to the pages of the main window and applies the
/// saved language and theme. QCLICK_API_URL and QCLICK_UPDATE_URL point it at another service.
/// </summary>
public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // An environment variable, when set, replaces the built-in address. When unset, the
            // Const value is used.
            var apiService = new QClickApiService(Environment.GetEnvironmentVariable("QCLICK_API_URL") ?? Const.ApiBaseUrl);
            var updateUrl = Environment.GetEnvironmentVariable("QCLICK_UPDATE_URL") ?? Const.VersionUrl;
            var fileService = new FileService();
            var languageService = new LanguageService();
            var qbot = new QBot(MouseServiceFactory.CreateMouseService(), KeyboardServiceFactory.CreateKeyboardService(),
                ScreenCaptureServiceFactory.CreateScreenCaptureService(), new ImageProcessService(), languageService, apiService);
            var scriptService = new ScriptService(apiService, fileService, qbot, languageService, new SukiToastManager());
            var backgroundService = new BackgroundService(scriptService);
            var hotkeyService = new HotkeyService();

            GlobalUserData.AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3);
            GlobalUserData.ApplyUpdateAsync = () => ApplyUpdate(desktop);
            // Language and theme are set before any view model or the window is created.
            ApplySavedSettings(languageService);

            var login = new LoginViewModel(apiService, fileService, languageService, new SukiDialogManager(), updateUrl);
            var window = new MainWindow();
            window.AccountPage.DataContext = login;
            var scenarios = new CollectionsViewModel(qbot, languageService, new SukiDialogManager(), scriptService);
            window.ScenariosPage.DataContext = scenarios;
            window.HistoryPage.DataContext = ScriptExecuteResultViewModel.Instance;
            ScriptExecuteResultViewModel.Instance.ApiService = apiService;
            // The History page hides its commands while a run goes on, and shows the run's end.
            qbot.IsRunningChanged += (_, _) => Dispatcher.UIThread.Post(async () =>
            {
                ScriptExecuteResultViewModel.Instance.IsRunning = qbot.IsRunning;
                await ScriptExecuteResultViewModel.Instance.Refresh();
            });
            window.SettingsPage.DataContext = new ThemingViewModel();
            window.Opened += async (_, _) =>
            {
                // Primary can be null. The resolution and offset then stay (0, 0).
                if (window.Screens.Primary is { } screen)
                {
                    GlobalData.ScreenResolution = (screen.Bounds.Width, screen.Bounds.Height);
                    // The offset is non-zero when the primary screen is not at the top-left of the
                    // desktop.
                    GlobalData.ScreenOriginOffset = (screen.Bounds.X, screen.Bounds.Y);
                }
                // Auto login waits until the window has opened and the screen values are set.
                await login.TryAutoLogin();
            };
            desktop.MainWindow = window;
            desktop.ShutdownRequested += (_, _) =>
            {
                // The background loop and the keyboard hook are both ended when the app is asked
                // to close.
                backgroundService.Stop();
                hotkeyService.Dispose();
            };
            backgroundService.Start();
            // The handler is set before Start, so the first keys the hook reports already have a
            // handler. The Start task is not awaited.
            hotkeyService.OnHotkeyTriggered = DoubleTapHotkeys(qbot, scenarios, languageService);
            _ = hotkeyService.Start();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// F2 released twice within a second runs the selected scenario, Escape twice stops the run;
    /// a toast says so. The hook calls from its own thread.
    /// </summary>
    private static Action<KeyCode> DoubleTapHotkeys(QBot qbot, CollectionsViewModel scenarios, LanguageService languageService)
    {
        // This map is read and written only inside the returned callback.
        var lastRelease = new Dictionary<KeyCode, DateTime>();
        return key =>
        {
            var now = DateTime.UtcNow;
            // For example, F2 released at 10.0 s and again at 10.8 s counts as twice. Released at
            // 10.0 s and 11.5 s, it does not.
            var twice = lastRelease.TryGetValue(key, out var last) && now - last <= TimeSpan.FromSeconds(1);
            // Setting MinValue after a double tap means a third quick release starts a new pair.
            // Three fast taps trigger once, four trigger twice.
            lastRelease[key] = twice ? DateTime.MinValue : now;
            if (!twice)
                return;
            // SelectedScripts and IsRunning are checked on the UI thread when the post runs, not
            // when the key was released.
            Dispatcher.UIThread.Post(() =>
            {
                var notification = key switch
                {
                    KeyCode.VcF2 when scenarios.SelectedScripts != null && !qbot.IsRunning => "Notification_AutoStart",
                    KeyCode.VcEscape when qbot.IsRunning => "Notification_AutoStop",
                    _ => null,
                };
                // Other keys, F2 with no selection or while a run goes on, and Escape with no run
                // all do nothing and show no toast.
                if (notification == null)
                    return;
                new SukiToastManager().CreateInfoToast().WithTitle(languageService.GetString("Notification"))
                    .WithContent(languageService.GetString(notification)).Queue();
                if (key == KeyCode.VcF2)
                    scenarios.ExecuteCommand.Execute(null);
                else
                    qbot.Stop();
            });
        };
    }

    /// <summary>
    /// Language, theme and history choices kept with the saved credentials.
    /// </summary>
    private static void ApplySavedSettings(LanguageService languageService)
    {
        var saved = CredentialStorage.LoadCredentials();
        if (saved == null)
            return;
        // A missing language or theme is stored as an empty string. SetLanguage still receives the
        // value as saved.
        GlobalUserData.lang = saved.lang ?? string.Empty;
        GlobalUserData.ThemeVariantQ = saved.ThemeVariantQ ?? string.Empty;
        GlobalUserData.SukiColorThemeQ = saved.SukiColorThemeQ;
        GlobalUserData.SaveHistory = saved.SaveHistory;
        languageService.SetLanguage(saved.lang);
        ThemingViewModel.ApplyTheme();
    }

    /// <summary>
    /// Opens the newest downloaded release through the system shell and closes the app so the
    /// release can replace it.
    /// </summary>
    private static Task ApplyUpdate(IClassicDesktopStyleApplicationLifetime desktop)
    {
        // Any file in the folder counts, whatever its type. The one written last wins.
        var release = new DirectoryInfo(AppPaths.GetAppConfigDirectory("updates")).GetFiles()
            .OrderByDescending(file => file.LastWriteTimeUtc).FirstOrDefault();
        if (release == null)
            return Task.CompletedTask;
        try
        {
            // UseShellExecute has the system open the file with whatever handler is registered for
            // it.
            Process.Start(new ProcessStartInfo(release.FullName) { UseShellExecute = true });
        }
        catch (Win32Exception ex)
        {
            // If the file cannot be opened, the app keeps running and no shutdown happens.
            Console.WriteLine($"[qclick] cannot open {release.FullName}: {ex.Message}");
            return Task.CompletedTask;
        }
        // Shutdown happens only after the release was started.
        desktop.Shutdown();
        return Task.CompletedTask;
    }
}
