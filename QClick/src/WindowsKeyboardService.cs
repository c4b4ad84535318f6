using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Sends keyboard input on Windows through user32 SendInput. Key names are the ones
/// MacKeyboardService knows, mapped to Windows virtual-key codes; command/cmd is the Windows key.
/// </summary>
public class WindowsKeyboardService : IKeyboardService
{
    internal const uint INPUT_MOUSE = 0;
    internal const uint INPUT_KEYBOARD = 1;
    internal const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
    internal const uint KEYEVENTF_KEYUP = 0x0002;
    internal const uint KEYEVENTF_UNICODE = 0x0004;

    [StructLayout(LayoutKind.Sequential)]
    internal struct INPUT
    {
        public uint type;
        public InputUnion u;
    }

    /// <summary>
    /// Sized and aligned for MOUSEINPUT, its largest member, so INPUT is 40 bytes on x64 and 28 on
    /// x86, the size SendInput checks.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct InputUnion
    {
        [FieldOffset(0)] public MOUSEINPUT mi;
        [FieldOffset(0)] public KEYBDINPUT ki;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct MOUSEINPUT
    {
        public int dx;
        public int dy;
        public int mouseData;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public nint dwExtraInfo;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

    /// <summary>
    /// Sends the records in one call, so nothing else is interleaved with them; throws when Windows
    /// takes fewer than given (for example while the desktop is locked).
    /// </summary>
    internal static void Send(INPUT[] inputs)
    {
        if (inputs.Length > 0 && SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>()) != inputs.Length)
        {
            throw new Win32Exception();
        }
    }

    /// <summary>
    /// Holds every key in list order, then releases them in reverse; unknown names are skipped.
    /// </summary>
    public void PressKeys(List<string> keys)
    {
        if (keys != null)
        {
            Send(BuildKeyCombination(keys));
        }
    }

    /// <summary>
    /// Taps each key fully before the next.
    /// </summary>
    public void PutKey(List<string> keys)
    {
        foreach (var key in keys ?? [])
        {
            Send(BuildKeyCombination([key]));
        }
    }

    /// <summary>
    /// Types any text as KEYEVENTF_UNICODE records, one down and up per UTF-16 code unit (a character
    /// outside the BMP goes as its two surrogates), with a 5 ms pause after each unit as on macOS.
    /// </summary>
    public void FillText(string text)
    {
        foreach (var unit in BuildUnicodeText(text).Chunk(2))
        {
            Send(unit);
            Thread.Sleep(5);
        }
    }

    public void HoldKey(string key)
    {
        if (TryGetKeyCode(key, out ushort vk))
        {
            Send([KeyInput(vk, '\0', false)]);
        }
    }

    public void ReleaseKey(string key)
    {
        if (TryGetKeyCode(key, out ushort vk))
        {
            Send([KeyInput(vk, '\0', true)]);
        }
    }

    internal static INPUT[] BuildKeyCombination(IEnumerable<string> keys)
    {
        var codes = keys.Select(key => TryGetKeyCode(key, out ushort vk) ? vk : (ushort)0).Where(vk => vk != 0).ToList();
        return codes.Select(vk => KeyInput(vk, '\0', false))
            .Concat(Enumerable.Reverse(codes).Select(vk => KeyInput(vk, '\0', true)))
            .ToArray();
    }

    internal static INPUT[] BuildUnicodeText(string text) =>
        (text ?? "").SelectMany(ch => new[] { KeyInput(0, ch, false), KeyInput(0, ch, true) }).ToArray();

    /// <summary>
    /// A record with no virtual key carries the character in wScan with KEYEVENTF_UNICODE.
    /// </summary>
    private static INPUT KeyInput(ushort vk, char ch, bool keyUp)
    {
        uint flags = vk == 0 ? KEYEVENTF_UNICODE : ExtendedKeys.Contains(vk) ? KEYEVENTF_EXTENDEDKEY : 0;
        return new INPUT
        {
            type = INPUT_KEYBOARD,
            u = new InputUnion { ki = new KEYBDINPUT { wVk = vk, wScan = ch, dwFlags = flags | (keyUp ? KEYEVENTF_KEYUP : 0) } }
        };
    }

    /// <summary>
    /// Names are trimmed and matched case-insensitively; blank or unknown names return false with
    /// vk left at 0.
    /// </summary>
    internal static bool TryGetKeyCode(string key, out ushort vk)
    {
        vk = 0;
        return !string.IsNullOrWhiteSpace(key) && KeyCodes.TryGetValue(key.Trim(), out vk);
    }

    /// <summary>
    /// Keys that sit on the E0-prefixed scan codes (arrows, navigation block, right control and
    /// alt, the Windows key) need KEYEVENTF_EXTENDEDKEY, or some programs read them as keypad keys.
    /// </summary>
    private static readonly HashSet<ushort> ExtendedKeys = [0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x2E, 0x5B, 0xA3, 0xA5];

    /// <summary>
    /// MacKeyboardService's names; letters and digits are added by the static constructor.
    /// </summary>
    private static readonly Dictionary<string, ushort> KeyCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        { "=", 0xBB }, { "-", 0xBD }, { "]", 0xDD }, { "[", 0xDB }, { "'", 0xDE }, { ";", 0xBA },
        { "\\", 0xDC }, { ",", 0xBC }, { "/", 0xBF }, { ".", 0xBE },
        { "return", 0x0D }, { "enter", 0x0D }, { "tab", 0x09 }, { "space", 0x20 },
        { "delete", 0x08 }, { "backspace", 0x08 }, { "escape", 0x1B }, { "esc", 0x1B },
        { "command", 0x5B }, { "cmd", 0x5B }, { "shift", 0x10 }, { "capslock", 0x14 },
        { "option", 0x12 }, { "alt", 0x12 }, { "control", 0x11 }, { "ctrl", 0x11 },
        { "rightshift", 0xA1 }, { "rightoption", 0xA5 }, { "rightcontrol", 0xA3 },
        { "home", 0x24 }, { "pageup", 0x21 }, { "forwarddelete", 0x2E }, { "del", 0x2E },
        { "end", 0x23 }, { "pagedown", 0x22 }, { "left", 0x25 }, { "leftarrow", 0x25 },
        { "right", 0x27 }, { "rightarrow", 0x27 }, { "down", 0x28 }, { "downarrow", 0x28 },
        { "up", 0x26 }, { "uparrow", 0x26 }
    };

    static WindowsKeyboardService()
    {
        // The virtual-key code of a letter or digit is its upper-case ASCII code.
        foreach (char ch in "abcdefghijklmnopqrstuvwxyz0123456789")
        {
            KeyCodes[ch.ToString()] = char.ToUpperInvariant(ch);
        }
    }
}
