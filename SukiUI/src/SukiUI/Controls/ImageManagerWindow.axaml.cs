/*
 * A full-screen, topmost window that captures the primary screen and lets the user drag a red
 * rectangle over the captured image to pick a region. Construction captures the screen as encoded
 * image bytes and decodes them into the background image. It also records how many bitmap pixels
 * fall on each unit of screen bounds. The pointer handlers keep the selection in window
 * coordinates in shared fields. On release, the selection is scaled to bitmap pixels and clamped,
 * and two crops are saved through QSukiHelper under names taken from the ImageData DataContext:
 * the exact region and a copy widened by a border. Escape closes the window.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using QClick.Share.Services.ScreenCaptureServices;
using SukiUI.Helpers;
using SukiUI.Models;

namespace SukiUI.Controls;

public partial class ImageManagerWindow : Window
{
    /// <summary>
    /// Selection geometry in window coordinates: the pointer handlers write these fields, and the
    /// release handler reads them to compute the crop.
    /// </summary>
    private int topLeftX;
    private int topLeftY;
    private int rightBotX;
    private int rightBotY;
    private int widthCrop;
    private int heightCrop;
    /// <summary>
    /// Encoded screenshot captured once during construction; it is the source for both saved crops
    /// and is null or empty when capture failed.
    /// </summary>
    private byte[] screenShotImageBytes;
    // Capture metadata for mapping window coordinates -> captured bitmap pixels
    private double _captureScaleX = 1.0;
    /// <summary>
    /// These ratios default to 1.0, so window coordinates pass through unchanged when the bitmap
    /// size or screen bounds are unknown.
    /// </summary>
    private double _captureScaleY = 1.0;
    /// <summary>
    /// Zero here means no decoded bitmap, and the release handler then skips clamping.
    /// </summary>
    private int _screenshotPixelWidth = 0;
    private int _screenshotPixelHeight = 0;
    
    public ImageData Result;
    
    public ImageManagerWindow()
    {
        // The capture runs inside AttachEventHandlers during construction, before OnOpened sizes
        // and shows the window.
        InitializeComponent();
        AttachEventHandlers();
        KeyDown += ImageManagerWindow_KeyDown;
        
    }

    protected virtual async void SetNewValue(object sender, RoutedEventArgs e)
    {
        // Writes the displayed screenshot to a new PNG and shows the resulting relative file name
        // in the text box.
        txtImageSource.Text =  SaveBitmapAsNewPng(ImageElement.Source as Bitmap);
    }

private void ImageManagerWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close();
        }

    }
    
    public static string SaveBitmapAsNewPng(Bitmap bitmap)
    {
        using (var memoryStream = new MemoryStream())
        {
            // A GUID in the name gives a distinct file on each call, and the relative name
            // resolves against the process's current directory.
            string fileName = $"img_{Guid.NewGuid()}.png";
            bitmap.Save(fileName);
      
            return fileName;
        }
    }
    
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
    
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // A missing primary screen skips the sizing here, but the full-screen settings below are
        // still applied.
        var screen = Screens.Primary;
        if (screen != null)
        {
            Position = new PixelPoint(screen.Bounds.X, screen.Bounds.Y);
            Width = screen.Bounds.Width;
            Height = screen.Bounds.Height;
            Console.WriteLine($"[qclick] Window set to: Position=({Position.X},{Position.Y}), Size={Width}x{Height}");
        }

        ExtendClientAreaToDecorationsHint = true;
        ExtendClientAreaTitleBarHeightHint = -1;
        SystemDecorations = SystemDecorations.None;
        Topmost = true;
        WindowState = WindowState.FullScreen;
    }

    private Point _startPoint;
    private bool _isSelecting;
    private Rectangle _rect;
    private Canvas _canvas;

    private void AttachEventHandlers()
    {
        _canvas = this.FindControl<Canvas>("DrawingCanvas");
        var imageElem = this.FindControl<Image>("ImageElement");
        // An X server may mark no screen primary (Xvfb does not): the first screen stands in.
        var screen = Screens.Primary ?? Screens.All[0];
        Console.WriteLine($"[qclick] Screen bounds: X={screen.Bounds.X}, Y={screen.Bounds.Y}, Width={screen.Bounds.Width}, Height={screen.Bounds.Height}, Right={screen.Bounds.Right}, Bottom={screen.Bounds.Bottom}");
        Console.WriteLine($"[qclick] Screen WorkingArea: X={screen.WorkingArea.X}, Y={screen.WorkingArea.Y}, Width={screen.WorkingArea.Width}, Height={screen.WorkingArea.Height}");

        screenShotImageBytes = ScreenCaptureServiceHelpers.CreateScreenCaptureService(screen.Bounds.Right, screen.Bounds.Bottom);
        Console.WriteLine($"[qclick] Screenshot bytes length: {screenShotImageBytes?.Length ?? 0}");
        // When capture fails, the window still opens with no image, and the first pointer release
        // closes it.
        if (screenShotImageBytes == null || screenShotImageBytes.Length == 0)
        {
            try
            {
                // Fallback console output
                Console.Error.WriteLine("[qclick] Screen capture failed and no dialog host found. Grant Screen Recording permission to Terminal/app.");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[qclick] Failed to show permission dialog: {ex.Message}");
            }
            imageElem.Source = null;
        }
        else
        {
            var avaloniaBitmap = ConvertByteArrayToBitmap(screenShotImageBytes);
            imageElem.Source = avaloniaBitmap;

            // lưu metadata
            if (avaloniaBitmap != null)
            {
                _screenshotPixelWidth = avaloniaBitmap.PixelSize.Width;
                _screenshotPixelHeight = avaloniaBitmap.PixelSize.Height;
                if (screen.Bounds.Width > 0 && screen.Bounds.Height > 0)
                {
                    // For example, a 3840-pixel-wide bitmap on bounds 1920 wide gives a scale of
                    // 2.0, so a selection edge at x=100 maps to pixel 200.
                    _captureScaleX = (double)_screenshotPixelWidth / screen.Bounds.Width;
                    _captureScaleY = (double)_screenshotPixelHeight / screen.Bounds.Height;
                }
                Console.WriteLine($"[qclick] Avalonia Bitmap size: {_screenshotPixelWidth}x{_screenshotPixelHeight}, scale=({_captureScaleX:F3},{_captureScaleY:F3})");
            }
        }

        _canvas.PointerPressed += Canvas_PointerPressed;
        _canvas.PointerMoved += Canvas_PointerMoved;
        _canvas.PointerReleased += Canvas_PointerReleased;
    }

    private Bitmap ConvertByteArrayToBitmap(byte[] imageBytes)
    {
        // Returns null for null or empty input; otherwise the Avalonia bitmap is decoded from an
        // in-memory stream over the bytes.
        if (imageBytes == null || imageBytes.Length == 0) return null;

        using (var memoryStream = new MemoryStream(imageBytes))
        {
            return new Avalonia.Media.Imaging.Bitmap(memoryStream);
        }
    }

    private System.Drawing.Bitmap ConvertByteArrayToBitmapSys(byte[] imageBytes)
    {
        if (imageBytes == null || imageBytes.Length == 0)
        {
            Console.WriteLine($"[qclick] ConvertByteArrayToBitmapSys: imageBytes is null or empty");
            return null;
        }

        try
        {
            using (var memoryStream = new MemoryStream(imageBytes))
            {
                // Create bitmap from stream, then clone to avoid stream dependency
                using (var tempBitmap = new System.Drawing.Bitmap(memoryStream))
                {
                    // GDI+ bitmaps built from a stream need that stream kept open, so this copy is
                    // made to outlive the disposed temporary and stream.
                    var bitmap = new System.Drawing.Bitmap(tempBitmap);
                    Console.WriteLine($"[qclick] ConvertByteArrayToBitmapSys: Created bitmap {bitmap.Width}x{bitmap.Height}");
                    return bitmap;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[qclick] ConvertByteArrayToBitmapSys error: {ex.Message}");
            // Decode failures are logged and turned into a null result rather than thrown.
            return null;
        }
    }


    private void Canvas_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        Console.WriteLine("[qclick] Canvas_PointerPressed called");
        _startPoint = e.GetPosition(_canvas);
        // Each press adds a new rectangle, and the release handler only drops the reference, so
        // earlier rectangles stay on the canvas.
        _rect = new Rectangle
        {
            Stroke = Brushes.Red,
            StrokeThickness = 3,
            Fill = Brushes.Transparent
        };
        _canvas.Children.Add(_rect);
        Canvas.SetLeft(_rect, _startPoint.X);
        Canvas.SetTop(_rect, _startPoint.Y);

        // Only the corner is set here; widthCrop and heightCrop keep their last values until a
        // move updates them, so a click without a drag leaves them at 0 on the first selection.
        topLeftX = (int)_startPoint.X;
        topLeftY = (int)_startPoint.Y;
        Console.WriteLine($"[qclick] PointerPressed at ({topLeftX}, {topLeftY})");
    }

    private void Canvas_PointerMoved(object sender, PointerEventArgs e)
    {
        // The rectangle is non-null only between press and release, so pointer movement without a
        // drag is ignored.
        if (_rect == null) return;

        var pos = e.GetPosition(_canvas);
        var width = pos.X - _startPoint.X;
        var height = pos.Y - _startPoint.Y;

        var left = _startPoint.X;
        var top = _startPoint.Y;

        // A drag up or left is normalised: a start at (300,200) and a pointer at (100,250) give
        // left 100, width 200, top 200, height 50.
        if (width < 0)
        {
            left = pos.X;
            width = -width;
        }

        if (height < 0)
        {
            top = pos.Y;
            height = -height;
        }

        Canvas.SetLeft(_rect, left);
        Canvas.SetTop(_rect, top);
        _rect.Width = width;
        _rect.Height = height;

        // Casting to int truncates, so a left edge of 100.7 is stored as 100.
        topLeftX = (int)left;
        topLeftY = (int)top;
        widthCrop = (int)width;
        heightCrop = (int)height;
        rightBotX = (int)pos.X;
        rightBotY = (int)pos.Y;
    }

    private async void Canvas_PointerReleased(object sender, PointerReleasedEventArgs e)
    {
        Console.WriteLine($"[qclick] Canvas_PointerReleased called, rect is null: {_rect == null}");
        // Clearing the rectangle stops the move handler from resizing the selection after release.
        _rect = null;
        if (screenShotImageBytes == null || screenShotImageBytes.Length == 0)
        {
            Console.WriteLine("[qclick] screenShotImageBytes is null or empty, closing window");
            Close();
            return;
        }


        // Path names the exact crop, PathBG names the widened crop, and Folders is the subfolder
        // both are saved under.
        var imageData = DataContext as ImageData;
        var fileName = imageData.Path;
        var fileNameFull = imageData.PathBG;
        var folders = imageData.Folders;
        Console.WriteLine($"[qclick] fileName={fileName}, fileNameFull={fileNameFull}, folders={folders}");

        // Validate crop size
        if (widthCrop <= 0 || heightCrop <= 0)
        {
            // A click with no drag lands here with a 0x0 size, and the window closes without
            // saving.
            Console.WriteLine($"[qclick] ImageManagerWindow: invalid crop size ({widthCrop}x{heightCrop}) for {fileName} in {folders}");
            Close();
            return;
        }

        Console.WriteLine($"[qclick] ImageManagerWindow: saving crop file='{fileName}' full='{fileNameFull}' folders='{folders}' cropRect=({topLeftX},{topLeftY},{widthCrop},{heightCrop})");

        // Convert crop rect from window coords to captured-image pixel coords using captured metadata
        var cropX = (int)Math.Round(topLeftX * _captureScaleX);
        var cropY = (int)Math.Round(topLeftY * _captureScaleY);
        // With scale 1.5, a selection at (100,80) sized 200x60 becomes pixels (150,120) sized
        // 300x90.
        var cropW = (int)Math.Round(widthCrop * _captureScaleX);
        var cropH = (int)Math.Round(heightCrop * _captureScaleY);
        
        // Clamp crop rect to screenshot bounds to prevent sizer issues
        if (_screenshotPixelWidth > 0 && _screenshotPixelHeight > 0)
        {
            // The origin is kept inside the bitmap, and the size stays at least 1 and within the
            // right and bottom edges: with a width of 1920, cropX 1900 and cropW 100 yield cropW
            // 20.
            cropX = Math.Max(0, Math.Min(cropX, _screenshotPixelWidth - 1));
            cropY = Math.Max(0, Math.Min(cropY, _screenshotPixelHeight - 1));
            cropW = Math.Max(1, Math.Min(cropW, _screenshotPixelWidth - cropX));
            cropH = Math.Max(1, Math.Min(cropH, _screenshotPixelHeight - cropY));
        }

        Console.WriteLine($"[qclick] ImageManagerWindow: pixel crop=({cropX},{cropY},{cropW},{cropH}) scale=({_captureScaleX:F3},{_captureScaleY:F3})");
        
        // Create crop rectangle using System.Drawing
        var cropRect = new System.Drawing.Rectangle(cropX, cropY, cropW, cropH);
        
        // Save cropped main image
        QSukiHelper.CropImageAndSaveFromBytes(screenShotImageBytes, cropRect, fileName, folders);
        try
        {
            // Only checks and logs whether the file exists under the app's resources directory;
            // any exception is swallowed so the check cannot block the second save.
            var savedPath = System.IO.Path.Combine(QSukiHelper.GetAppConfigDirectory("resources"), folders, fileName);
            var exists = File.Exists(savedPath);
            Console.WriteLine($"[qclick] ImageManagerWindow crop saved: {savedPath} | exists:{exists}");
        }
        catch
        {
        }

        // Calculate expanded crop area with border (400px each side)
        var borderSize = 400;
        // The 400-unit border is scaled like the selection, so at scale 2.0 each side grows by 800
        // pixels.
        var borderScaleX = (int)Math.Round(borderSize * _captureScaleX);
        var borderScaleY = (int)Math.Round(borderSize * _captureScaleY);
        
        // The widened rectangle is not clamped here: a crop at (150,150) sized 300x200 at scale
        // 1.0 becomes (-250,-250) sized 1100x1000 and is passed to the helper as is.
        var expandedCropX = cropX - borderScaleX;
        var expandedCropY = cropY - borderScaleY;
        var expandedCropW = cropW + (borderScaleX * 2);
        var expandedCropH = cropH + (borderScaleY * 2);
        // Create expanded crop rectangle
        var expandedCropRect = new System.Drawing.Rectangle(expandedCropX, expandedCropY, expandedCropW, expandedCropH);
        
        // Save cropped full image (with 400x400 border)
        QSukiHelper.CropImageAndSaveV2FromBytes(screenShotImageBytes, expandedCropRect, fileNameFull, folders);
        try
        {
            var savedFullPath = System.IO.Path.Combine(QSukiHelper.GetAppConfigDirectory("resources"), folders, fileNameFull);
            var fullExists = File.Exists(savedFullPath);
            Console.WriteLine($"[qclick] ImageManagerWindow full saved: {savedFullPath} | exists:{fullExists}");
        }
        catch
        {
        }
        // The exact crop's file name, not a full path, is written back to the text box before the
        // window closes.
        var tb = this.FindControl<TextBox>("txtImageSource");
        if (tb != null)
        {
            tb.Text = fileName;
        }
        Close();
    }
    
    public static void SaveCroppedBitmapAsPng(CroppedBitmap croppedBitmap, string filePath)
    {
        // The crop is drawn into a bitmap of its own pixel size, so only SourceRect is saved.
        var source = (Bitmap)croppedBitmap.Source;
        // The target uses the source's DPI, so a 200x100 crop at 96 DPI renders to 200x100 pixels,
        // while at 192 DPI it renders to 400x200. The cast above requires the crop's Source to be
        // a Bitmap.
        using var target = new RenderTargetBitmap(PixelSize.FromSizeWithDpi(croppedBitmap.Size, source.Dpi), source.Dpi);
        using (var context = target.CreateDrawingContext())
        {
            context.DrawImage(croppedBitmap, new Rect(croppedBitmap.Size));
        }
        target.Save(filePath);
    }
    
    public static void SaveMemoryStreamToFile(MemoryStream memoryStream, string filePath)
    {
        // Rewinding makes the copy start at the first byte whatever the stream's current position,
        // and FileMode.Create replaces any existing file at the path.
        memoryStream.Position = 0;
        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
        {
            memoryStream.CopyTo(fileStream);
        }
    }
}
