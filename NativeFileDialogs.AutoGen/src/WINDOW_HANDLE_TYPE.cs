/*
 * Uint-backed tags for a window-handle kind, with zero meaning none set.
 */
namespace NativeFileDialogs.AutoGen
{
    public enum WINDOW_HANDLE_TYPE : uint
    {
        WINDOW_HANDLE_TYPE_UNSET = 0,
        WINDOW_HANDLE_TYPE_WINDOWS = 1,
        WINDOW_HANDLE_TYPE_COCOA = 2,
        WINDOW_HANDLE_TYPE_X11 = 3
    }
}
