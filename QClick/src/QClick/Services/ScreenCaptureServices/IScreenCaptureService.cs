namespace QClick.Services.ScreenCaptureServices;

/// <summary>
/// Returns the top-left width x height area of the screen as PNG bytes; empty when the platform
/// cannot capture.
/// </summary>
public interface IScreenCaptureService
{
    byte[] Capture(int width, int height);
}
