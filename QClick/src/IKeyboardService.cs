using System.Collections.Generic;

/// <summary>
/// Keys are given by name; each platform maps names to its own key codes.
/// </summary>
public interface IKeyboardService
{
    void PressKeys(List<string> keys);
    void PutKey(List<string> keys);

    void FillText(string text);
    void HoldKey(string key);
    void ReleaseKey(string key);
}
