// Stand-in for SharpHook's key codes, written from QClick's callers: only the keys the app listens
// for (F2 runs, Escape stops), each with the X11 keysym it is read from.
namespace SharpHook.Data;

public enum KeyCode
{
    VcUndefined = 0,
    VcEscape = 0xFF1B,
    VcF2 = 0xFFBF,
}

/// <summary>
/// What a keyboard event tells: the key it is about.
/// </summary>
public readonly record struct KeyboardEventData(KeyCode KeyCode);
