namespace QClick.Services.MouseServices;

/// <summary>
/// Screen coordinates in pixels; each platform moves and clicks through its own OS calls.
/// </summary>
public interface IMouseService
{
    void LeftClick(int x, int y);
    void RightClick(int x, int y);
    void MiddleClick(int x, int y);
    void HoverTo(int x, int y);
    void ScrollUp(int x);
    void ScrollDown(int x);
    void Drag(int x1, int y1, int x2, int y2);
    (int X, int Y) GetCurrentCursor();
}
