using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using QClick.Consts;
using QClick.Globals;
using QClick.Models;
using QClick.Services.LanguageServices;
using SukiUI.Dialogs;

namespace SukiUI.Demo.Features.Dashboard;

/// <summary>
/// The Account page: sign-in against the cloud service, the saved credentials, the language and
/// the update check.
/// </summary>
public partial class LoginViewModel(QClickApiService apiService, FileService fileService, LanguageService languageService, ISukiDialogManager dialogManager, string updateUrl) : ViewModelBase
{
    [ObservableProperty] private string _email = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private bool _isLoggedIn;
    [ObservableProperty] private string _latestVersion = string.Empty;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private string _updateStatus = string.Empty;
    [ObservableProperty] private bool _isCheckingVersion;
    [ObservableProperty] private bool _isUpdating;
    private string? _releaseUrl;

    public string CurrentVersion => GlobalUserData.AppVersion;

    [RelayCommand]
    private async Task Login()
    {
        IsBusy = true;
        try
        {
            var result = await apiService.PostJson<LoginDto>(new { email = Email, password = Password }, "api/auth/login");
            // A null reply or an empty token counts as a failed sign-in: nothing is saved, and the
            // finally still clears IsBusy.
            if (string.IsNullOrEmpty(result?.token))
            {
                dialogManager.CreateDialog()
                    .WithTitle(languageService.GetString("Login_Message_FailureTitle"))
                    .WithContent(languageService.GetString("Login_Message_CheckPassword"))
                    .Dismiss().ByClickingBackground()
                    .WithActionButton("OK", _ => { }, true)
                    .TryShow();
                return;
            }

            GlobalUserData.userID = result.user_id;
            GlobalUserData.BearerToken = result.token;
            GlobalUserData.UserType = result.user_type;
            // Credentials are saved only after a non-empty token came back, and before the loads.
            // If a load throws, they stay saved while IsLoggedIn stays false.
            CredentialStorage.SaveCredentials(Email, Password, GlobalUserData.lang, GlobalUserData.SukiColorThemeQ, GlobalUserData.ThemeVariantQ, GlobalUserData.SaveHistory);
            await GlobalUserData.LoadUserData();
            await GlobalUserData.LoadAllResult();
            IsLoggedIn = true;
        }
        finally
        {
            IsBusy = false;
        }
        // This runs after IsBusy clears, and only on success: the failure path returns inside the
        // try.
        await CheckVersion();
    }

    /// <summary>
    /// The start calls this: saved credentials with a user name sign in by themselves.
    /// </summary>
    public async Task TryAutoLogin()
    {
        var saved = CredentialStorage.LoadCredentials();
        // No saved credentials, or an empty user name, leaves the page as it is.
        if (string.IsNullOrEmpty(saved?.Username))
            return;
        Email = saved.Username;
        Password = saved.Password;
        await Login();
    }

    /// <summary>
    /// Forgets the user's data and the saved user name and password; the language, theme and
    /// history choices stay saved.
    /// </summary>
    [RelayCommand]
    private void Logout()
    {
        GlobalUserData.userID = string.Empty;
        GlobalUserData.BearerToken = string.Empty;
        GlobalUserData.UserType = -1;
        GlobalUserData.ClearScripts();
        GlobalUserData.scripts_result.Clear();
        // Saving an empty user name makes TryAutoLogin skip the next start.
        CredentialStorage.SaveCredentials(string.Empty, string.Empty, GlobalUserData.lang, GlobalUserData.SukiColorThemeQ, GlobalUserData.ThemeVariantQ, GlobalUserData.SaveHistory);
        Password = string.Empty;
        IsLoggedIn = false;
    }

    [RelayCommand]
    private void SetLanguage(string lang)
    {
        languageService.SetLanguage(lang);
        // Load first, so that changing the language keeps the stored user name and password.
        var saved = CredentialStorage.LoadCredentials();
        CredentialStorage.SaveCredentials(saved?.Username ?? string.Empty, saved?.Password ?? string.Empty, lang, GlobalUserData.SukiColorThemeQ, GlobalUserData.ThemeVariantQ, GlobalUserData.SaveHistory);
    }

    [RelayCommand]
    private void Register() => OpenUrl(Const.BaseUrl + "register");

    [RelayCommand]
    private void ForgotPassword() => OpenUrl(Const.BaseUrl + "forgot-password");

    private static void OpenUrl(string url)
    {
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    [RelayCommand]
    private async Task CheckVersion()
    {
        IsCheckingVersion = true;
        try
        {
            var json = await apiService.ClientGetAsync<VersionDto>(null, updateUrl);
            var feed = json == null ? null : JsonConvert.DeserializeObject<VersionDto>(json);
            // A missing feed or an unparsable version leaves LatestVersion and _releaseUrl as they
            // were.
            if (feed == null || !Version.TryParse(feed.version, out var latest))
            {
                IsUpdateAvailable = false;
                UpdateStatus = $"{updateUrl} ?";
                return;
            }
            LatestVersion = feed.version;
            _releaseUrl = feed.url;
            // An unparsable current version offers no update. For example, latest 1.2.0 against
            // current 1.1.9 gives true.
            IsUpdateAvailable = Version.TryParse(CurrentVersion, out var current) && latest > current;
            UpdateStatus = string.Empty;
        }
        catch (JsonException)
        {
            // Only JSON errors land here. Any other exception from the request passes on after the
            // finally.
            IsUpdateAvailable = false;
            UpdateStatus = $"{updateUrl} ?";
        }
        finally
        {
            IsCheckingVersion = false;
        }
    }

    /// <summary>
    /// Downloads the latest release into the app's updates folder and hands over to
    /// GlobalUserData.ApplyUpdateAsync, which the start sets.
    /// </summary>
    [RelayCommand]
    private async Task Update()
    {
        if (string.IsNullOrEmpty(_releaseUrl))
            return;
        IsUpdating = true;
        UpdateStatus = languageService.GetString("Update_Downloading");
        try
        {
            // The file keeps the last segment of the release URL's path, so a path ending
            // /app-1.2.zip gives updates/app-1.2.zip.
            var target = Path.Combine(AppPaths.GetAppConfigDirectory("updates"), Path.GetFileName(new Uri(_releaseUrl).LocalPath));
            if (!await fileService.DownloadFileAsync(_releaseUrl, target, GlobalUserData.BearerToken))
            {
                UpdateStatus = $"{_releaseUrl} ?";
                return;
            }
            UpdateStatus = target;
            // With no handler set, the download stays in place and the status shows its path.
            if (GlobalUserData.ApplyUpdateAsync != null)
                await GlobalUserData.ApplyUpdateAsync();
        }
        finally
        {
            IsUpdating = false;
        }
    }
}
