// Stand-in for SharpHook's global hook, written from QClick's callers (HotkeyService). On X11 it
// listens on the root window of the display named by $DISPLAY for XInput2 raw key releases
// (libX11 + libXi), which come whichever window has the focus and queue up until read, so even a
// zero-length `xdotool key` tap is seen; polling XQueryKeymap missed those. It raises KeyReleased
// for each. Without a display or XInput2 it ends at once.
using System.Runtime.InteropServices;
using SharpHook.Data;

namespace SharpHook;

public class KeyboardHookEventArgs(KeyboardEventData data) : EventArgs
{
    public KeyboardEventData Data { get; } = data;
}

public interface IGlobalHook : IDisposable
{
    bool IsRunning { get; }

    event EventHandler<KeyboardHookEventArgs>? KeyReleased;

    /// <summary>
    /// Runs the hook; the task ends when the hook is disposed, or at once when it cannot run.
    /// </summary>
    Task RunAsync();
}

public class TaskPoolGlobalHook : IGlobalHook
{
    private const int GenericEvent = 35;
    private const int XIAllMasterDevices = 1;
    private const int XI_RawKeyRelease = 14;
    private volatile bool _disposed;

    public bool IsRunning { get; private set; }

    public event EventHandler<KeyboardHookEventArgs>? KeyReleased;

    public Task RunAsync()
    {
        if (IsRunning) throw new InvalidOperationException("The hook is already running.");
        return Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
    }

    private void Run()
    {
        IntPtr display;
        try
        {
            display = XOpenDisplay(IntPtr.Zero);
        }
        catch (DllNotFoundException)
        {
            return;
        }
        if (display == IntPtr.Zero) return;

        // XEvent is a union of 24 longs.
        var xevent = Marshal.AllocHGlobal(24 * IntPtr.Size);
        try
        {
            if (!SelectRawKeyReleases(display, out var xiOpcode)) return;
            IsRunning = true;

            // X keycode -> KeyCode, for the keys the app knows; other keys report VcUndefined.
            var known = new Dictionary<int, KeyCode>();
            foreach (var code in Enum.GetValues<KeyCode>())
            {
                if (code == KeyCode.VcUndefined) continue;
                var keycode = XKeysymToKeycode(display, (IntPtr)(int)code);
                if (keycode != 0) known[keycode] = code;
            }

            while (!_disposed)
            {
                if (XPending(display) == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                XNextEvent(display, xevent);
                var cookie = Marshal.PtrToStructure<XGenericEventCookie>(xevent);
                if (cookie.header.type != GenericEvent || cookie.header.extension != xiOpcode
                    || XGetEventData(display, xevent) == 0) continue;
                cookie = Marshal.PtrToStructure<XGenericEventCookie>(xevent);
                var keycode = cookie.header.evtype == XI_RawKeyRelease
                    ? Marshal.PtrToStructure<XIRawEvent>(cookie.data).detail
                    : 0;
                XFreeEventData(display, xevent);
                if (keycode == 0) continue;
                var keyCode = known.GetValueOrDefault(keycode, KeyCode.VcUndefined);
                KeyReleased?.Invoke(this, new KeyboardHookEventArgs(new KeyboardEventData(keyCode)));
            }
        }
        finally
        {
            IsRunning = false;
            Marshal.FreeHGlobal(xevent);
            XCloseDisplay(display);
        }
    }

    /// <summary>
    /// Asks for the raw key releases of all master keyboards on the root window.
    /// </summary>
    private static bool SelectRawKeyReleases(IntPtr display, out int xiOpcode)
    {
        if (XQueryExtension(display, "XInputExtension", out xiOpcode, out _, out _) == 0) return false;
        int major = 2, minor = 0;
        try
        {
            if (XIQueryVersion(display, ref major, ref minor) != 0) return false;
        }
        catch (DllNotFoundException)
        {
            return false;
        }

        var maskBits = new byte[4];
        maskBits[XI_RawKeyRelease >> 3] |= (byte)(1 << (XI_RawKeyRelease & 7));
        var handle = GCHandle.Alloc(maskBits, GCHandleType.Pinned);
        try
        {
            var mask = new XIEventMask
            {
                deviceid = XIAllMasterDevices,
                mask_len = maskBits.Length,
                mask = handle.AddrOfPinnedObject(),
            };
            XISelectEvents(display, XDefaultRootWindow(display), ref mask, 1);
        }
        finally
        {
            handle.Free();
        }
        XFlush(display);
        return true;
    }

    public void Dispose()
    {
        _disposed = true;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The fields every X generic event starts with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XGenericEvent
    {
        public int type;
        public nuint serial;
        public int send_event;
        public IntPtr display;
        public int extension;
        public int evtype;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XGenericEventCookie
    {
        public XGenericEvent header;
        public uint cookie;
        public IntPtr data;
    }

    /// <summary>
    /// The leading fields of XIRawEvent, up to the keycode (detail).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct XIRawEvent
    {
        public XGenericEvent header;
        public nuint time;
        public int deviceid;
        public int sourceid;
        public int detail;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XIEventMask
    {
        public int deviceid;
        public int mask_len;
        public IntPtr mask;
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr displayName);

    [DllImport("libX11.so.6")]
    private static extern int XCloseDisplay(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern nuint XDefaultRootWindow(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XQueryExtension(IntPtr display, string name, out int majorOpcode,
        out int firstEvent, out int firstError);

    [DllImport("libX11.so.6")]
    private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

    [DllImport("libX11.so.6")]
    private static extern int XFlush(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XPending(IntPtr display);

    [DllImport("libX11.so.6")]
    private static extern int XNextEvent(IntPtr display, IntPtr xevent);

    [DllImport("libX11.so.6")]
    private static extern int XGetEventData(IntPtr display, IntPtr cookie);

    [DllImport("libX11.so.6")]
    private static extern void XFreeEventData(IntPtr display, IntPtr cookie);

    [DllImport("libXi.so.6")]
    private static extern int XIQueryVersion(IntPtr display, ref int major, ref int minor);

    [DllImport("libXi.so.6")]
    private static extern int XISelectEvents(IntPtr display, nuint window, ref XIEventMask mask, int numMasks);
}
