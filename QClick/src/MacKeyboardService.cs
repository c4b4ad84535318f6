using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Sends keyboard input on macOS by posting Quartz events to the session event tap.
/// </summary>
public class MacKeyboardService : IKeyboardService
{
    private const int kCGSessionEventTap = 1;
    private const int kCGEventSourceStateHIDSystemState = 1;

    /// <summary>
    /// Tạo event source cho Quartz event posting.
    /// </summary>
    [DllImport("/System/Library/Frameworks/Quartz.framework/Versions/A/Quartz", EntryPoint = "CGEventSourceCreate")]
    public static extern nint CGEventSourceCreate(int stateID);

    /// <summary>
    /// Tạo keyboard event mới.
    /// </summary>
    [DllImport("/System/Library/Frameworks/Quartz.framework/Versions/A/Quartz", EntryPoint = "CGEventCreateKeyboardEvent")]
    public static extern nint CGEventCreateKeyboardEvent(nint source, ushort virtualKey, bool keyDown);

    /// <summary>
    /// Set Unicode string cho keyboard event - KEY API để gõ text đa ngôn ngữ!
    /// </summary>
    [DllImport("/System/Library/Frameworks/Quartz.framework/Versions/A/Quartz", EntryPoint = "CGEventKeyboardSetUnicodeString")]
    public static extern void CGEventKeyboardSetUnicodeString(nint eventRef, long stringLength, ushort[] unicodeString);

    /// <summary>
    /// Post event ra hệ thống.
    /// </summary>
    [DllImport("/System/Library/Frameworks/Quartz.framework/Versions/A/Quartz", EntryPoint = "CGEventPost")]
    public static extern int CGEventPost(int tapLocation, nint eventRef);

    /// <summary>
    /// Release CoreFoundation object.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/Versions/A/CoreFoundation", EntryPoint = "CFRelease")]
    public static extern void CFRelease(nint cf);

    /// <summary>
    /// FillText: Gõ bất kỳ text nào (đa ngôn ngữ: tiếng việt, 中文, русский, العربية, v.v.)
    /// Sử dụng CGEventKeyboardSetUnicodeString - API chính thức của Apple!
    /// </summary>
    public void FillText(string text)
    {
        // Null and empty text are ignored without creating an event source.
        if (string.IsNullOrEmpty(text))
        {
            System.Console.WriteLine("[MacKeyboard] FillText: Empty text");
            return;
        }

        System.Console.WriteLine($"[MacKeyboard] FillText: Typing {text.Length} chars");

        // Tạo CGEventSource trước
        nint source = CGEventSourceCreate(kCGEventSourceStateHIDSystemState);
        
        if (source == System.IntPtr.Zero)
        {
            System.Console.WriteLine("[MacKeyboard] FillText ERROR: Failed to create CGEventSource");
            return;
        }

        try
        {
            // Each character is sent as its own event; one outside the BMP goes out as its
            // surrogate pair in one event.
            foreach (var ch in text.EnumerateRunes())
            {
                try
                {
                    // Chuyển ký tự thành mảng UTF-16 code unit
                    var unicodeChars = ch.ToString().Select(c => (ushort)c).ToArray();

                    // Tạo event rỗng (virtualKey=0, không phải mã phím thực)
                    nint eventDown = CGEventCreateKeyboardEvent(source, 0, true);
                    // The key code is 0 and the Unicode string set on the event decides which
                    // character is typed, which is what lets any language through.
                    if (eventDown != System.IntPtr.Zero)
                    {
                        // Set unicode string - đây là bí quyết để gõ MỌI ngôn ngữ!
                        CGEventKeyboardSetUnicodeString(eventDown, unicodeChars.Length, unicodeChars);
                        CGEventPost(kCGSessionEventTap, eventDown);
                        CFRelease(eventDown);
                    }
                    else
                    {
                        System.Console.WriteLine($"[MacKeyboard] FillText WARNING: Failed to create keyDown event for '{ch}'");
                    }

                    // A 5 ms pause after each down and up event, so text costs about 10 ms per
                    // character; 100 chars take about 1 second.
                    Thread.Sleep(5);

                    // Key up
                    nint eventUp = CGEventCreateKeyboardEvent(source, 0, false);
                    if (eventUp != System.IntPtr.Zero)
                    {
                        CGEventKeyboardSetUnicodeString(eventUp, unicodeChars.Length, unicodeChars);
                        CGEventPost(kCGSessionEventTap, eventUp);
                        CFRelease(eventUp);
                    }
                    else
                    {
                        System.Console.WriteLine($"[MacKeyboard] FillText WARNING: Failed to create keyUp event for '{ch}'");
                    }

                    Thread.Sleep(5);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine($"[MacKeyboard] FillText ERROR for char '{ch}': {ex.Message}");
                }
            }
            System.Console.WriteLine("[MacKeyboard] FillText: Completed successfully");
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine($"[MacKeyboard] FillText FATAL ERROR: {ex.Message}");
            System.Console.WriteLine($"[MacKeyboard] Stack trace: {ex.StackTrace}");
        }
        finally
        {
            // The source is released in finally so it is freed even when posting fails.
            CFRelease(source);
        }
    }

