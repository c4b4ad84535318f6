/*
 * Capture implementation that ignores its arguments and always returns an empty array.
 */
using System;

namespace QClick.Services.ScreenCaptureServices;

public class NoOpScreenCaptureService : IScreenCaptureService
{
    public byte[] Capture(int width, int height)
    {
        return Array.Empty<byte>();
    }
}
