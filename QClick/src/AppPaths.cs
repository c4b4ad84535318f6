using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Resolves the per-user folder that holds app settings, creating it on first use so callers can
/// write files without checking.
/// </summary>
public static class AppPaths
{
    public static string GetAppConfigDirectory()
    {

        string appName = "QClick";
        string appDataPath;
        // macOS has no roaming AppData equivalent, so the per-user Application Support folder is
        // built from the home directory instead.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library",
                "Application Support"
            );
        }
        else
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        var directory = Path.Combine(appDataPath, appName);

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        return directory;
    }

    /// <summary>
    /// Same base folder as the overload above, with subPath appended; nested parts of subPath are
    /// created in one call.
    /// </summary>
    public static string GetAppConfigDirectory(string subPath)
    {
        string appName = "QClick";
        string appDataPath;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library",
                "Application Support"
            );
        }
        else
        {
            appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        var directory = Path.Combine(appDataPath, appName, subPath);

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }
}
