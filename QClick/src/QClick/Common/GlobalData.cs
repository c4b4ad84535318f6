/*
 * Holds the screen resolution and the screen origin offset as mutable static tuples shared across
 * the process, each starting at (0, 0).
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Text.Json;
using SharpHook.Data;
using SukiUI.Models;
using Avalonia.Media.Imaging;

namespace QClick.Common
{
    public static class GlobalData
    {
        public static (int width, int height) ScreenResolution = (0, 0);
        public static (int origin_x, int origin_y) ScreenOriginOffset = (0, 0);
    }
}
