using System;
using System.Runtime.InteropServices;

public class KeyboardServiceFactory
{
    /// <summary>
    /// Picks the keyboard implementation for the current OS and throws on any other platform.
    /// </summary>
    public static IKeyboardService CreateKeyboardService()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new WindowsKeyboardService();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return new MacKeyboardService();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // The Linux implementation throws on every call, so this only defers the failure to
            // the first use.
            return new LinuxKeyboardService();
        }
        else
        {
            throw new NotSupportedException("This platform is not supported.");
        }
    }
}
