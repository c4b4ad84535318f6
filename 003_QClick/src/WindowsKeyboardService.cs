using System;
using System.Collections.Generic;

public class WindowsKeyboardService : IKeyboardService
{
    private const string FilledBy = "Issue 9: Desktop input on Windows and macOS";

    public void PressKeys(List<string> keys) => throw new NotImplementedException(FilledBy);
    public void PutKey(List<string> keys) => throw new NotImplementedException(FilledBy);
    public void FillText(string text) => throw new NotImplementedException(FilledBy);
    public void HoldKey(string key) => throw new NotImplementedException(FilledBy);
    public void ReleaseKey(string key) => throw new NotImplementedException(FilledBy);
}
