using System;

namespace QClick.Services.MouseServices;

public class MacOSMouseService : IMouseService
{
    private const string FilledBy = "Issue 9: Desktop input on Windows and macOS";

    public void LeftClick(int x, int y) => throw new NotImplementedException(FilledBy);
    public void RightClick(int x, int y) => throw new NotImplementedException(FilledBy);
    public void MiddleClick(int x, int y) => throw new NotImplementedException(FilledBy);
    public void HoverTo(int x, int y) => throw new NotImplementedException(FilledBy);
    public void ScrollUp(int x) => throw new NotImplementedException(FilledBy);
    public void ScrollDown(int x) => throw new NotImplementedException(FilledBy);
    public void Drag(int x1, int y1, int x2, int y2) => throw new NotImplementedException(FilledBy);
    public (int X, int Y) GetCurrentCursor() => throw new NotImplementedException(FilledBy);
}
