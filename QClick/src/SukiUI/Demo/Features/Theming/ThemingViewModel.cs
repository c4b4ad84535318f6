using Avalonia;
using Avalonia.Styling;
using QClick.Globals;

namespace SukiUI.Demo.Features.Theming;

/// <summary>
/// The Settings page: base theme and the history switch, both kept with the saved credentials
/// (GlobalUserData.SaveLocalData) and applied at start.
/// </summary>
public partial class ThemingViewModel : ViewModelBase
{
    public bool IsLightTheme
    {
        get => GlobalUserData.ThemeVariantQ != ThemeVariant.Dark.ToString();
        set
        {
            GlobalUserData.ThemeVariantQ = (value ? ThemeVariant.Light : ThemeVariant.Dark).ToString();
            ApplyTheme();
            GlobalUserData.SaveLocalData();
            OnPropertyChanged();
        }
    }

    public bool SaveHistory
    {
        get => GlobalUserData.SaveHistory;
        set
        {
            GlobalUserData.SaveHistory = value;
            GlobalUserData.SaveLocalData();
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Puts GlobalUserData.ThemeVariantQ on the application; anything but "Dark" is light.
    /// </summary>
    public static void ApplyTheme()
    {
        if (Application.Current != null)
            Application.Current.RequestedThemeVariant = GlobalUserData.ThemeVariantQ == ThemeVariant.Dark.ToString() ? ThemeVariant.Dark : ThemeVariant.Light;
    }
}
