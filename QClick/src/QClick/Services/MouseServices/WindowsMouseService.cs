using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using static WindowsKeyboardService;

namespace QClick.Services.MouseServices;

/// <summary>
/// Moves the cursor with user32 SetCursorPos and presses buttons and the wheel through SendInput,
/// with WindowsKeyboardService's INPUT records.
/// </summary>
public class WindowsMouseService : IMouseService
{
    private const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
    private const uint MOUSEEVENTF_LEFTUP = 0x0004;
    private const uint MOUSEEVENTF_RIGHTDOWN = 0x0008;
    private const uint MOUSEEVENTF_RIGHTUP = 0x0010;
    private const uint MOUSEEVENTF_MIDDLEDOWN = 0x0020;
    private const uint MOUSEEVENTF_MIDDLEUP = 0x0040;
    private const uint MOUSEEVENTF_WHEEL = 0x0800;
    private const int WHEEL_DELTA = 120;
    private const int DragSteps = 20;

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SetCursorPos(int x, int y);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool GetCursorPos(out POINT point);

    public void LeftClick(int x, int y) => Click(x, y, MOUSEEVENTF_LEFTDOWN, MOUSEEVENTF_LEFTUP);

    public void RightClick(int x, int y) => Click(x, y, MOUSEEVENTF_RIGHTDOWN, MOUSEEVENTF_RIGHTUP);

    public void MiddleClick(int x, int y) => Click(x, y, MOUSEEVENTF_MIDDLEDOWN, MOUSEEVENTF_MIDDLEUP);

    public void HoverTo(int x, int y) => MoveTo(x, y);

    /// <summary>
    /// Scrolls by x wheel notches at the cursor; a positive wheel value turns away from the user.
    /// </summary>
    public void ScrollUp(int x) => Send([MouseInput(MOUSEEVENTF_WHEEL, x * WHEEL_DELTA)]);

    public void ScrollDown(int x) => Send([MouseInput(MOUSEEVENTF_WHEEL, -x * WHEEL_DELTA)]);

    /// <summary>
    /// Presses the left button at (x1, y1), moves to (x2, y2) in steps so the target sees the
    /// pointer travel, and releases it there.
    /// </summary>
    public void Drag(int x1, int y1, int x2, int y2)
    {
        MoveTo(x1, y1);
        Send([MouseInput(MOUSEEVENTF_LEFTDOWN)]);
        for (int i = 1; i <= DragSteps; i++)
        {
            Thread.Sleep(10);
            MoveTo(x1 + (x2 - x1) * i / DragSteps, y1 + (y2 - y1) * i / DragSteps);
        }
        Thread.Sleep(10);
        Send([MouseInput(MOUSEEVENTF_LEFTUP)]);
    }

    public (int X, int Y) GetCurrentCursor()
    {
        if (!GetCursorPos(out POINT point))
        {
            throw new Win32Exception();
        }
        return (point.X, point.Y);
    }

    private static void MoveTo(int x, int y)
    {
        if (!SetCursorPos(x, y))
        {
            throw new Win32Exception();
        }
    }

    private static void Click(int x, int y, uint down, uint up)
    {
        MoveTo(x, y);
        Send([MouseInput(down), MouseInput(up)]);
    }

    private static INPUT MouseInput(uint flags, int mouseData = 0) => new()
    {
        type = INPUT_MOUSE,
        u = new InputUnion { mi = new MOUSEINPUT { dwFlags = flags, mouseData = mouseData } }
    };
}
