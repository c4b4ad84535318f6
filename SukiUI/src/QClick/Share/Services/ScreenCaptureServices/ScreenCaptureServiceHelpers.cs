/*
 * Takes a full-screen PNG on macOS by running the `screencapture` tool into a temporary file and
 * reading the file back. It then checks whether the picture has any visible content. If the
 * sampled colours are all nearly the same, it captures displays 1 to 4 one at a time and returns
 * the first one that has content. If every attempt is still uniform, it logs a message, opens
 * System Settings and returns an empty array. `ScreenCaptureServiceHelpers` sends each request to
 * this class or to the Windows capturer based on the current OS, so callers get either PNG bytes
 * or a zero-length array.
 */
using System.Runtime.InteropServices;

namespace QClick.Share.Services.ScreenCaptureServices;

/// <summary>
/// Every exit path returns either PNG bytes or an empty array; the outer catch and the guarded
/// cleanup keep exceptions from reaching the caller.
/// </summary>
public static class MacOSScreenCaptureCommand
{
    public static byte[] Capture(int width, int height)
    {
        // A GUID in the name gives each call its own file, so concurrent captures cannot overwrite
        // each other; the finally block deletes it.
        var tempPath = Path.Combine(Path.GetTempPath(), $"valrivel_shot_{Guid.NewGuid():N}.png");
        try
        {
            byte[] result = null;

            // `-x` keeps the capture silent and `-t png` fixes the format. Only stderr is
            // redirected, so that the tool's diagnostics can be logged.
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
                // Reading stderr asynchronously starts before the wait, so the tool cannot block
                // on a full pipe while this thread waits for it.
                var stderrTask = process.StandardError.ReadToEndAsync();
                // The wait gives up after 5 seconds even if the tool is still running; the file
                // check below then uses whatever file exists at that moment.
                process.WaitForExit(5000);
                try
                {
                    var stderrText = process.HasExited ? stderrTask.Result : null; // small output; a tool still running leaves it unread
                    if (!string.IsNullOrWhiteSpace(stderrText))
                        Console.Error.WriteLine($"[valrivel] screencapture stderr: {stderrText}");
                }
                catch { }
            }

            // If no file was written (the tool failed, timed out or never started), the result is
            // empty. The check below then finds no usable bitmap, or its decode throws, and that
            // empty array is returned.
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
                    int sampleY = Math.Max(1, skBm.Height / 20);
                    // The minimums start at 255 and the maximums at 0, so the first sampled pixel
                    // sets both.
                    byte minR = 255, minG = 255, minB = 255;
                    byte maxR = 0, maxG = 0, maxB = 0;
                    // The step is a twentieth of each side, and at least 1. For example, 1920×1080
                    // samples every 96th column and every 54th row, which is 20×20 = 400 pixels.
                    // An image under 20 pixels wide samples every column.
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
                    // The image counts as uniform only when all three channels span less than 12.
                    // For example, if every sample lies between 30 and 41 in each channel, each
                    // range is 11, so it is treated as blank.
                    if (maxR - minR < 12 && maxG - minG < 12 && maxB - minB < 12)
                    {
                        // Try per-display captures (-D index) to determine if content exists on a different screen
                        for (int display = 1; display <= 4; display++)
                        {
                            // Displays are tried in order from 1 to 4. Each gets its own temporary
                            // file, which is deleted whether it is returned or rejected.
                            var displayPath = Path.Combine(Path.GetTempPath(), $"valrivel_shot_{Guid.NewGuid():N}_d{display}.png");
                            try
                            {
                                var displayPsi = new System.Diagnostics.ProcessStartInfo
                                {
                                    FileName = "screencapture",
                                    Arguments = $"-x -D {display} -t png \"{displayPath}\"",
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                    RedirectStandardError = true
                                };
                                using var displayProcess = System.Diagnostics.Process.Start(displayPsi);
                                if (displayProcess != null)
                                {
                                    var displayStderrTask = displayProcess.StandardError.ReadToEndAsync();
                                    // Each per-display attempt waits at most 3 seconds, so four
                                    // failed displays add at most 12 seconds to the first 5.
                                    displayProcess.WaitForExit(3000);
                                    try
                                    {
                                        var displayStderrText = displayProcess.HasExited ? displayStderrTask.Result : null;
                                        if (!string.IsNullOrWhiteSpace(displayStderrText))
                                            Console.Error.WriteLine($"[valrivel] screencapture -D {display} stderr: {displayStderrText}");
                                    }
                                    catch { }
                                }

                                if (File.Exists(displayPath))
                                {
                                    var displayData = File.ReadAllBytes(displayPath);
                                    try
                                    {
                                        using var displayStream = new MemoryStream(displayData);
                                        using var displayBitmap = SkiaSharp.SKBitmap.Decode(displayStream);
                                        if (displayBitmap != null && displayBitmap.Width > 0 && displayBitmap.Height > 0)
                                        {
                                            // The sampling here is coarser: a tenth of each side,
                                            // so about 10×10 = 100 pixels. A 2560-pixel-wide
                                            // capture, for example, steps by 256.
                                            int displaySampleX = Math.Max(1, displayBitmap.Width / 10);
                                            int displaySampleY = Math.Max(1, displayBitmap.Height / 10);
                                            byte displayMinR = 255, displayMinG = 255, displayMinB = 255;
                                            byte displayMaxR = 0, displayMaxG = 0, displayMaxB = 0;
                                            for (int y = 0; y < displayBitmap.Height; y += displaySampleY)
                                            {
                                                for (int x = 0; x < displayBitmap.Width; x += displaySampleX)
                                                {
                                                    var c = displayBitmap.GetPixel(x, y);
                                                    if (c.Red < displayMinR) displayMinR = c.Red;
                                                    if (c.Green < displayMinG) displayMinG = c.Green;
                                                    if (c.Blue < displayMinB) displayMinB = c.Blue;
                                                    if (c.Red > displayMaxR) displayMaxR = c.Red;
                                                    if (c.Green > displayMaxG) displayMaxG = c.Green;
                                                    if (c.Blue > displayMaxB) displayMaxB = c.Blue;
                                                }
                                            }

                                            // This test is the exact negation of the uniform test
                                            // above: any one channel spanning 12 or more counts as
                                            // content. The first display that passes is returned
                                            // and later displays are not tried.
                                            if ((displayMaxR - displayMinR) >= 12 || (displayMaxG - displayMinG) >= 12 || (displayMaxB - displayMinB) >= 12)
                                            {
                                                // Found content on this display; return this image
                                                try { File.Delete(displayPath); } catch { }
                                                return displayData;
                                            }
                                        }
                                    }
                                    catch { }

                                    // Reached when the display image would not decode, had no
                                    // size, or was uniform; its file is removed before the next
                                    // index is tried.
                                    try { if (File.Exists(displayPath)) File.Delete(displayPath); } catch { }
                                }
                            }
                            catch { }
                        }

                        // Still uniform — likely no permission
                        Console.Error.WriteLine("[valrivel] macOS capture looks uniform — likely missing Screen Recording permission. Opening System Settings...");
                        // The second settings address is opened only if starting the first process
                        // throws, not if it starts and has no effect.
                        try { System.Diagnostics.Process.Start("open", "x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenRecording"); } catch
                        {
                            try { System.Diagnostics.Process.Start("open", "x-apple.systempreferences:com.apple.preference.security?Privacy_ScreenCapture"); } catch { }
                        }
                        // After a blank main capture, an empty array is returned even though that
                        // capture had bytes, so callers see the same result as a failed capture.
                        return Array.Empty<byte>();
                    }
                }
            }
            catch
            {
                // ignore decode errors and fall through to returning result
            }

            // Reached when the main capture has content, or when it could not be decoded for
            // checking.
            return result;
        }
        catch
        {
            // Any exception from starting the tool or reading the file becomes an empty result.
            return Array.Empty<byte>();
        }
        finally
        {
            try
            {
                // This runs after every return, including the early per-display return, so the
                // main temporary file is always cleaned up.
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

/// <summary>
/// Picks the capture implementation by checking the OS at each call.
/// </summary>
public static class ScreenCaptureServiceHelpers
{
    /// <summary>
    /// Returns PNG bytes rather than a service object. Windows is checked first. Any other
    /// platform, such as Linux, gets an empty array, so a zero-length result must be treated as "no
    /// capture".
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
