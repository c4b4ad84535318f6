using System;
using System.Diagnostics;
using QClick.Services.MouseServices;

/// <summary>
/// Only the explicit IMouseService members are used through the interface, and they all throw.
/// </summary>
public class LinuxMouseService : IMouseService
{
    /// <summary>
    /// This public LeftClick is reached only through a LinuxMouseService reference, not through
    /// IMouseService.
    /// </summary>
    public void LeftClick(int x, int y)
    {
        SimulateClickOnLinux(x, y);
    }

    static void SimulateClickOnLinux(int x, int y)
    {
        // Starts xdotool without waiting for it; it fails if xdotool is not installed.
        Process.Start("xdotool", $"mousemove {x} {y} click 1");
    }

    void IMouseService.LeftClick(int x, int y)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.RightClick(int x, int y)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.MiddleClick(int x, int y)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.HoverTo(int x, int y)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.ScrollUp(int x)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.ScrollDown(int x)
    {
        throw new PlatformNotSupportedException();
    }

    void IMouseService.Drag(int x1, int y1, int x2, int y2)
    {
        throw new PlatformNotSupportedException();
    }

    public (int X, int Y) GetCurrentCursor()
    {
        throw new PlatformNotSupportedException();
    }
}
