/*
 * Captures a rectangle of the Windows desktop with System.Drawing and returns it encoded as PNG
 * bytes. It also declares user32 interop for listing display devices and reading their current
 * modes, with ANSI-marshalled structs laid out to match the Win32 layouts those calls fill.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia.Platform;

public static class WindowsScreenCaptureService
{
    /// <summary>
    /// The ANSI struct layouts below are chosen to match how these entry points marshal strings.
    /// </summary>
    [DllImport("user32.dll")]
    public static extern int EnumDisplayDevices(string deviceName, int deviceIndex, ref DISPLAY_DEVICE displayDevice,
        int flags);

    // 检索设备设置信息
    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

    // 常量 当前设置
    private const int ENUM_CURRENT_SETTINGS = 0x00000000;

    /// <summary>
    /// The region always starts at the screen origin (0,0) and covers `width` × `height` pixels;
    /// the caller chooses the size.
    /// </summary>
    public static byte[] Capture(int width, int height)
    {
        var bounds = new Rectangle(0, 0, width, height);
        // A width or height of zero or less makes the `Bitmap` constructor throw, and nothing in
        // this method catches that.
        using var bitmap = new Bitmap(bounds.Width, bounds.Height);

        using (var graphics = Graphics.FromImage(bitmap))
        {
            // Copies from screen coordinates starting at (0,0) into the bitmap's top-left corner.
            graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        }

        using var ms = new MemoryStream();
        // The image is encoded as PNG in memory, and `ToArray` returns a copy of the stream's
        // bytes.
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
    }

    struct ScreenSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    // The ANSI DEVMODE, as EnumDisplaySettings is declared; dmSize is set to
    // Marshal.SizeOf<DEVMODE>() before the call.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
        /// <summary>
        /// These are bits in `dmFields` that mark `dmPelsWidth` and `dmPelsHeight` as valid.
        /// </summary>
        public const int DM_PELSWIDTH = 0x00080000;
        public const int DM_PELSHEIGHT = 0x00100000;
        /// <summary>
        /// A fixed 32-character buffer, matching the Win32 device-name length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        /// <summary>
        /// These four fields are the display variant of the Win32 union at this position, used in
        /// place of the printer fields.
        /// </summary>
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }


    // 显卡设备
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        // Set to Marshal.SizeOf<DISPLAY_DEVICE>() before the call.
        public int cb;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;

        public int StateFlags;

        // 备用
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;

        // 备用
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }
}
