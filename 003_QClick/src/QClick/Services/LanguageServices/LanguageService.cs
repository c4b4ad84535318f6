using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Styling;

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
}
