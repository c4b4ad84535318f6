/*
 * Enumerates the three uint status codes the native calls return, with zero meaning Error.
 */
namespace NativeFileDialogs.AutoGen
{
    public enum Result : uint
    {
        Error = 0,
        Okay = 1,
        Cancel = 2
    }
}
