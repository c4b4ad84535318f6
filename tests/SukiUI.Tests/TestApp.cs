using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using SkiaSharp;

[assembly: AvaloniaTestApplication(typeof(SukiUI.Tests.TestApp))]

namespace SukiUI.Tests;

/// <summary>
/// The Fluent theme and the SukiUI styles, drawn with Skia so that images really load. Every test
/// gets its own ApplicationData folder (XDG_CONFIG_HOME), so QClick/resources starts empty.
/// </summary>
public class TestApp : Application
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "sukiui-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void PointApplicationDataAtTemp()
    {
        // GetFolderPath answers "" for a folder that does not exist.
        Directory.CreateDirectory(ConfigHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://SukiUI/")) { Source = new Uri("avares://SukiUI/Theme/SukiControls.axaml") });
    }

    /// <summary>
    /// A PNG whose pixel (x, y) has red x and green y, so a crop tells where it came from.
    /// </summary>
    public static byte[] MakePng(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
                bitmap.SetPixel(x, y, new SKColor((byte)x, (byte)y, 200));
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    /// <summary>
    /// Writes the two PNGs of a step image into resources/folders and returns the folder.
    /// </summary>
    public static string PutImages(string folders, string path, string pathBG, int width, int height)
    {
        var folder = Path.Combine(ConfigHome, "QClick", "resources", folders);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, path), MakePng(width, height));
        File.WriteAllBytes(Path.Combine(folder, pathBG), MakePng(width + 40, height + 40));
        return folder;
    }
}
