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
    public Task ExecuteScript(QScript script)
    {
        throw new NotImplementedException("Issue 6: Running a scenario: QBot, stop, hotkeys, run records");
    }
}
