using System;
using System.Threading.Tasks;
using SharpHook; // Thư viện mới
using SharpHook.Data;

/// <summary>
/// Wraps a global SharpHook keyboard hook and reports each released key through OnHotkeyTriggered.
/// </summary>
public class HotkeyService : IDisposable
{
    private IGlobalHook _hook;
    public Action<KeyCode> OnHotkeyTriggered;

    /// <summary>
    /// The returned task completes only when the hook stops running.
    /// </summary>
    public async Task Start()
    {
        if (_hook?.IsRunning == true) return;

        _hook = new TaskPoolGlobalHook();

        _hook.KeyReleased += (s, e) =>
        {
            // e.Data.KeyCode chứa mã phím (SharpHook.Data.KeyCode)
            OnHotkeyTriggered?.Invoke(e.Data.KeyCode);
        };

        await _hook.RunAsync();
    }

    public async Task Stop()
    {
        if (_hook != null)
        {
            _hook.Dispose();
            _hook = null;
            // Gives the hook thread a short moment to shut down before the caller starts a new
            // hook.
            await Task.Delay(50);
        }
    }

    public void Dispose()
    {
        _hook?.Dispose();
    }
}
