using System;
using System.Runtime.InteropServices;
using System.Threading;
using QClick.Services.ScreenCaptureServices;

namespace QClick.Services.MouseServices;

/// <summary>
/// Moves and clicks on macOS by posting Quartz mouse events to the HID event tap. Callers give
/// screen pixels, as the screenshots hold them; Quartz works in points, so coordinates are divided
/// by the backing scale factor (2.0 on Retina) on the way in and multiplied on the way out.
/// </summary>
public class MacOSMouseService : IMouseService
{
    private const string Quartz = "/System/Library/Frameworks/Quartz.framework/Versions/A/Quartz";
    private const int kCGHIDEventTap = 0;
    private const int kCGEventSourceStateHIDSystemState = 1;
    private const int kCGEventLeftMouseDown = 1;
    private const int kCGEventLeftMouseUp = 2;
    private const int kCGEventRightMouseDown = 3;
    private const int kCGEventRightMouseUp = 4;
    private const int kCGEventMouseMoved = 5;
    private const int kCGEventLeftMouseDragged = 6;
    private const int kCGEventOtherMouseDown = 25;
    private const int kCGEventOtherMouseUp = 26;
    private const int kCGMouseButtonLeft = 0;
    private const int kCGMouseButtonRight = 1;
    private const int kCGMouseButtonCenter = 2;
    private const int kCGMouseEventClickState = 1;
    private const int kCGScrollEventUnitLine = 1;
    private const int DragSteps = 20;
    private static readonly TimeSpan DoubleClickInterval = TimeSpan.FromMilliseconds(500);

    private (int X, int Y) _lastLeftClick;
    private DateTime _lastLeftClickTime;
    private int _clickState;

    [StructLayout(LayoutKind.Sequential)]
    public struct CGPoint
    {
        public double X;
        public double Y;
    }

    [DllImport(Quartz, EntryPoint = "CGEventSourceCreate")]
    public static extern nint CGEventSourceCreate(int stateID);

    [DllImport(Quartz, EntryPoint = "CGEventCreateMouseEvent")]
    public static extern nint CGEventCreateMouseEvent(nint source, int mouseType, CGPoint mouseCursorPosition, int mouseButton);

    /// <summary>
    /// The fixed-argument form of CGEventCreateScrollWheelEvent, which is variadic and so not safe
    /// to call through P/Invoke on Apple silicon.
    /// </summary>
    [DllImport(Quartz, EntryPoint = "CGEventCreateScrollWheelEvent2")]
    public static extern nint CGEventCreateScrollWheelEvent2(nint source, int units, uint wheelCount, int wheel1, int wheel2, int wheel3);

    [DllImport(Quartz, EntryPoint = "CGEventSetIntegerValueField")]
    public static extern void CGEventSetIntegerValueField(nint eventRef, int field, long value);

    [DllImport(Quartz, EntryPoint = "CGEventCreate")]
    public static extern nint CGEventCreate(nint source);

    [DllImport(Quartz, EntryPoint = "CGEventGetLocation")]
    public static extern CGPoint CGEventGetLocation(nint eventRef);

    [DllImport(Quartz, EntryPoint = "CGEventPost")]
    public static extern void CGEventPost(int tapLocation, nint eventRef);

    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/A/CoreFoundation", EntryPoint = "CFRelease")]
    public static extern void CFRelease(nint cf);

    /// <summary>
    /// Quartz leaves the click count to the sender: a left click at the same point within the
    /// double-click interval counts on from the last, so two LeftClicks arrive as a double click.
    /// </summary>
    public void LeftClick(int x, int y)
    {
        var now = DateTime.UtcNow;
        _clickState = (x, y) == _lastLeftClick && now - _lastLeftClickTime < DoubleClickInterval ? _clickState + 1 : 1;
        (_lastLeftClick, _lastLeftClickTime) = ((x, y), now);
        Click(x, y, kCGEventLeftMouseDown, kCGEventLeftMouseUp, kCGMouseButtonLeft, _clickState);
    }

