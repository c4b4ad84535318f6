/*
 * Picks the screen capture implementation for the operating system the process is running on.
 */
using System.Runtime.InteropServices;
using QClick.Services.ScreenCaptureServices;

namespace QClick.Services.MouseServices;

public static class ScreenCaptureServiceFactory
{
    public static IScreenCaptureService CreateScreenCaptureService()
    {
        // Windows and macOS get real capture; every other OS, Linux included, gets the no-op
        // service that returns empty arrays.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return new WindowsScreenCaptureService();
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return new MacOSScreenCaptureService();
        else
            return new NoOpScreenCaptureService();
    }
}
