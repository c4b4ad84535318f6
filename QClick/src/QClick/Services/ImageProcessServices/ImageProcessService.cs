/*
 * Finds where a small image appears inside a larger one, and reads text, digits or positioned
 * words out of images. The public FindImagePosition overloads always run OpenCV colour template
 * matching, while the grayscale and multi-scale matchers are separate public entry points. The
 * SkiaSharp matcher is a brute-force grid search built on CalculateMatchScoreFast. Every matcher
 * returns the top-left pixel of its best match with a score, or a null position when the score is
 * below the requested confidence. RecognizeTextFromImage and RecognizeWordsFromImage pick an OCR
 * path by operating system: Windows OCR on Windows 10 and later, Tesseract on older Windows, and
 * empty results on macOS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using QClick.Models.ActionDatas;
using OpenCvSharp;
using SkiaSharp;
using Tesseract;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;

namespace QClick.Services.ImageProcessServices;

public class ImageProcessService : IImageProcessService
{
    /// <summary>
    /// Passes CancellationToken.None, so this overload can never throw OperationCanceledException.
    /// </summary>
    public (Position?, double) FindImagePosition(byte[] smallImageBytes, byte[] largeImageBytes, double confidence)
    {
        return FindImagePosition(smallImageBytes, largeImageBytes, confidence, CancellationToken.None);
    }

    /// <summary>
    /// The token is checked only once, before matching starts, and the OpenCV call that follows
    /// does not observe it. Both platform branches call the same OpenCV routine and differ only in
    /// the log line.
    /// </summary>
    public (Position?, double) FindImagePosition(byte[] smallImageBytes, byte[] largeImageBytes, double confidence, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            Console.WriteLine($"[qclick] FindImagePosition cancelled before starting");
            // The exception is created without the token, so its CancellationToken property is not
            // the caller's token.
            throw new OperationCanceledException();
        }
        
        if (OperatingSystem.IsMacOS())
        {
            Console.WriteLine($"[qclick] macOS: Using OpenCV only (no fallback)");
            return FindImagePositionOpenCv(smallImageBytes, largeImageBytes, confidence);
        }
        
        // Windows/Linux
        Console.WriteLine($"[qclick] Windows/Linux: Using OpenCV for template matching");
        return FindImagePositionOpenCv(smallImageBytes, largeImageBytes, confidence);
    }

    /// <summary>
    /// The score comes from normalized correlation and lies between -1 and 1. Any exception is
    /// caught and turned into (null, 0), including the ArgumentException thrown below for
    /// undecodable input, so a caller cannot tell a failure from a zero score.
    /// </summary>
    private (Position?, double) FindImagePositionOpenCv(byte[] smallImageBytes, byte[] largeImageBytes, double confidence)
    {
        try
        {
            Console.WriteLine($"[qclick] FindImagePositionOpenCv: smallImage size={smallImageBytes?.Length ?? 0} bytes, largeImage size={largeImageBytes?.Length ?? 0} bytes, confidence={confidence}");
            
            // Decoding with ImreadModes.Color yields three-channel BGR, so any alpha channel in a
            // PNG template is dropped before matching.
            using var smallImg = Cv2.ImDecode(smallImageBytes, ImreadModes.Color);
            using var largeImg = Cv2.ImDecode(largeImageBytes, ImreadModes.Color);

            Console.WriteLine($"[qclick] FindImagePositionOpenCv: smallImage decoded={!smallImg.Empty()} ({smallImg.Width}x{smallImg.Height}), largeImage decoded={!largeImg.Empty()} ({largeImg.Width}x{largeImg.Height})");

            // ImDecode returns an empty Mat rather than throwing when the bytes are not a
            // recognisable image.
            if (smallImg.Empty() || largeImg.Empty())
            {
                Console.WriteLine($"[qclick] FindImagePositionOpenCv ERROR: One or both images could not be loaded/decoded.");
                throw new ArgumentException("One or both images could not be loaded.");
            }

            // Sử dụng màu sắc (Color) trực tiếp không cần convert sang Gray
            using var result = new Mat();
            // Each cell of the result holds the score for one top-left offset, so a 100x40
            // template on a 1920x1080 image gives a 1821x1041 result matrix.
            Cv2.MatchTemplate(largeImg, smallImg, result, TemplateMatchModes.CCoeffNormed);

            // Lấy giá trị max và vị trí max
            Cv2.MinMaxLoc(result, out _, out var maxVal, out _, out var maxLoc);

            // The comparison is inclusive: with confidence 0.8, a maxVal of exactly 0.8 counts as
            // found.
            if (maxVal >= confidence)
            {
                Console.WriteLine($"[qclick] FindImagePositionOpenCv: FOUND at ({maxLoc.X},{maxLoc.Y}) with confidence={maxVal:F4}");
                // The position is the match's top-left corner, not its centre. A caller that wants
                // to click the middle must add half the template's width and height.
                return (new Position { x = maxLoc.X, y = maxLoc.Y }, maxVal);
            }
            
            Console.WriteLine($"[qclick] FindImagePositionOpenCv: NOT FOUND - maxVal={maxVal:F4}, required confidence={confidence:F4}");
            return (null, maxVal);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[qclick] FindImagePositionOpenCv ERROR: {ex.GetType().Name}: {ex.Message}");
            Console.WriteLine($"[qclick] FindImagePositionOpenCv StackTrace: {ex.StackTrace}");
            return (null, 0);
        }
    }

    /// <summary>
    /// Slides the template over a grid of offsets 8 pixels apart and scores each offset with
    /// CalculateMatchScoreFast. It returns the best grid offset, with Y measured from the bottom
    /// edge on macOS.
    /// </summary>
    private (Position?, double) FindImagePositionSkiaSharp(byte[] smallImageBytes, byte[] largeImageBytes, double confidence)
    {
        try
        {
            Console.WriteLine($"[qclick] FindImagePositionSkiaSharp: smallImage size={smallImageBytes?.Length ?? 0} bytes, largeImage size={largeImageBytes?.Length ?? 0} bytes, confidence={confidence}");
            
            // SKBitmap.Decode returns null for data it cannot decode, and the check below handles
            // that without throwing.
            using var smallBitmap = SKBitmap.Decode(smallImageBytes);
            using var largeBitmap = SKBitmap.Decode(largeImageBytes);

            if (smallBitmap == null || largeBitmap == null)
            {
                Console.WriteLine($"[qclick] FindImagePositionSkiaSharp ERROR: Could not decode images.");
                return (null, 0);
            }

            int smallWidth = smallBitmap.Width;
            int smallHeight = smallBitmap.Height;
            int largeWidth = largeBitmap.Width;
            int largeHeight = largeBitmap.Height;

            Console.WriteLine($"[qclick] FindImagePositionSkiaSharp: smallImage={smallWidth}x{smallHeight}, largeImage={largeWidth}x{largeHeight}, confidence={confidence:F2}");

            // Tối ưu hóa: Sử dụng pixel data trực tiếp thay vì GetPixel()
            var smallPixels = smallBitmap.Pixels;
            var largePixels = largeBitmap.Pixels;

            // Starting at 0 means only a positive score can become the best. bestX and bestY stay
            // at -1 when none does, and the final check relies on that.
            double bestScore = 0;
            int bestX = -1, bestY = -1;

            // Bước đầu: tìm kiếm siêu nhanh với step size lớn
            int searchStep = 8;  // Bước 8px khi tìm kiếm ban đầu (nhanh hơn 64 lần!)
            int coarseChecks = 0;
            
            // Phase 1: Coarse search để tìm vùng tiềm năng (trên toàn màn hình)
            var stopwatch = Stopwatch.StartNew();
            // When the template is taller or wider than the image, the loop bound is negative, no
            // offset is scored, and the method ends as not found with score 0.
            for (int y = 0; y <= largeHeight - smallHeight; y += searchStep)
            {
                for (int x = 0; x <= largeWidth - smallWidth; x += searchStep)
                {
                    double score = CalculateMatchScoreFast(
                        smallPixels, largePixels, 
                        smallWidth, smallHeight, largeWidth, largeHeight,
                        x, y);

                    coarseChecks++;

                    // Phát hiện sớm: Nếu tìm được điểm rất tốt, dừng ngay lập tức (Confidence Threshold Early Exit)
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestX = x;
                        bestY = y;
                        
                        // This branch only writes a log line. The search carries on over the rest
                        // of the grid.
                        if (bestScore >= confidence && y <= largeHeight / 2)
                        {
                            Console.WriteLine($"[qclick] Found good match in top half at ({bestX},{bestY}) with score={bestScore:F4}, proceeding to refinement");
                        }
                        
                        // Dừng sớm nếu score vượt ngưỡng đáng kể
                        if (bestScore > confidence * 1.1 && bestScore >= 0.99)
                        {
                            Console.WriteLine($"[qclick] Early exit (high confidence): Found match at ({bestX},{bestY}) with score={bestScore:F4}");
                            int correctedY = bestY;
                            if (OperatingSystem.IsMacOS())
                            {
                                // Converts the top-origin row into a distance from the bottom. For
                                // example, image height 1080, template height 40 and bestY 100
                                // give 1080 - 40 - 100 = 940.
                                correctedY = largeHeight - smallHeight - bestY;
                                Console.WriteLine($"[qclick] macOS Y correction (early exit): {bestY} -> {correctedY}");
                            }
                            return (new Position { x = bestX, y = correctedY }, bestScore);
                        }
                    }
                }
            }
            stopwatch.Stop();
            
            Console.WriteLine($"[qclick] Phase 1: checked {coarseChecks} positions in {stopwatch.ElapsedMilliseconds}ms, best={bestScore:F4} at ({bestX},{bestY})");

            // Debug: Show final results
            Console.WriteLine($"[qclick] Best match from Phase 1: Y={bestY}, Score={bestScore:F4}, required={confidence:F4}");

            // The bestX and bestY checks cover the case where confidence is 0 or less but no
            // positive score was ever recorded.
            if (bestScore >= confidence && bestX >= 0 && bestY >= 0)
            {
                // Correct Y coordinate on macOS since Y-axis is flipped
                int correctedY = bestY;
                if (OperatingSystem.IsMacOS())
                {
                    correctedY = largeHeight - smallHeight - bestY;
                    Console.WriteLine($"[qclick] macOS Y correction: {bestY} -> {correctedY} (height={largeHeight}, template_h={smallHeight})");
                }
                
                Console.WriteLine($"[qclick] FOUND at ({bestX},{correctedY}) with confidence={bestScore:F4}");
                return (new Position { x = bestX, y = correctedY }, bestScore);
            }

            Console.WriteLine($"[qclick] NOT FOUND - bestScore={bestScore:F4} (needed {confidence:F4})");
            return (null, bestScore);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[qclick] FindImagePositionSkiaSharp ERROR: {ex.GetType().Name}: {ex.Message}");
            return (null, 0);
        }
    }

    // Hàm tính toán score nhanh cho coarse search (không sample)
    private double CalculateMatchScoreFast(
        SKColor[] smallPixels, SKColor[] largePixels,
        int smallW, int smallH, int largeW, int largeH,
        int offsetX, int offsetY)
    {
        // An offset that would push the template past any edge of the large image scores 0 rather
        // than being partly compared.
        if (offsetX < 0 || offsetY < 0 || 
            offsetX + smallW > largeW || offsetY + smallH > largeH)
        {
            return 0;
        }

        long total = 0;
        int checkedPixels = 0;

        // Test TẤT CẢ pixels để chính xác hơn và tránh false positives
        for (int y = 0; y < smallH; y++)
        {
            int smallRowStart = y * smallW;
            int largeRowStart = (offsetY + y) * largeW;

            for (int x = 0; x < smallW; x++)
            {
                int si = smallRowStart + x;
                int li = largeRowStart + offsetX + x;

                // Once the offset check above has passed, these index checks hold for every pixel
                // whenever the arrays are width * height long. They only reduce checkedPixels for
                // arrays shorter than that.
                if (li >= 0 && li < largePixels.Length && si < smallPixels.Length)
                {
                    var c1 = smallPixels[si];
                    var c2 = largePixels[li];

                    int dr = c1.Red - c2.Red;
                    int dg = c1.Green - c2.Green;
                    int db = c1.Blue - c2.Blue;

                    // Each pixel adds at most 3 * 65025 = 195075, which fits easily in int. The
                    // running total is a long because large templates can sum past int range.
                    total += dr * dr + dg * dg + db * db;
                    checkedPixels++;
                }
            }
        }

        if (checkedPixels == 0) return 0;

        // Normalize score dựa trên số pixels THỰC TẾ được check, không phải tất cả
        // 65025 (255^2) + 65025 (255^2) + 65025 (255^2) = max distance per pixel
        // total / (checkedPixels * 195075) = difference ratio (0-1)
        // score = 1 - difference = similarity (0-1)
        
        long maxDifferenceSquared = 195075L * checkedPixels; // 255^2 * 3
        double score = maxDifferenceSquared > 0 
            ? 1.0 - (double)total / maxDifferenceSquared 
            : 0;
        
        // A NaN score fails the >= test and is reported as 0. Negative scores are also clamped to
        // 0, so the result stays within 0 to 1.
        return !(score >= 0) ? 0 : score;
    }

    /// <summary>
    /// Uses the same normalisation as CalculateMatchScoreFast, because width * height * 3 times
    /// 255² equals 195075 per pixel. It reads pixels through GetPixel with no bounds check, so the
    /// caller must keep the template inside the image at the given offset.
    /// </summary>
    private double CalculateMatchScore(SKBitmap template, SKBitmap image, int offsetX, int offsetY)
    {
        int width = template.Width;
        int height = template.Height;

        long totalDifference = 0;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                var templatePixel = template.GetPixel(x, y);
                var imagePixel = image.GetPixel(offsetX + x, offsetY + y);

                int diffR = templatePixel.Red - imagePixel.Red;
                int diffG = templatePixel.Green - imagePixel.Green;
                int diffB = templatePixel.Blue - imagePixel.Blue;

                totalDifference += diffR * diffR + diffG * diffG + diffB * diffB;
            }
        }

        int totalPixels = width * height * 3;
        long maxDifference = 255L * 255 * totalPixels;
        return 1.0 - ((double)totalDifference / maxDifference);
    }

    /// <summary>
    /// Decodes in colour, then converts both images to single-channel gray, so patterns that differ
    /// only in hue can match. Any exception yields (null, 0) with nothing logged.
    /// </summary>
    public (Position?, double) FindImagePositionGrayScale(byte[] smallImageBytes, byte[] largeImageBytes, double confidence)
    {
        try
        {
            using var smallMat = Cv2.ImDecode(smallImageBytes, ImreadModes.Color);
            using var largeMat = Cv2.ImDecode(largeImageBytes, ImreadModes.Color);

            if (smallMat.Empty() || largeMat.Empty())
            {
                return (null, 0);
            }

            using var smallGray = new Mat();
            using var largeGray = new Mat();
            Cv2.CvtColor(smallMat, smallGray, ColorConversionCodes.BGR2GRAY);
            Cv2.CvtColor(largeMat, largeGray, ColorConversionCodes.BGR2GRAY);

            using var result = new Mat();
            Cv2.MatchTemplate(largeGray, smallGray, result, TemplateMatchModes.CCoeffNormed);
            
            Cv2.MinMaxLoc(result, out _, out var maxVal, out _, out var maxLoc);

            if (maxVal >= confidence)
            {
                return (new Position { x = maxLoc.X, y = maxLoc.Y }, maxVal);
            }
            
            return (null, maxVal);
        }
        catch
        {
            return (null, 0);
        }
    }

    /// <summary>
    /// Tries steps + 1 evenly spaced template scales from startScale to endScale. With the defaults
    /// these are 0.5, 0.6, … 1.5, and at i = 3 the scale is 0.5 + 1.0 * 3 / 10 = 0.8. The position
    /// is the top-left corner of the best-scoring scaled template, and the winning scale is not
    /// returned.
    /// </summary>
    public (Position?, double) FindImagePositionMultiScale(byte[] smallImageBytes, byte[] largeImageBytes, double confidence, double startScale = 0.5, double endScale = 1.5, int steps = 10)
    {
        try
        {
            using var smallMat = Cv2.ImDecode(smallImageBytes, ImreadModes.Color);
            using var largeMat = Cv2.ImDecode(largeImageBytes, ImreadModes.Color);

            if (smallMat.Empty() || largeMat.Empty())
            {
                return (null, 0);
            }

            // -1 is the lowest correlation score possible. If every scale is skipped because it is
            // too large, the method returns (null, -1).
            double globalMaxVal = -1;
            Point globalMaxLoc = new Point();

            for (int i = 0; i <= steps; i++)
            {
                double scale = startScale + (endScale - startScale) * i / steps;
                
                using var resizedMat = new Mat();
                Cv2.Resize(smallMat, resizedMat, new OpenCvSharp.Size(0, 0), scale, scale, InterpolationFlags.Linear);

                // Scales at which the resized template exceeds the large image in either dimension
                // are skipped, not clipped.
                if (resizedMat.Width > largeMat.Width || resizedMat.Height > largeMat.Height) continue;

                using var result = new Mat();
                Cv2.MatchTemplate(largeMat, resizedMat, result, TemplateMatchModes.CCoeffNormed);
                Cv2.MinMaxLoc(result, out _, out var maxVal, out _, out var maxLoc);

                // Strictly greater: when two scales tie, the smaller scale, tried first, is kept.
                if (maxVal > globalMaxVal)
                {
                    globalMaxVal = maxVal;
                    globalMaxLoc = maxLoc;
                }
            }

            if (globalMaxVal >= confidence)
            {
                return (new Position { x = globalMaxLoc.X, y = globalMaxLoc.Y }, globalMaxVal);
            }

            return (null, globalMaxVal);
        }
        catch
        {
            return (null, 0);
        }
    }

    /// <summary>
    /// Same search as FindImagePositionMultiScale, but both images are decoded directly as
    /// grayscale. The default range of 0.7 to 1.3 in 10 steps moves the scale by 0.06 each time.
    /// </summary>
    public (Position?, double) FindImagePositionMultiScaleGray(byte[] smallImageBytes, byte[] largeImageBytes, double confidence, double startScale = 0.7, double endScale = 1.3, int steps = 10)
    {
        try
        {
            using var smallMat = Cv2.ImDecode(smallImageBytes, ImreadModes.Grayscale);
            using var largeMat = Cv2.ImDecode(largeImageBytes, ImreadModes.Grayscale);

            if (smallMat.Empty() || largeMat.Empty())
            {
                return (null, 0);
            }

            double globalMaxVal = -1;
            Point globalMaxLoc = new Point();

            for (int i = 0; i <= steps; i++)
            {
                double scale = startScale + (endScale - startScale) * i / steps;

                using var resizedGray = new Mat();
                Cv2.Resize(smallMat, resizedGray, new OpenCvSharp.Size(0, 0), scale, scale, InterpolationFlags.Linear);

                if (resizedGray.Width > largeMat.Width || resizedGray.Height > largeMat.Height) continue;

                using var result = new Mat();
                Cv2.MatchTemplate(largeMat, resizedGray, result, TemplateMatchModes.CCoeffNormed);
                Cv2.MinMaxLoc(result, out _, out var maxVal, out _, out var maxLoc);

                if (maxVal > globalMaxVal)
                {
                    globalMaxVal = maxVal;
                    globalMaxLoc = maxLoc;
                }
            }

            if (globalMaxVal >= confidence)
            {
                return (new Position { x = globalMaxLoc.X, y = globalMaxLoc.Y }, globalMaxVal);
            }

            return (null, globalMaxVal);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex.Message}");
            return (null, 0);
        }
    }

    /// <summary>
    /// On Windows 10 and later with preferNumber, the Windows OCR digits are tried first, then
    /// three Tesseract readers in turn until one returns something. Without preferNumber, the raw
    /// Windows OCR text is returned. Older Windows uses Tesseract, macOS gets an empty string, and
    /// other systems throw PlatformNotSupportedException.
    /// </summary>
    public async Task<string> RecognizeTextFromImage(byte[] imageBytes, bool preferNumber)
    {
        if (OperatingSystem.IsWindows())
        {
            if (Environment.OSVersion.Version.Major >= 10)
            {
                if (preferNumber)
                {
                    var result = await RecognizeWindowsPreferNumber(imageBytes);
                    
                    if (string.IsNullOrEmpty(result))
                    {
                        // Windows OCR read no digits, so the fallbacks run in order: whitelisted
                        // Tesseract, the digits-only English reader, and finally full Tesseract
                        // text stripped to digits. Only RecognizeNumbersFromImageV2 catches its
                        // own exceptions.
                        result = RecognizeNumbersFromImage(imageBytes);
                        
                        if (string.IsNullOrEmpty(result))
                        {
                            result = RecognizeNumbersFromImageV2(imageBytes);
                            
                            if (string.IsNullOrEmpty(result))
                            {
                                var tesseract = RecognizeTesseract(imageBytes);
                                result = new string(tesseract.Where(char.IsDigit).ToArray());
                            }
                        }
                    }
                    else
                    {
                        // When Windows OCR did find digits, both Tesseract readers also run, and
                        // the numerically largest reading wins. For example, "123", "1234" and ""
                        // give "1234". Leading zeros are lost ("007" becomes "7"), and a digit
                        // string too long to parse as long counts as 0.
                        var numbersFromImage = RecognizeNumbersFromImage(imageBytes);
                        var numbersFromV2 = RecognizeNumbersFromImageV2(imageBytes);
                        
                        
                        result = new[] { result, numbersFromImage, numbersFromV2 }
                            .Where(s => !string.IsNullOrEmpty(s))
                            .Select(s => long.TryParse(s, out var num) ? num : 0)
                            .DefaultIfEmpty(0)
                            .Max()
                            .ToString();
                    }
                    
                    return result;
                }
                return await RecognizeWindows(imageBytes);
            }

            // Windows before version 10 has no Windows.Media.Ocr, so only Tesseract is used here.
            if (preferNumber)
            {
                return RecognizeNumbersFromImage(imageBytes);
            }
            return RecognizeTesseract(imageBytes);
        }
        if (OperatingSystem.IsMacOS())
        {
            return RecognizeMacOS(imageBytes);
        }

        throw new PlatformNotSupportedException("Hệ điều hành hiện tại không hỗ trợ OCR mặc định.");
    }

    /// <summary>
    /// The recognized words with the centre of each one's box (image pixels), on the same OCR
    /// engines as RecognizeTextFromImage: Windows OCR, else Tesseract on older Windows; none on
    /// macOS; other systems are not supported.
    /// </summary>
    public async Task<List<(string Text, Position Position)>> RecognizeWordsFromImage(byte[] imageBytes)
    {
        if (OperatingSystem.IsWindows())
        {
            if (Environment.OSVersion.Version.Major >= 10)
            {
                return await RecognizeWordsWindows(imageBytes);
            }
            return RecognizeWordsTesseract(imageBytes);
        }
        if (OperatingSystem.IsMacOS())
        {
            return [];
        }
        throw new PlatformNotSupportedException("Hệ điều hành hiện tại không hỗ trợ OCR mặc định.");
    }

    /// <summary>
    /// Each word's position is the centre of its bounding rectangle, truncated to int. For example,
    /// X 10 and width 31 give 25.5, which becomes 25. Words from all lines are flattened into one
    /// list in the order the engine reports lines. When no OCR engine exists for the user's profile
    /// languages, the list is empty.
    /// </summary>
    private async Task<List<(string Text, Position Position)>> RecognizeWordsWindows(byte[] imageBytes)
    {
        using var stream = new MemoryStream(imageBytes).AsRandomAccessStream();
        var decoder = await BitmapDecoder.CreateAsync(stream);
        using var softwareBitmap = await decoder.GetSoftwareBitmapAsync();
        var ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();
        if (ocrEngine == null)
        {
            return [];
        }
        var result = await ocrEngine.RecognizeAsync(softwareBitmap);
        return result.Lines.SelectMany(line => line.Words)
            .Select(word => (word.Text, new Position
            {
                x = (int)(word.BoundingRect.X + word.BoundingRect.Width / 2),
                y = (int)(word.BoundingRect.Y + word.BoundingRect.Height / 2),
            }))
            .ToList();
    }

    /// <summary>
    /// A new engine is loaded on every call from the tessdata folder next to the application, with
    /// both the Vietnamese and English models. Word centres use integer division, so X1 10 and
    /// width 31 give 10 + 15 = 25.
    /// </summary>
    private List<(string Text, Position Position)> RecognizeWordsTesseract(byte[] imageBytes)
    {
        using var engine = new TesseractEngine(
            Path.Combine(AppContext.BaseDirectory, "tessdata"),
            "vie+eng",
            EngineMode.LstmOnly);

        using var pix = Pix.LoadFromMemory(imageBytes);
        using var page = engine.Process(pix, PageSegMode.Auto);
        using var iterator = page.GetIterator();
        var words = new List<(string Text, Position Position)>();
        iterator.Begin();
        // Begin positions the iterator on the first word, so the do-while handles that word before
        // Next is first called. Blank or whitespace-only words are skipped.
        do
        {
            var text = iterator.GetText(PageIteratorLevel.Word)?.Trim();
            if (!string.IsNullOrEmpty(text) && iterator.TryGetBoundingBox(PageIteratorLevel.Word, out var box))
            {
                words.Add((text, new Position { x = box.X1 + box.Width / 2, y = box.Y1 + box.Height / 2 }));
            }
        } while (iterator.Next(PageIteratorLevel.Word));
        return words;
    }

    /// <summary>
    /// Copies the bytes into a WinRT in-memory stream through DataWriter, because BitmapDecoder
    /// needs a random-access stream. It returns the engine's full text, including line breaks and
    /// non-digit characters.
    /// </summary>
    private async Task<string> RecognizeWindows(byte[] imageBytes)
    {
        using var stream = new InMemoryRandomAccessStream();
        using var writer = new DataWriter(stream.GetOutputStreamAt(0));
        
        writer.WriteBytes(imageBytes);
        await writer.StoreAsync();

        var decoder = await BitmapDecoder.CreateAsync(stream);
        using var softwareBitmap = await decoder.GetSoftwareBitmapAsync();

        var ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();
        if (ocrEngine == null)
        {
            // No engine for the profile's languages: no text, as RecognizeWindowsPreferNumber answers.
            return string.Empty;
        }
        OcrResult result = await ocrEngine.RecognizeAsync(softwareBitmap);
        return result.Text;
    }

    /// <summary>
    /// Upscales the image three times with linear interpolation, so 40x20 becomes 120x60. It then
    /// binarises the pixels, runs Windows OCR, and keeps only the digits of the whole recognised
    /// text.
    /// </summary>
    public async Task<string> RecognizeWindowsPreferNumber(byte[] imageBytes)
    {
        using var stream = new InMemoryRandomAccessStream();
        using var writer = new DataWriter(stream.GetOutputStreamAt(0));
        
        writer.WriteBytes(imageBytes);
        await writer.StoreAsync();
        // Writing leaves the stream position at the end, and the decoder would read from there.
        // Rewinding to 0 lets it read the image from the start.
        stream.Seek(0);

        var decoder = await BitmapDecoder.CreateAsync(stream);
        
        var transform = new BitmapTransform
        {
            ScaledWidth = decoder.PixelWidth * 3,
            ScaledHeight = decoder.PixelHeight * 3,
            InterpolationMode = BitmapInterpolationMode.Linear
        };
        
        // ProcessImageForOcr assumes this Bgra8 layout of four bytes per pixel in blue, green,
        // red, alpha order. Changing the pixel format here would break its indexing.
        var softwareBitmap = await decoder.GetSoftwareBitmapAsync(
            BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Premultiplied,
            transform,
            ExifOrientationMode.IgnoreExifOrientation,
            ColorManagementMode.ColorManageToSRgb);
        
        try
        {
            ProcessImageForOcr(softwareBitmap);

            var ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();
            if (ocrEngine == null)
            {
                return "";
            }
            
            OcrResult result = await ocrEngine.RecognizeAsync(softwareBitmap);
            
            // Writes the original, unprocessed input as a PNG into the current working directory
            // on every call, named by the current UTC tick count.
            SaveImageTest(imageBytes, $"{DateTime.UtcNow.Ticks}.png");
            
            string results = new string(result.Lines.SelectMany(line => line.Words).SelectMany(word => word.Text).Where(char.IsDigit).ToArray());

            // Every non-digit is removed, so "Total: 1,250.5" becomes "12505". Separators, signs
            // and spacing between separate numbers are all lost.
            return new string(result.Text.Where(c => char.IsDigit(c)).ToArray());
        }
        finally
        {
            softwareBitmap?.Dispose();
        }
    }

    /// <summary>
    /// Thresholds each pixel to pure white when red &gt; 150, green &gt; 150 and blue &gt; 120, and
    /// to pure black otherwise, leaving alpha untouched. For example, (R200, G200, B130) turns
    /// white while (R200, G200, B100) turns black, so only light, near-white text survives. The
    /// buffer size assumes exactly width * height * 4 bytes with no row padding.
    /// </summary>
    private void ProcessImageForOcr(SoftwareBitmap bitmap)
    {
        byte[] pixels = new byte[bitmap.PixelWidth * bitmap.PixelHeight * 4];
        bitmap.CopyToBuffer(pixels.AsBuffer());
        
        for (int i = 0; i < pixels.Length; i += 4)
        {
            byte b = pixels[i];
            byte g = pixels[i + 1];
            byte r = pixels[i + 2];
            
            if (r > 150 && g > 150 && b > 120)
            {
                pixels[i] = pixels[i + 1] = pixels[i + 2] = 255;  
            }
            else
            {
                pixels[i] = pixels[i + 1] = pixels[i + 2] = 0;    
            }
        }
        
        bitmap.CopyFromBuffer(pixels.AsBuffer());
    }

    /// <summary>
    /// Decodes and re-encodes with System.Drawing. Every exception is swallowed, so a failed save
    /// never interrupts OCR.
    /// </summary>
    private void SaveImageTest(byte[] imageBytes, string name)
    {
        try
        {
            using var ms = new MemoryStream(imageBytes);
            using var img = System.Drawing.Image.FromStream(ms);
            img.Save(name, System.Drawing.Imaging.ImageFormat.Png);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns an empty string for any input, so macOS callers of RecognizeTextFromImage always
    /// receive "".
    /// </summary>
    private string RecognizeMacOS(byte[] imageBytes)
    {
        return string.Empty;
    }
    
    /// <summary>
    /// Throws ArgumentException for null or empty input. Exceptions from Tesseract itself, such as
    /// a missing tessdata folder, also reach the caller. The DPI hint of 300 tells Tesseract the
    /// resolution to assume, and preserve_interword_spaces keeps runs of spaces in the output.
    /// </summary>
    public string RecognizeTesseract(byte[] imageBytes)
    {
        if (imageBytes == null || imageBytes.Length == 0)
            throw new ArgumentException("imageBytes is empty");

        string lang = "vie+eng";

        using var engine = new TesseractEngine(
            Path.Combine(AppContext.BaseDirectory, "tessdata"),
            lang,
            EngineMode.LstmOnly);

        engine.SetVariable("preserve_interword_spaces", "1");
        engine.SetVariable("user_defined_dpi", "300");

        using var pix = Pix.LoadFromMemory(imageBytes);
        using var page = engine.Process(pix, PageSegMode.Auto);

        return page.GetText().Trim();
    }

    /// <summary>
    /// The whitelist limits recognition to digits and the characters . , + - * /, and the regex
    /// removes anything else that slips through. The final filter then keeps digits only, so
    /// "1,234.5" becomes "12345".
    /// </summary>
    public string RecognizeNumbersFromImage(byte[] imageBytes)
    {
        if (imageBytes == null || imageBytes.Length == 0)
            throw new ArgumentException("imageBytes is empty");

        string lang = "vie+eng";

        using var engine = new TesseractEngine(
            Path.Combine(AppContext.BaseDirectory, "tessdata"),
            lang,
            EngineMode.LstmOnly);

        engine.SetVariable("tessedit_char_whitelist", "0123456789.,+-*/");
        engine.SetVariable("preserve_interword_spaces", "1");
        engine.SetVariable("user_defined_dpi", "300");

        using var pix = Pix.LoadFromMemory(imageBytes);
        using var page = engine.Process(pix, PageSegMode.Auto);

        string text = page.GetText().Trim();
        string cleaned = Regex.Replace(text, @"[^\d.,+\-*/]", "");
        
        return new string(cleaned.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// Uses only the English model with a digits-only whitelist. SingleBlock segmentation treats
    /// the whole image as one block of text rather than detecting the layout. The empty-input check
    /// sits outside the try, so it still throws, while any later failure returns "".
    /// </summary>
    public string RecognizeNumbersFromImageV2(byte[] imageBytes)
    {
        if (imageBytes == null || imageBytes.Length == 0)
            throw new ArgumentException("imageBytes is empty");

        string lang = "eng";
        string tessdataPath = Path.Combine(AppContext.BaseDirectory, "tessdata");

        try
        {
            using var engine = new TesseractEngine(
                tessdataPath,
                lang,
                EngineMode.LstmOnly);

            engine.SetVariable("tessedit_char_whitelist", "0123456789");
            engine.SetVariable("preserve_interword_spaces", "1");
            engine.SetVariable("user_defined_dpi", "300");

            using var pix = Pix.LoadFromMemory(imageBytes);
            using var page = engine.Process(pix, PageSegMode.SingleBlock);

            string text = page.GetText();
            if (string.IsNullOrWhiteSpace(text))
                return "";
                
            return new string(text.Where(char.IsDigit).ToArray());
        }
        catch (Exception)
        {
            return "";
        }
    }
}
