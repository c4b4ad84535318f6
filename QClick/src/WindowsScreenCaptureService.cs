/*
 * Captures a region of the screen starting at screen coordinate (0,0) and returns it as PNG bytes
 * via System.Drawing, as the IScreenCaptureService implementation. It also declares user32
 * EnumDisplayDevices and EnumDisplaySettings with ANSI-marshalled DISPLAY_DEVICE and DEVMODE
 * layouts. Their field order and sizes must match the native structs exactly for the calls to fill
 * the right fields.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Rendering;
using QClick;
using QClick.Services.ScreenCaptureServices;


public class WindowsScreenCaptureService : IScreenCaptureService
{

    // P/Invoke declarations
    [DllImport("user32.dll")]
    public static extern int EnumDisplayDevices(string deviceName, int deviceIndex, ref DISPLAY_DEVICE displayDevice, int flags);


    // P/Invoke declarations
    [DllImport("user32.dll")]
    public static extern int EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

    // Constants
    private const int ENUM_CURRENT_SETTINGS = 0;

    // Struct to hold screen dimensions
    private struct ScreenSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    // Structures for EnumDisplayDevices and EnumDisplaySettings
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        // Set to Marshal.SizeOf<DISPLAY_DEVICE>() before the call.
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }

    // The ANSI DEVMODE, as EnumDisplaySettings is declared; dmSize is set to
    // Marshal.SizeOf<DEVMODE>() before the call.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
        /// <summary>
        /// Bits in dmFields that mark dmPelsWidth and dmPelsHeight as valid; test with (dmFields
        /// &amp; DM_PELSWIDTH) != 0.
        /// </summary>
        public const int DM_PELSWIDTH = 0x80000;
        public const int DM_PELSHEIGHT = 0x100000;
        /// <summary>
        /// ByValTStr with SizeConst 32 marshals as a fixed inline 32-character buffer, so every
        /// later field keeps its native offset.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public int dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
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

    /// <summary>
    /// Bounds start at (0,0), so width and height choose how much of the screen from the top-left
    /// is taken: Capture(1920, 1080) copies a 1920x1080 area. Zero or negative sizes make the
    /// Bitmap constructor throw ArgumentException.
    /// </summary>
    public byte[] Capture(int width, int height)
    {
        var bounds = new Rectangle(0, 0, width, height);

        // Create a bitmap to hold the screenshot
        using var bitmap = new Bitmap(bounds.Width, bounds.Height);
        // The Graphics is disposed before Save, so all drawing onto the bitmap is complete before
        // it is encoded.
        using (var graphics = Graphics.FromImage(bitmap))
        {
            // Capture the screen
            graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
        }

        // Convert the bitmap to a PNG byte array
        using (var ms = new MemoryStream())
        {
            bitmap.Save(ms, ImageFormat.Png); // Save as PNG format
            // ToArray copies the stream contents, so the returned array stays valid after the
            // stream is disposed.
            return ms.ToArray(); // Return the byte array
        }
    }
}
