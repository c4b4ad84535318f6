using System;
using System.Threading.Tasks;
using QClick.Models;
using QClick.Services.ImageProcessServices;
using QClick.Services.LanguageServices;
using QClick.Services.MouseServices;
using QClick.Services.ScreenCaptureServices;

namespace QClick.Services;

/// <summary>
/// Runs a scenario's steps on the desktop through the OS services the start hands in.
/// </summary>
public class QBot(IMouseService mouseService, IKeyboardService keyboardService, IScreenCaptureService screenCaptureService, IImageProcessService imageProcessService, ILanguageService languageService, QClickApiService apiService)
{
    private const string FilledBy = "Issue 6: Running a scenario: QBot, stop, hotkeys, run records";

    /// <summary>
    /// True from the start of a run to its end; IsRunningChanged tells each change.
    /// </summary>
    public bool IsRunning { get; private set; }

    public event EventHandler? IsRunningChanged;

    public Task ExecuteScript(QScript script) => throw new NotImplementedException(FilledBy);

    /// <summary>
    /// Ends the current run as Cancel.
    /// </summary>
    public void Stop() => throw new NotImplementedException(FilledBy);
}