    public void HoldKey(string key)
    {
        if (!TryGetKeyCode(key, out ushort keyCode))
        {
            return;
        }

        SendKeyEvent(keyCode, true);
    }

    /// <summary>
    /// Holds every key in list order, then releases them in reverse, so modifiers listed first wrap
    /// the rest; ["cmd","c"] gives cmd down, c down, c up, cmd up.
    /// </summary>
    public void PressKeys(List<string> keys)
    {
        if (keys == null || keys.Count == 0)
        {
            return;
        }

        foreach (var key in keys)
        {
            HoldKey(key);
        }

        // Unknown names are skipped on both passes, so a bad name never leaves a key held.
        for (int i = keys.Count - 1; i >= 0; i--)
        {
            ReleaseKey(keys[i]);
        }
    }

    /// <summary>
    /// Taps each key fully before the next, unlike PressKeys which holds them together.
    /// </summary>
    public void PutKey(List<string> keys)
    {
        if (keys == null)
        {
            return;
        }

        foreach (var key in keys)
        {
            PressKey(key);
        }
    }

    public void ReleaseKey(string key)
    {
        if (!TryGetKeyCode(key, out ushort keyCode))
        {
            return;
        }

        SendKeyEvent(keyCode, false);
    }

    private static void PressKey(string key)
    {
        if (!TryGetKeyCode(key, out ushort keyCode))
        {
            return;
        }

        SendKeyEvent(keyCode, true);
        SendKeyEvent(keyCode, false);
    }

    /// <summary>
    /// Creates and releases a fresh event source for every single event.
    /// </summary>
    private static void SendKeyEvent(ushort keyCode, bool keyDown)
    {
        nint source = CGEventSourceCreate(kCGEventSourceStateHIDSystemState);
        if (source == System.IntPtr.Zero)
        {
            return;
        }

        try
        {
            nint evt = CGEventCreateKeyboardEvent(source, keyCode, keyDown);
            // Returning here still releases the source through finally.
            if (evt == System.IntPtr.Zero)
            {
                return;
            }

            CGEventPost(kCGSessionEventTap, evt);
            CFRelease(evt);
        }
        finally
        {
            CFRelease(source);
        }
    }

    /// <summary>
    /// Names are trimmed and matched case-insensitively; blank or unknown names return false with
    /// keyCode left at 0.
    /// </summary>
    private static bool TryGetKeyCode(string key, out ushort keyCode)
    {
        keyCode = 0;
        if (string.IsNullOrWhiteSpace(key))
        {
            return false;
        }

        return KeyCodes.TryGetValue(key.Trim(), out keyCode);
    }

    /// <summary>
    /// Maps names to macOS virtual key codes; several aliases share a code, such as enter and
    /// return, or del and forwarddelete.
    /// </summary>
    private static readonly Dictionary<string, ushort> KeyCodes = new(System.StringComparer.OrdinalIgnoreCase)
    {
        // Letters
        { "a", 0x00 }, { "s", 0x01 }, { "d", 0x02 }, { "f", 0x03 }, { "h", 0x04 },
        { "g", 0x05 }, { "z", 0x06 }, { "x", 0x07 }, { "c", 0x08 }, { "v", 0x09 },
        { "b", 0x0B }, { "q", 0x0C }, { "w", 0x0D }, { "e", 0x0E }, { "r", 0x0F },
        { "y", 0x10 }, { "t", 0x11 }, { "1", 0x12 }, { "2", 0x13 }, { "3", 0x14 },
        { "4", 0x15 }, { "6", 0x16 }, { "5", 0x17 }, { "=", 0x18 }, { "9", 0x19 },
        { "7", 0x1A }, { "-", 0x1B }, { "8", 0x1C }, { "0", 0x1D }, { "]", 0x1E },
        { "o", 0x1F }, { "u", 0x20 }, { "[", 0x21 }, { "i", 0x22 }, { "p", 0x23 },
        { "return", 0x24 }, { "enter", 0x24 }, { "l", 0x25 }, { "j", 0x26 }, { "'", 0x27 },
        { "k", 0x28 }, { ";", 0x29 }, { "\\", 0x2A }, { ",", 0x2B }, { "/", 0x2C },
        { "n", 0x2D }, { "m", 0x2E }, { ".", 0x2F }, { "tab", 0x30 }, { "space", 0x31 },
        { "delete", 0x33 }, { "backspace", 0x33 }, { "escape", 0x35 }, { "esc", 0x35 },
        { "command", 0x37 }, { "cmd", 0x37 }, { "shift", 0x38 }, { "capslock", 0x39 },
        { "option", 0x3A }, { "alt", 0x3A }, { "control", 0x3B }, { "ctrl", 0x3B },
        { "rightshift", 0x3C }, { "rightoption", 0x3D }, { "rightcontrol", 0x3E },
        { "home", 0x73 }, { "pageup", 0x74 }, { "forwarddelete", 0x75 }, { "del", 0x75 },
        { "end", 0x77 }, { "pagedown", 0x79 }, { "left", 0x7B }, { "leftarrow", 0x7B },
        { "right", 0x7C }, { "rightarrow", 0x7C }, { "down", 0x7D }, { "downarrow", 0x7D },
        { "up", 0x7E }, { "uparrow", 0x7E }
    };
}
