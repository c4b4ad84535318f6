using SkiaSharp;
using SukiUI.Helpers;
using Xunit;

namespace SukiUI.Tests;

public class QSukiHelperTests
{
    private static SKBitmap Saved(string file) =>
        SKBitmap.Decode(Path.Combine(TestApp.ConfigHome, "QClick", "resources", "crops", file));

    [Fact]
    public void The_crop_inside_the_image_saves_that_part()
    {
        QSukiHelper.CropImageAndSaveFromBytes(TestApp.MakePng(100, 80), new System.Drawing.Rectangle(10, 20, 30, 15), "in.png", "crops");

        using var crop = Saved("in.png");
        Assert.Equal((30, 15), (crop.Width, crop.Height));
        Assert.Equal(new SKColor(10, 20, 200), crop.GetPixel(0, 0));
        Assert.Equal(new SKColor(39, 34, 200), crop.GetPixel(29, 14));
    }

    [Fact]
    public void The_crop_past_the_edges_leaves_the_outside_blank()
    {
        // 5 px left of the image and 10 px below it.
        QSukiHelper.CropImageAndSaveV2FromBytes(TestApp.MakePng(100, 80), new System.Drawing.Rectangle(-5, 70, 20, 20), "out.png", "crops");

        using var crop = Saved("out.png");
        Assert.Equal((20, 20), (crop.Width, crop.Height));
        // Crop x 5 is image x 0 and crop y 9 is image y 79, the last row of the 80 px image.
        Assert.Equal(new SKColor(0, 70, 200), crop.GetPixel(5, 0));
        Assert.Equal(new SKColor(14, 79, 200), crop.GetPixel(19, 9));
        // Column 4 falls at image x -1 and row 10 at image y 80, both outside the image, so they
        // stay transparent.
        Assert.Equal(0, crop.GetPixel(4, 0).Alpha);
        Assert.Equal(0, crop.GetPixel(19, 10).Alpha);
    }
}