    public void RightClick(int x, int y) => Click(x, y, kCGEventRightMouseDown, kCGEventRightMouseUp, kCGMouseButtonRight, 1);

    public void MiddleClick(int x, int y) => Click(x, y, kCGEventOtherMouseDown, kCGEventOtherMouseUp, kCGMouseButtonCenter, 1);

    public void HoverTo(int x, int y) => PostMouse(kCGEventMouseMoved, ToPoint(x, y), kCGMouseButtonLeft, 0);

    /// <summary>
    /// Scrolls by x lines at the cursor; a positive wheel value scrolls up.
    /// </summary>
    public void ScrollUp(int x) => Post(source => CGEventCreateScrollWheelEvent2(source, kCGScrollEventUnitLine, 1, x, 0, 0));

    public void ScrollDown(int x) => Post(source => CGEventCreateScrollWheelEvent2(source, kCGScrollEventUnitLine, 1, -x, 0, 0));

    /// <summary>
    /// Presses the left button at (x1, y1), sends dragged events in steps to (x2, y2), and releases
    /// it there.
    /// </summary>
    public void Drag(int x1, int y1, int x2, int y2)
    {
        PostMouse(kCGEventLeftMouseDown, ToPoint(x1, y1), kCGMouseButtonLeft, 1);
        for (int i = 1; i <= DragSteps; i++)
        {
            Thread.Sleep(10);
            PostMouse(kCGEventLeftMouseDragged, ToPoint(x1 + (x2 - x1) * i / DragSteps, y1 + (y2 - y1) * i / DragSteps), kCGMouseButtonLeft, 0);
        }
        Thread.Sleep(10);
        PostMouse(kCGEventLeftMouseUp, ToPoint(x2, y2), kCGMouseButtonLeft, 1);
    }

    public (int X, int Y) GetCurrentCursor()
    {
        nint evt = CGEventCreate(IntPtr.Zero);
        if (evt == IntPtr.Zero)
        {
            throw new InvalidOperationException("CGEventCreate failed");
        }

        try
        {
            var point = CGEventGetLocation(evt);
            double scale = MacOSScreenCaptureService.GetBackingScaleFactor();
            return ((int)Math.Round(point.X * scale), (int)Math.Round(point.Y * scale));
        }
        finally
        {
            CFRelease(evt);
        }
    }

    private static CGPoint ToPoint(int x, int y)
    {
        double scale = MacOSScreenCaptureService.GetBackingScaleFactor();
        return new CGPoint { X = x / scale, Y = y / scale };
    }

    private static void Click(int x, int y, int downType, int upType, int button, int clickState)
    {
        var point = ToPoint(x, y);
        PostMouse(kCGEventMouseMoved, point, kCGMouseButtonLeft, 0);
        PostMouse(downType, point, button, clickState);
        PostMouse(upType, point, button, clickState);
    }

    /// <summary>
    /// A click state of 0 leaves the field as Quartz sets it, for moves and drags.
    /// </summary>
    private static void PostMouse(int type, CGPoint point, int button, int clickState) => Post(source =>
    {
        nint evt = CGEventCreateMouseEvent(source, type, point, button);
        if (evt != IntPtr.Zero && clickState > 0)
        {
            CGEventSetIntegerValueField(evt, kCGMouseEventClickState, clickState);
        }
        return evt;
    });

    /// <summary>
    /// Creates and releases a fresh event source for every event, as MacKeyboardService does.
    /// </summary>
    private static void Post(Func<nint, nint> create)
    {
        nint source = CGEventSourceCreate(kCGEventSourceStateHIDSystemState);
        if (source == IntPtr.Zero)
        {
            return;
        }

        try
        {
            nint evt = create(source);
            // Returning here still releases the source through finally.
            if (evt == IntPtr.Zero)
            {
                return;
            }

            CGEventPost(kCGHIDEventTap, evt);
            CFRelease(evt);
        }
        finally
        {
            CFRelease(source);
        }
    }
}
