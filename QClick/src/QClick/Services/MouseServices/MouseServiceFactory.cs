/*
 * Chooses the mouse service implementation that matches the operating system the process is
 * running on.
 */
using System;
using System.Runtime.InteropServices;
using QClick.Services.ScreenCaptureServices;

namespace QClick.Services.MouseServices;

public static class MouseServiceFactory
{
    public static IMouseService CreateMouseService()
    {
        // Checked in order Windows, macOS, Linux; any other OS throws
        // PlatformNotSupportedException, so callers get no fallback service.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return new WindowsMouseService();
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return new MacOSMouseService();
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return new LinuxMouseService();
        else
            throw new PlatformNotSupportedException("Unsupported platform");
    }
}
