using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Markup.Xaml;
using QClick.Globals;

namespace QClick.Services.LanguageServices;

public class LanguageService : ILanguageService
{
    /// <summary>
    /// Returns an empty string if there is no application, the key is missing or the resource is
    /// not a string.
    /// </summary>
    public string GetString(string key)
    {
        if (Application.Current != null && Application.Current.TryGetResource(key, out object value))
        {
            if (value is string str)
                return str;
        }

        return string.Empty;
    }

    /// <summary>
    /// Swaps the application's string dictionary ("en-US" or "vi-VN") for the one of lang, so
    /// every DynamicResource text changes at once, and remembers the choice in GlobalUserData.lang.
    /// </summary>
    public void SetLanguage(string lang)
    {
        if (Application.Current == null || string.IsNullOrWhiteSpace(lang))
            return;
        var dictionaries = Application.Current.Resources.MergedDictionaries;
        var current = dictionaries.OfType<IResourceDictionary>().FirstOrDefault(d => d.ContainsKey("Auth_Login"));
        var loaded = (IResourceProvider)AvaloniaXamlLoader.Load(new Uri($"avares://QClick/Resources/Production/Langs/{lang}.axaml"));
        if (current != null)
            dictionaries[dictionaries.IndexOf(current)] = loaded;
        else
            dictionaries.Add(loaded);
        GlobalUserData.lang = lang;
    }
}
