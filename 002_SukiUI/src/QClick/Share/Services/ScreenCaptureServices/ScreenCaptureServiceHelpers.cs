using System.Runtime.InteropServices;

namespace QClick.Share.Services.ScreenCaptureServices;

public static class MacOSScreenCaptureCommand
{
    /// <summary>
    /// Runs screencapture into a temp file and reads it back. If the sampled image is nearly one
    /// colour, it tries displays 1 to 4 one at a time. If all of those are blank too, it opens the
    /// privacy settings and returns an empty array. Any exception also yields an empty array.
    /// </summary>
    public static byte[] Capture(int width, int height)
    {
        // A GUID in the name keeps concurrent calls from sharing a file.
        var tempPath = Path.Combine(Path.GetTempPath(), $"valrivel_shot_{Guid.NewGuid():N}.png");
        try
        {
            byte[] result = null;

            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = "screencapture",
                Arguments = $"-x -t png \"{tempPath}\"",
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using var process = System.Diagnostics.Process.Start(psi);
            if (process != null)
            {
                // Reading stderr starts before the wait so a full pipe cannot stall the child
                // process.
                var stderrTask = process.StandardError.ReadToEndAsync();
                // The wait is capped at 5 s. If the tool is still running then, the file may not
                // exist yet, and the result becomes empty.
                process.WaitForExit(5000);
                try
                {
                    var stderrText = process.HasExited ? stderrTask.Result : null; // small output; a tool still running leaves it unread
                    if (!string.IsNullOrWhiteSpace(stderrText))
                        Console.Error.WriteLine($"[valrivel] screencapture stderr: {stderrText}");
                }
                catch { }
            }

            // An empty array fails to decode below, so it is returned unchanged.
            if (File.Exists(tempPath))
            {
                result = File.ReadAllBytes(tempPath);
            }
            else
            {
                result = Array.Empty<byte>();
            }

            // If we received an image but it's a uniform color (no content), try per-display captures.
            try
            {
                using var ms = new MemoryStream(result);
                using var skBm = SkiaSharp.SKBitmap.Decode(ms);
                if (skBm != null && skBm.Width > 0 && skBm.Height > 0)
                {
                    // Stride-sample to find the range of pixel colors
                    int sampleX = Math.Max(1, skBm.Width / 20);
                    // Each step is a twentieth of a side and at least 1. For example, 2880×1800
                    // gives steps of 144 and 90, which is about 20×20 = 400 samples.
                    int sampleY = Math.Max(1, skBm.Height / 20);
                    byte minR = 255, minG = 255, minB = 255;
                    byte maxR = 0, maxG = 0, maxB = 0;
                    for (int y = 0; y < skBm.Height; y += sampleY)
                    {
                        for (int x = 0; x < skBm.Width; x += sampleX)
                        {
                            var c = skBm.GetPixel(x, y);
                            if (c.Red < minR) minR = c.Red;
                            if (c.Green < minG) minG = c.Green;
                            if (c.Blue < minB) minB = c.Blue;
                            if (c.Red > maxR) maxR = c.Red;
                            if (c.Green > maxG) maxG = c.Green;
                            if (c.Blue > maxB) maxB = c.Blue;
                        }
                    }
                    // The image counts as blank only when every channel spans less than 12 across
                    // the samples. For example, samples all between 0 and 11 still count as blank.
                    if (maxR - minR < 12 && maxG - minG < 12 && maxB - minB < 12)
                    {
                        // Try per-display captures (-D index) to determine if content exists on a different screen
                        for (int di = 1; di <= 4; di++)
                        {
                            // Each display attempt gets its own file name.
                            var tempPath2 = Path.Combine(Path.GetTempPath(), $"valrivel_shot_{Guid.NewGuid():N}_d{di}.png");
                            try
                            {
                                var psi2 = new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = "screencapture",
                                    Arguments = $"-x -D {di} -t png \"{tempPath2}\"",
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                    RedirectStandardError = true
                                };
                                using var p2 = System.Diagnostics.Process.Start(psi2);
                                if (p2 != null)
                                {
                                    var stderrTask2 = p2.StandardError.ReadToEndAsync();
                                    // Each display gets 3 s, so the worst case is 5 s plus 4×3 s =
                                    // 17 s.
                                    p2.WaitForExit(3000);
                                    try
                                    {
                                        var stderrText2 = p2.HasExited ? stderrTask2.Result : null;
                                        if (!string.IsNullOrWhiteSpace(stderrText2))
                                            Console.Error.WriteLine($"[valrivel] screencapture -D {di} stderr: {stderrText2}");
                                    }
                                    catch { }
                                }

                                if (File.Exists(tempPath2))
                                {
                                    var data2 = File.ReadAllBytes(tempPath2);
                                    try
                                    {
                                        using var ms2 = new MemoryStream(data2);
                                        using var sk2 = SkiaSharp.SKBitmap.Decode(ms2);
                                        if (sk2 != null && sk2.Width > 0 && sk2.Height > 0)
                                        {
                                            // This uses a 10×10 sample grid. Content means any
                                            // channel spans 12 or more, the inverse of the earlier
                                            // test.
                                            int sx2 = Math.Max(1, sk2.Width / 10);
                                            int sy2 = Math.Max(1, sk2.Height / 10);
                                            byte mr2 = 255, mg2 = 255, mb2 = 255;
                                            byte Mr2 = 0, Mg2 = 0, Mb2 = 0;
                                            for (int y = 0; y < sk2.Height; y += sy2)
                                            {
                                                for (int x = 0; x < sk2.Width; x += sx2)
                                                {
                                                    var c = sk2.GetPixel(x, y);
                                                    if (c.Red < mr2) mr2 = c.Red;
                                                    if (c.Green < mg2) mg2 = c.Green;
                                                    if (c.Blue < mb2) mb2 = c.Blue;
                                                    if (c.Red > Mr2) Mr2 = c.Red;
                                                    if (c.Green > Mg2) Mg2 = c.Green;
                                                    if (c.Blue > Mb2) Mb2 = c.Blue;
                                                }
                                            }

                                            if ((Mr2 - mr2) >= 12 || (Mg2 - mg2) >= 12 || (Mb2 - mb2) >= 12)
                                            {
                                                // Found content on display di; return this image
                                                try { File.Delete(tempPath2); } catch { }
                                                // The first display showing content wins, and later
                                                // indices are not tried. The main temp file is still
                                                // removed in finally.
                                                return data2;
                                            }
                                        }
                                    }
                                    catch { }

                                    // A blank or undecodable display image is deleted before the
                                    // next index is tried.
                                    try { if (File.Exists(tempPath2)) File.Delete(tempPath2); } catch { }
                                }
                            }
                            catch { }
                        }

                        // Still uniform — likely no permission
                        Console.Error.WriteLine("[valrivel] macOS capture looks uniform — likely missing Screen Recording permission. Opening System Settings...");
                        // The second pane name is tried only if starting open throws. The exit
                        // status of open is not checked.
                        try { System.Diagnostics.Process.Start("open", "x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenRecording"); } catch
                        {
                            try { System.Diagnostics.Process.Start("open", "x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenCapture"); } catch { }
                        }
                        // An empty array is returned instead of the blank image, so callers see a
                        // blank capture the same way as a failure.
                        return Array.Empty<byte>();
                    }
                }
            }
            catch
            {
                // ignore decode errors and fall through to returning result
            }

            // Reached when the image has content or could not be decoded.
            return result;
        }
        catch
        {
            return Array.Empty<byte>();
        }
        finally
        {
            try
            {
                // This runs on every return path, including the early returns for a display image
                // and for the empty result.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
            }
            catch
            {
                // Ignore cleanup errors to avoid crashing capture flow
            }
        }
    }
}

public static class ScreenCaptureServiceHelpers
{
    /// <summary>
    /// Platforms other than Windows and macOS get an empty array.
    /// </summary>
    public static byte[] CreateScreenCaptureService(int width, int height)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return WindowsScreenCaptureService.Capture(width, height);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return MacOSScreenCaptureCommand.Capture(width, height);
        }

        return Array.Empty<byte>();
    }
}
