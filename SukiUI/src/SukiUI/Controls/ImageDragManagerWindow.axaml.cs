/*
 * Shows a picked image, with its own background image, in a full-screen topmost window. The user
 * drags out a rectangle over it, and the window returns that rectangle in image coordinates. Both
 * files come from the per-user application data folder, using the folder and file names in an
 * ImageDragData set as DataContext before the window opens. The stored rectangle is first drawn in
 * red, offset by the image's centering in an 800-unit square. Pointer press, move and release then
 * draw a new outline through the shared start point, and release fills Result and closes the
 * window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Layout;
using SkiaSharp;
using SukiUI.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using File = System.IO.File;
using Path = System.IO.Path;
using Point = Avalonia.Point;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;

namespace SukiUI.Controls;

public partial class ImageDragManagerWindow : Window
{
    /// <summary>
    /// Assigned only in Canvas_PointerReleased, so it stays null when the window is closed with
    /// Escape before any drag ends.
    /// </summary>
    public ImageDragData Result;
    public ImageDragManagerWindow()
    {
        InitializeComponent();
        this.KeyDown += ImageDragManagerWindow_KeyDown;
    }

    /// <summary>
    /// The four edges are in image pixel coordinates. Width and height are derived from them: left
    /// 10 and right 60 give a width of 50, and reversed edges give a negative value.
    /// </summary>
    public double RectTop { get; set; }
    public double RectLeft { get; set; }
    public double RectBottom { get; set; }
    public double RectRight { get; set; }
    public double RectWidth => RectRight - RectLeft;
    public double RectHeight => RectBottom - RectTop;

    protected virtual async void SetNewValue(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Shows the generated file name, not a full path, because SaveBitmapAsNewPng returns only
        // the name.
        txtImageSource.Text= SaveBitmapAsNewPng(ImageElement.Source as Bitmap);
    }
    private void ImageDragManagerWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
           this.Close();
        }
    }
    /// <summary>
    /// The name is "img_" plus a new GUID plus ".png". It carries no directory, so the file lands
    /// in the process's current working directory and never overwrites an earlier one.
    /// </summary>
    public static string SaveBitmapAsNewPng(Bitmap bitmap)
    {
        using (var memoryStream = new MemoryStream())
        {
            string fileName = $"img_{Guid.NewGuid()}.png";
            bitmap.Save(fileName);
            return fileName;
        }
    }
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
    /// <summary>
    /// Corner and size values from the last press and move, truncated to whole units.
    /// </summary>
    private int topLeftX;
    private int topLeftY;
    private int rightBotX;
    private int rightBotY;
    private int widthCrop;
    private int heightCrop;
    private byte[] screenShotImageBytes;
    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        // Full screen with a zero-height extended title bar lets the canvas cover the display, and
        // Topmost keeps other windows from hiding it.
        this.WindowState = WindowState.FullScreen;
        this.ExtendClientAreaToDecorationsHint = true;
        this.ExtendClientAreaTitleBarHeightHint = 0;
        this.Topmost = true;
        // Thiết lập đường dẫn đến file ảnh
        AttachEventHandlers();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // The window is not shown again, so the two images loaded on open go with it.
        (this.FindControl<Avalonia.Controls.Image>("ImageElement").Source as Bitmap)?.Dispose();
        (this.FindControl<Avalonia.Controls.Image>("ImageElementBG").Source as Bitmap)?.Dispose();
    }

    private void AttachEventHandlers()
    {
        _canvas = this.FindControl<Canvas>("DrawingCanvas");
        var image = this.FindControl<Avalonia.Controls.Image>("ImageElement");
        var imageBG = this.FindControl<Avalonia.Controls.Image>("ImageElementBG");

        var data = DataContext as ImageDragData;
        // Files are read from <AppData>/<package folder>/resources/<Folders>/<Path>, so
        // DataContext must be an ImageDragData whose files exist there.
        image.Source = new Bitmap(Path.Combine(GetAppConfigDirectory("resources"), data.Folders, data.Path));
        imageBG.Source = new Bitmap(Path.Combine(GetAppConfigDirectory("resources"), data.Folders, data.PathBG));

        RectTop= data.DragTop;
        RectLeft = data.DragLeft;
        RectBottom = data.DragBot;
        RectRight = data.DragRight;
        double imageWidth = image.Source.Size.Width;
        double imageHeight = image.Source.Size.Height;

        // The image is treated as centered in an 800-unit square: a 600-wide image gives an x1 of
        // 100, so a stored left edge of 20 is drawn at canvas x 120.
        double x1=(800- imageWidth) / 2;
        double y1=(800- imageHeight) / 2;

        DrawRectangleDirectly(x1 + RectLeft, y1 +RectTop,x1 + RectRight, y1 + RectBottom);
        _canvas.PointerPressed += Canvas_PointerPressed;

        _canvas.PointerMoved += Canvas_PointerMoved;

        _canvas.PointerReleased += Canvas_PointerReleased;
    }
    /// <summary>
    /// Only one rectangle named "rectSelection" exists at a time because any earlier one is removed
    /// first. Min and Abs normalize the corners, so left 200 and right 100 become left 100 with
    /// width 100.
    /// </summary>
    private void DrawRectangleDirectly(double left, double top, double right, double bottom)
    {
        if (_canvas == null)
        {
            return;
        }
        // Xóa hình chữ nhật cũ nếu có
        var oldRect = _canvas.Children.OfType<Rectangle>().FirstOrDefault(r => r.Name == "rectSelection");
        if (oldRect != null)
        {
            _canvas.Children.Remove(oldRect);
        }

        // Tạo mới
        var rect = new Rectangle
        {
            Name = "rectSelection",
            Stroke = Brushes.Red,
            StrokeThickness = 5,
            Fill = new SolidColorBrush(Colors.Red, 0.3),
            Width = Math.Abs(right - left),
            Height = Math.Abs(bottom - top)
        };

        Canvas.SetLeft(rect, Math.Min(left, right));
        Canvas.SetTop(rect, Math.Min(top, bottom));

        _canvas.Children.Add(rect);
    }
    private Bitmap ConvertByteArrayToBitmap(byte[] imageBytes)
    {
        // Chuyển byte[] thành Bitmap
        using (var memoryStream = new MemoryStream(imageBytes))
        {
            return new Bitmap(memoryStream);
        }
    }
    private System.Drawing.Bitmap ConvertByteArrayToBitmapSys(byte[] imageBytes)
    {
        // Chuyển byte[] thành Bitmap
        using (var memoryStream = new System.IO.MemoryStream(imageBytes))
        using (var tempBitmap = new System.Drawing.Bitmap(memoryStream))
        {
            // The copy does not depend on the stream, which is disposed on return.
            return new System.Drawing.Bitmap(tempBitmap);
        }
    }
    /// <summary>
    /// Each press adds a new zero-size outline at the pointer. It grows only through
    /// Canvas_PointerMoved.
    /// </summary>
    private void Canvas_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _startPoint = e.GetPosition(_canvas);
        _rect = new Rectangle()
        {
            Stroke = Brushes.Red,
            StrokeThickness = 2,
            Fill = Brushes.Transparent
        };

        _canvas.Children.Add(_rect);

        Canvas.SetLeft(_rect, _startPoint.X);
        Canvas.SetTop(_rect, _startPoint.Y);
        topLeftX = (int)_startPoint.X;
        topLeftY=(int)_startPoint.Y;
    }

    private void Canvas_PointerMoved(object? sender, PointerEventArgs e)
    {
        // _rect is non-null only between a press and its release, so moves without a pressed drag
        // are ignored.
        if (_rect == null) return;
        var currentPoint = e.GetPosition(_canvas);

        double width = currentPoint.X - _startPoint.X;
        double height = currentPoint.Y - _startPoint.Y;

        // Đưa về vị trí trên canvas đúng
        Canvas.SetLeft(_rect, _startPoint.X);
        Canvas.SetTop(_rect, _startPoint.Y);
        // Dragging leftwards moves the left edge to the pointer: start x 300 and current x 250
        // give left 250 and width 50. The top edge is handled the same way below.
        if (width < 0)
        {
            Canvas.SetLeft(_rect, currentPoint.X);
            width = -width;
        }

        if (height < 0)
        {
            Canvas.SetTop(_rect, currentPoint.Y);
            height = -height;
        }

        _rect.Width = width;
        _rect.Height = height;
        widthCrop = (int)width;
        heightCrop = (int)height;
        rightBotX = (int)currentPoint.X;
        rightBotY = (int)currentPoint.Y;
    }
    private void Canvas_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Clearing _rect first stops any later move from resizing the outline.
        _rect = null;
        var image = this.FindControl<Avalonia.Controls.Image>("ImageElement");

        if (image?.Source == null)
            return;

        // Kích thước ảnh
        var imageSize = image.Source.Size;

        // Tính vị trí ảnh trên Canvas
        double imageX = (800 - imageSize.Width) / 2;
        // With a 600×400 image, imageX is 100 and imageY is 200.
        double imageY = (800 - imageSize.Height) / 2;

        // Điểm thả chuột (release point)
        var releasePoint = e.GetPosition(_canvas);

        // Tính hình chữ nhật trên Canvas
        double left = Math.Min(_startPoint.X, releasePoint.X);
        double top = Math.Min(_startPoint.Y, releasePoint.Y);
        double right = Math.Max(_startPoint.X, releasePoint.X);
        double bottom = Math.Max(_startPoint.Y, releasePoint.Y);

        // Tọa độ tương đối so với ảnh
        int relativeLeft = (int)(left - imageX);
        int relativeTop = (int)(top - imageY);
        int relativeRight = (int)(right - imageX);
        int relativeBottom = (int)(bottom - imageY);

        var data = DataContext as ImageDragData;
        // Only the four edges and Path are carried over; Folders and PathBG from DataContext are
        // not copied.
        Result = new ImageDragData
        {
            DragTop = relativeTop,
            DragLeft = relativeLeft,
            DragBot = relativeBottom,
            DragRight = relativeRight,
            Path = data.Path
        };
        this.Close();
    }

    public static void CropImageToByteArray(Bitmap sourceBitmap, int x1, int y1, int x2, int y2, string filename)
    {
    }
    /// <summary>
    /// Returns &lt;AppData&gt;/&lt;fixed package folder&gt;/&lt;path&gt;. CreateDirectory also
    /// creates any missing parent folders, so callers can write there at once.
    /// </summary>
    public static string GetAppConfigDirectory(string path)
    {
        var packageId = "QClick";
        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        folderPath = Path.Combine(folderPath,packageId,path);
        if (!System.IO.Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        return folderPath;
    }
    /// <summary>
    /// _startPoint is set on press and read by both move and release, so the rectangle always spans
    /// from the press point.
    /// </summary>
    private Point _startPoint;
    private bool _isSelecting;
    private Rectangle? _rect;
    /// <summary>
    /// Set in AttachEventHandlers; DrawRectangleDirectly does nothing while it is null.
    /// </summary>
    private Canvas? _canvas;

    public static void SaveCroppedBitmapAsPng(CroppedBitmap croppedBitmap, string filePath)
    {
        // The crop is drawn into a bitmap of its own pixel size, so only SourceRect is saved.
        var source = (Bitmap)croppedBitmap.Source;
        // The pixel size comes from the crop's size at the source DPI. For example, a 100×50 crop
        // at 96 DPI gives a 100×50 pixel target.
        using var target = new RenderTargetBitmap(PixelSize.FromSizeWithDpi(croppedBitmap.Size, source.Dpi), source.Dpi);
        using (var context = target.CreateDrawingContext())
        {
            context.DrawImage(croppedBitmap, new Rect(croppedBitmap.Size));
        }
        target.Save(filePath);
    }

    public static void SaveMemoryStreamToFile(MemoryStream memoryStream, string filePath)
    {
        // Đảm bảo MemoryStream ở trạng thái đúng (reset về đầu)
        memoryStream.Position = 0;

        // Lưu MemoryStream vào tệp
        using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
        {
            // Copies from the reset position to the end, so the whole stream content is written,
            // however far it had been read before.
            memoryStream.CopyTo(fileStream);
        }
    }
    private async void TestFunction()
    {
    }
}
