namespace SukiUI.Models;

/// <summary>
/// What CredentialStorage saves (encrypted JSON): the login and the UI preferences.
/// </summary>
public class UserCredentials
{
    public string Username { get; set; }
    public string Password { get; set; }
    public string lang { get; set; }
    public SukiColorTheme SukiColorThemeQ { get; set; }
    public string ThemeVariantQ { get; set; }
    public bool SaveHistory { get; set; }
}
