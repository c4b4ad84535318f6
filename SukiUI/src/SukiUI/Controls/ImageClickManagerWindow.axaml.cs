/*
 * Lets the user pick a point on an image and returns that point as an offset from the image's
 * top-left corner. When the window opens, a foreground bitmap and a background bitmap are read
 * from a resources folder under the user's application data, using the folder and file names in
 * the ImageClickData data context, and a red dot is placed at the offset the data already holds. A
 * press on the drawing canvas turns the pointer position back into an image offset, writes it to
 * the data context and to Result, and closes the window. Both directions centre the image in a
 * fixed 800 by 800 area.
 */
using System;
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
using SukiUI.Models;

namespace SukiUI.Controls
{
    public partial class ImageClickManagerWindow : Window
    {
        private Point _startPoint;
        private bool _isSelecting;
        private Rectangle _rect;
        private Canvas _canvas;
        /// <summary>
        /// Stays null until a canvas press, and then holds only the two offsets, with no folder or
        /// path names.
        /// </summary>
        public ImageClickData Result;
        public ImageClickManagerWindow() // Required of XAML
        {
            InitializeComponent();
            // The XAML has to be loaded first, because AttachEventHandlers finds the canvas by
            // name and subscribes to it.
            AttachEventHandlers();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            Background = Brushes.Blue;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The window is not shown again, so the two images loaded on Opened go with it. The
            // canvas handler runs twice per click (XAML and AttachEventHandlers), so Source is
            // cleared too and the second run finds no image.
            foreach (var image in new[] { this.FindControl<Image>("ImageElement"), this.FindControl<Image>("ImageElementBG") })
            {
                (image.Source as Bitmap)?.Dispose();
                image.Source = null;
            }
        }

        private void ImageClickManagerWindow_Loaded(object? sender, RoutedEventArgs e)
        {

        }

        private void AttachEventHandlers()
        {
            _canvas = this.FindControl<Canvas>("DrawingCanvas");
            var ImageElement = this.FindControl<Image>("ImageElement");
            var DataContext = this.DataContext;
            _canvas.PointerPressed += Canvas_PointerPressed;
            this.Opened += ImageClickManagerWindow_Opened;

        }
        private void ImageClickManagerWindow_Opened(object? sender, EventArgs e)
        {
            var txtImageSource = this.FindControl<TextBox>("txtImageSource");
            var txtImageSourceBG = this.FindControl<TextBox>("txtImageSourceBG");
            var data = this.DataContext as ImageClickData;
            var ImageElement = this.FindControl<Image>("ImageElement");
            var ImageElementBG = this.FindControl<Image>("ImageElementBG");
            // Both files resolve to resources, then Folders, then Path or PathBG under the
            // application-data folder, and GetAppConfigDirectory creates the resources folder if
            // it does not exist yet.
            ImageElement.Source = new Bitmap(System.IO.Path.Combine(GetAppConfigDirectory("resources"),data.Folders, data.Path));
            ImageElementBG.Source = new Bitmap(System.IO.Path.Combine(GetAppConfigDirectory("resources"), data.Folders, data.PathBG));

            Ellipse redDot = this.FindControl<Ellipse>("elRedDot");
            double imgWidth = ImageElement.Source.Size.Width;
            double imgHeight = ImageElement.Source.Size.Height;

            // With a 600 by 400 image, imgLeft is 100 and imgTop is 200, so a stored offset of
            // (250, 60) puts the dot's top-left corner at canvas point (350, 260).
            double imgLeft = (800 - imgWidth) / 2;
            double imgTop = (800 - imgHeight) / 2;
            var datacontext = this.DataContext as ImageClickData;
            if(datacontext != null)
            {
                Canvas.SetLeft(redDot, imgLeft + datacontext.PaddingLeft);
                Canvas.SetTop(redDot, imgTop + datacontext.PaddingTop);
            }
            

        }

        private void Canvas_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var ImageElement = this.FindControl<Image>("ImageElement");
            var DrawingCanvas = this.FindControl<Canvas>("DrawingCanvas");
            // Without a loaded image there is no size to measure, so the press is ignored and the
            // window stays open.
            if (ImageElement.Source == null)
            {
                return;
            }

            Point mousePos = e.GetPosition(DrawingCanvas);

            // Calculate image offset within canvas
            double imgWidth = ImageElement.Source.Size.Width;
            double imgHeight = ImageElement.Source.Size.Height;

            double imgLeft = (800 - imgWidth) / 2;
            double imgTop = (800 - imgHeight) / 2;

            // This reverses the dot placement: with imgLeft 100 and imgTop 200, a press at (350.7,
            // 260.2) gives (250, 60). The int cast drops the fraction, and a press outside the
            // image is kept as a negative offset or one larger than the image.
            int xInImage = (int)(mousePos.X - imgLeft);
            int yInImage = (int)(mousePos.Y - imgTop);
            // Writing into the data context as well lets the caller's own object carry the new
            // point, besides Result.
            if(DataContext is ImageClickData data)
            {
                data.PaddingLeft = xInImage;
                data.PaddingTop = yInImage;
            }
            
            this.Result = new ImageClickData
            {
                PaddingLeft = xInImage,
                PaddingTop = yInImage,
            };
            this.Close();
        }
        /// <summary>
        /// Builds the path from the application-data folder, a fixed app folder name and the given
        /// subfolder. It creates the directory, with any missing parents, when it is absent, so
        /// callers can use the path without checking first.
        /// </summary>
        public static String GetAppConfigDirectory(string path)
        {
            string appFolderName = "QClick";
            string configPath = System.IO.Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                appFolderName,
                path
            );

            if (!System.IO.Directory.Exists(configPath))
            {
                System.IO.Directory.CreateDirectory(configPath);
            }

            return configPath;
        }
    }

}
