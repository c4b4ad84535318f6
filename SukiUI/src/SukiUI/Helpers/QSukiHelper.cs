using Newtonsoft.Json;
using SkiaSharp;

namespace SukiUI.Helpers;

public static class QSukiHelper
{
    /// <summary>
    /// ApplicationData/QClick/path, the folder the image windows read; created when missing.
    /// </summary>
    public static string GetAppConfigDirectory(string path) => SukiUI.Controls.ImageDragManagerWindow.GetAppConfigDirectory(path);

    /// <summary>
    /// Crops the PNG bytes to rect, which lies inside the image, and saves the crop as
    /// resources/folders/fileName.
    /// </summary>
    public static void CropImageAndSaveFromBytes(byte[] png, System.Drawing.Rectangle rect, string fileName, string folders)
    {
        using var source = SKBitmap.Decode(png);
        using var crop = new SKBitmap();
        if (!source.ExtractSubset(crop, new SKRectI(rect.Left, rect.Top, rect.Right, rect.Bottom)))
            throw new ArgumentOutOfRangeException(nameof(rect), $"{rect} is not inside the {source.Width}x{source.Height} image");
        Save(crop, fileName, folders);
    }

    /// <summary>
    /// The same for a box that may reach past the image edges: what lies outside the image is
    /// left blank (transparent).
    /// </summary>
    public static void CropImageAndSaveV2FromBytes(byte[] png, System.Drawing.Rectangle rect, string fileName, string folders)
    {
        using var source = SKBitmap.Decode(png);
        using var crop = new SKBitmap(rect.Width, rect.Height);
        using (var canvas = new SKCanvas(crop))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(source, -rect.X, -rect.Y);
        }
        Save(crop, fileName, folders);
    }

    private static void Save(SKBitmap bitmap, string fileName, string folders)
    {
        var folder = GetAppConfigDirectory(Path.Combine("resources", folders));
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(Path.Combine(folder, fileName), data.ToArray());
    }

    /// <summary>
    /// A copy through JSON (Newtonsoft, the serializer the models are marked up for).
    /// </summary>
    public static T DeepClone<T>(this T source) =>
        JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));

    public static string GetGuidID() => Guid.NewGuid().ToString();
}
