using System;
using System.Collections.Generic;

/// <summary>
/// Placeholder for Linux: every member throws PlatformNotSupportedException.
/// </summary>
public class LinuxKeyboardService : IKeyboardService
{
    public void FillText(string text)
    {
        throw new PlatformNotSupportedException();
    }

    public void HoldKey(string key)
    {
        throw new PlatformNotSupportedException();
    }

    public void PressKeys(List<string> keys)
    {
        throw new PlatformNotSupportedException();
    }

    public void PutKey(List<string> keys)
    {
        throw new PlatformNotSupportedException();
    }

    public void ReleaseKey(string key)
    {
        throw new PlatformNotSupportedException();
    }
}
