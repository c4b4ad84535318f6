using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SkiaSharp;
using SukiUI.Controls;
using SukiUI.Models;
using Xunit;

namespace SukiUI.Tests;

public class ImageWindowsTests
{
    private static T Open<T>(T window) where T : Window
    {
        window.Show();
        // Runs queued dispatcher work such as layout, so the canvas has its final place before
        // points are translated onto it.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>
    /// The window point over canvas point (x, y).
    /// </summary>
    private static Point OnCanvas(Window window, double x, double y) =>
        window.FindControl<Canvas>("DrawingCanvas").TranslatePoint(new Point(x, y), window).Value;

    [AvaloniaFact]
    public void A_click_in_the_click_window_gives_the_offset_inside_the_image()
    {
        TestApp.PutImages("click", "a.png", "a_bg.png", 200, 100);
        var data = new ImageClickData { Folders = "click", Path = "a.png", PathBG = "a_bg.png" };
        var window = Open(new ImageClickManagerWindow { DataContext = data });

        // The 200x100 image is centred in the 800x800 canvas: its corner is at (300, 350).
        window.MouseDown(OnCanvas(window, 337, 371), MouseButton.Left);

        // 337 - 300 = 37 and 371 - 350 = 21; the same offset is also written back to the data
        // context.
        Assert.Equal((37, 21), (window.Result.PaddingLeft, window.Result.PaddingTop));
        Assert.Equal((37, 21), (data.PaddingLeft, data.PaddingTop));
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void A_drag_in_the_drag_window_gives_the_box_inside_the_image()
    {
        TestApp.PutImages("drag", "b.png", "b_bg.png", 300, 200);
        var data = new ImageDragData { Folders = "drag", Path = "b.png", PathBG = "b_bg.png", DragLeft = 5, DragTop = 6, DragRight = 20, DragBot = 30 };
        var window = Open(new ImageDragManagerWindow { DataContext = data });

        // The stored box is drawn over the image, whose corner is at (250, 300).
        var stored = window.FindControl<Canvas>("DrawingCanvas").Children.OfType<Rectangle>().Single(r => r.Name == "rectSelection");
        // Left 250 + 5, top 300 + 6, width 20 - 5 and height 30 - 6.
        Assert.Equal((255d, 306d, 15d, 24d), (Canvas.GetLeft(stored), Canvas.GetTop(stored), stored.Width, stored.Height));

        // Dragged from lower right to upper left: the box still comes out left/top/right/bottom.
        window.MouseDown(OnCanvas(window, 250 + 60, 300 + 120), MouseButton.Left);
        // The move point lies between press and release and plays no part in the result.
        window.MouseMove(OnCanvas(window, 250 + 30, 300 + 80));
        window.MouseUp(OnCanvas(window, 250 + 10, 300 + 50), MouseButton.Left);

        var box = window.Result;
        // Press (60, 120) and release (10, 50) give the min and max of each axis.
        Assert.Equal((10, 50, 60, 120), (box.DragLeft, box.DragTop, box.DragRight, box.DragBot));
        Assert.Equal("b.png", box.Path);
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public void The_image_manager_with_an_empty_capture_closes_without_saving()
    {
        // On Linux the capture returns nothing.
        var data = new ImageData { Folders = "shot", Path = "c.png", PathBG = "c_bg.png" };
        var window = Open(new ImageManagerWindow { DataContext = data });
        var closed = false;
        window.Closed += (_, _) => closed = true;

        window.MouseDown(new Point(20, 20), MouseButton.Left);
        window.MouseMove(new Point(120, 90));
        window.MouseUp(new Point(120, 90), MouseButton.Left);

        Assert.True(closed);
        // No folder under the config home means nothing was written.
        Assert.False(Directory.Exists(System.IO.Path.Combine(TestApp.ConfigHome, "QClick", "resources", "shot")));
        Assert.Equal("c.png", data.Path);
    }

    [AvaloniaFact]
    public void A_cropped_bitmap_saves_only_its_region()
    {
        using var source = new Bitmap(new MemoryStream(TestApp.MakePng(100, 80)));
        var crop = new CroppedBitmap(source, new PixelRect(10, 20, 30, 15));
        var file = System.IO.Path.Combine(TestApp.ConfigHome, "cropped.png");

        foreach (var save in new Action<CroppedBitmap, string>[] { ImageManagerWindow.SaveCroppedBitmapAsPng, ImageDragManagerWindow.SaveCroppedBitmapAsPng })
        {
            // Deleted first so each saver's own output is decoded, not the previous one's.
            File.Delete(file);
            save(crop, file);
            using var saved = SKBitmap.Decode(file);
            Assert.Equal((30, 15), (saved.Width, saved.Height));
            // Expected colours mark source pixels (10, 20) and (39, 34), the first and last of the
            // 30x15 region.
            Assert.Equal(new SKColor(10, 20, 200), saved.GetPixel(0, 0));
            Assert.Equal(new SKColor(39, 34, 200), saved.GetPixel(29, 14));
        }
    }
}
