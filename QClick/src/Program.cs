using System;
using Avalonia;
using ShowMeTheXaml;

namespace QClick;

public static class Program
{
    /// <summary>
    /// Desktop UI on Windows needs the main thread in a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .UseXamlDisplay();
}
