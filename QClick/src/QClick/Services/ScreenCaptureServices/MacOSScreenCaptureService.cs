/*
 * Captures macOS screenshots as PNG bytes and estimates the display's backing scale factor, both
 * by running system command-line tools and using what they print or leave behind. The scale factor
 * is computed on the first call and kept in a static field for the rest of the process. Capture
 * writes the screenshot to a uniquely named file in a qclick folder under the temp path, reads it
 * back, deletes it, and returns an empty array when every attempt fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace QClick.Services.ScreenCaptureServices;

public class MacOSScreenCaptureService : IScreenCaptureService
{
    /// <summary>
    /// Null until the first GetBackingScaleFactor call; once set it is never cleared, so later
    /// calls skip system_profiler.
    /// </summary>
    private static double? _backingScaleFactor;
    
    /// <summary>
    /// Computes the factor from system_profiler SPDisplaysDataType as physical width over logical
    /// width, rounded to the nearest 0.5; when those lines are absent it guesses from the word
    /// Retina, and on any exception it uses 1.0.
    /// </summary>
    public static double GetBackingScaleFactor()
    {
        if (_backingScaleFactor != null)
            return _backingScaleFactor.Value;
        
        try
        {
            // Use system_profiler to get display information
            var startInfo = new ProcessStartInfo
            {
                FileName = "system_profiler",
                Arguments = "SPDisplaysDataType",
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            
            using var process = Process.Start(startInfo);
            // Waits up to two seconds, then ReadToEnd collects the output until the tool closes
            // its stream.
            process.WaitForExit(2000);
            var output = process.StandardOutput.ReadToEnd();
            
            Console.WriteLine($"[DEBUG] system_profiler output: {output.Substring(0, Math.Min(500, output.Length))}...");
            
            // Parse the output to get resolution and UI looks like values
            var resolutionMatch = Regex.Match(output, @"Resolution:\s*(\d+)\s*x\s*(\d+)");
            // Regex.Match returns only the first occurrence, so with several displays the values
            // come from the first ones listed.
            var uiLooksLikeMatch = Regex.Match(output, @"UI Looks like:\s*(\d+)\s*x\s*(\d+)");
            
            if (resolutionMatch.Success && uiLooksLikeMatch.Success)
            {
                // Only the widths are used; the captured heights are ignored.
                var physicalWidth = int.Parse(resolutionMatch.Groups[1].Value);
                var logicalWidth = int.Parse(uiLooksLikeMatch.Groups[1].Value);
                
                // Calculate scale factor
                var scaleFactor = (double)physicalWidth / logicalWidth;
                
                // Example: 2880 / 1440 gives 2.0; 2560 / 1707 is about 1.4997, doubled 2.9994,
                // rounded 3, halved 1.5; 1920 / 1536 is 1.25, doubled 2.5, and Math.Round's
                // default to-even rounding gives 2, so 1.0.
                Console.WriteLine($"[DEBUG] Resolution width: {physicalWidth}, UI Looks like width: {logicalWidth}");
                Console.WriteLine($"[DEBUG] Calculated scale factor: {scaleFactor}");
                
                // Round to nearest 0.5 for standard values
                _backingScaleFactor = Math.Round(scaleFactor * 2) / 2;
                Console.WriteLine($"[DEBUG] Using scale factor: {_backingScaleFactor}");
            }
            else
            {
                // Check output for Retina keyword
                if (output.Contains("Retina"))
                {
                    // Reached when either line is missing; a Retina mention anywhere in the output
                    // is taken as a 2x display.
                    _backingScaleFactor = 2.0;
                    Console.WriteLine("[DEBUG] Retina display detected (by keyword) - using 2.0x scale factor");
                }
                else
                {
                    _backingScaleFactor = 1.0;
                    Console.WriteLine("[DEBUG] Standard display detected - using 1.0x scale factor");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DEBUG] Failed to detect display type: {ex.Message}, defaulting to 1.0x");
            // The fallback is cached too, so a failed detection is not retried later in the
            // process.
            _backingScaleFactor = 1.0;
        }
        
        return _backingScaleFactor.Value;
    }
    
/// <summary>
/// Width and height are not read; the whole screen is captured. Returns the PNG bytes of the first
/// attempt that leaves a file, otherwise an empty array, never null.
/// </summary>
public byte[] Capture(int width, int height)
{
    // CreateDirectory does nothing if the folder already exists.
    var tempDir = Path.Combine(Path.GetTempPath(), "qclick");
    Directory.CreateDirectory(tempDir);

    // Create a unique temp file path
    var tmpPath = Path.Combine(tempDir, $"qclick_shot_{Guid.NewGuid():N}.png");
    
    try
    {
        // Use screencapture with -x flag to capture silently
        var startInfo = new ProcessStartInfo
        {
            FileName = "screencapture",
            Arguments = $"-x -t png \"{tmpPath}\"",
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = false,
            RedirectStandardError = false
        };
        
        // The -x flag keeps the capture silent; a null process skips the wait and falls through to
        // the file check.
        using var process = Process.Start(startInfo);
        
        // Wait for capture with timeout
        if (process != null)
        {
            // If screencapture is still running after three seconds the file may not exist yet,
            // which sends control to the per-display fallback.
            process.WaitForExit(3000);
        }
        
        // Check if file was created
        if (File.Exists(tmpPath))
        {
            // Bytes are read into memory before the finally block deletes the file.
            var bytes = File.ReadAllBytes(tmpPath);
            Console.WriteLine($"[qclick] Screenshot captured: {bytes.Length} bytes, {Path.GetFileName(tmpPath)}");
            return bytes;
        }
        
        // Fallback: capture each display separately
        Console.WriteLine("[qclick] screencapture failed, trying per-display capture");
        
        // Tries -D 1 and then -D 2, each into its own fresh file name, and returns the first one
        // that produces a file.
        for (int display = 1; display <= 2; display++)
        {
            var displayPath = Path.Combine(tempDir, $"qclick_shot_{Guid.NewGuid():N}_d{display}.png");
            try
            {
                var arguments = $"-x -D {display} -t png \"{displayPath}\"";
                var displayStartInfo = new ProcessStartInfo
                {
                    FileName = "screencapture",
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false
                };
                
                using var displayProcess = Process.Start(displayStartInfo);
                
                if (displayProcess != null)
                {
                    displayProcess.WaitForExit(2000);
                }
                
                if (File.Exists(displayPath))
                {
                    var displayBytes = File.ReadAllBytes(displayPath);
                    Console.WriteLine($"[qclick] Screenshot from display {display}: {displayBytes.Length} bytes");
                    return displayBytes;
                }
            }
            catch (Exception ex)
            {
                // A failure on one display is logged and the loop moves on to the next.
                Console.WriteLine($"[qclick] Display {display} capture failed: {ex.Message}");
            }
            finally
            {
                // Runs after the return value has been read, so the per-display file is removed
                // whether or not that attempt succeeded.
                try { if (File.Exists(displayPath)) File.Delete(displayPath); } catch { }
            }
        }
        
        Console.WriteLine("[qclick] All capture attempts failed");
        // The empty array is the failure signal callers receive.
        return Array.Empty<byte>();
    }
    catch (Exception ex)
    {
        Console.WriteLine("[qclick] Capture exception: " + ex.GetType().Name + ": " + ex.Message);
        return Array.Empty<byte>();
    }
    finally
    {
        // Clean up temp file
        try 
        { 
            // Deletion errors are swallowed so cleanup cannot replace the method's result with an
            // exception.
            if (File.Exists(tmpPath)) File.Delete(tmpPath); 
        } catch { }
        
        // Clean up leftover temp files older than an hour
        try
        {
            if (Directory.Exists(tempDir))
            {
                var tempFiles = Directory.GetFiles(tempDir, "qclick_shot_*.png");
                // Removes shots created more than an hour ago, such as ones left by a run that
                // ended before its cleanup; each file's deletion failure is ignored separately.
                foreach (var file in tempFiles.Where(x => File.GetCreationTime(x) < DateTime.Now.AddHours(-1)))
                {
                    try { File.Delete(file); } catch { }
                }
            }
        }
        catch { }
    }
}
}
