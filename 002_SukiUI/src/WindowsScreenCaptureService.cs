using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia.Platform;

/// <summary>
/// Captures a region of the screen through System.Drawing and returns it PNG-encoded.
/// </summary>
public static class WindowsScreenCaptureService
{
    [DllImport("user32.dll")]
    public static extern int EnumDisplayDevices(string deviceName, int deviceIndex, ref DISPLAY_DEVICE displayDevice,
        int flags);

    // 检索设备设置信息
    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

    // 常量 当前设置
    private const int ENUM_CURRENT_SETTINGS = 0x00000000;

    /// <summary>
    /// The region always starts at screen coordinate (0,0), so only the top-left width×height area
    /// is copied.
    /// </summary>
    public static byte[] Capture(int width, int height)
    {
        var bounds = new Rectangle(0, 0, width, height);
        using var bitmap = new Bitmap(bounds.Width, bounds.Height);

        using (var graphics = Graphics.FromImage(bitmap))
        {
            // The destination is Point.Empty, so bitmap pixel (0,0) matches screen pixel (0,0).
            graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        }

        using var ms = new MemoryStream();
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        // ToArray copies the buffer, so the returned bytes outlive the disposed stream.
        return ms.ToArray();
    }

    struct ScreenSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct DEVMODE
    {
        public const int DM_PELSWIDTH = 0x00080000;
        public const int DM_PELSHEIGHT = 0x00100000;
        public int dmSize;
        public int dmFields;
        public int dmPelsWidth;
        public int dmPelsHeight;
    }


    // 显卡设备
    public struct DISPLAY_DEVICE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;

        public int StateFlags;

        // 备用
        public IntPtr DeviceID;

        // 备用
        public IntPtr DeviceKey;
    }
}
