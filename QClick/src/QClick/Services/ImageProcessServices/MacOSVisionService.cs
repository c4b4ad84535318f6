/*
 * Finds a template image inside a screenshot by comparing RGB colors pixel by pixel on SkiaSharp
 * bitmaps. FindImageUsingVision decodes both byte arrays and hands them to
 * FindBestMatchWithScaleFallback. That method runs PerformTemplateMatching on the screenshot as
 * captured and, when the display's backing scale exceeds 1, again on a copy shrunk by that scale,
 * mapping any hit back to full-size pixels. PerformTemplateMatching scores every position in
 * parallel and tracks a best and a runner-up that does not overlap it. It then rescores the
 * neighbourhood of the best and accepts it only when it clears the threshold with enough lead over
 * the runner-up. Failure, cancellation or a non-macOS host yields a null position.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia.Platform.Storage;
using SkiaSharp;
using QClick.Models.ActionDatas;

namespace QClick.Services.ImageProcessServices
{
    /// <summary>
    /// macOS image processing service using pixel-based template matching on SkiaSharp bitmaps
    /// </summary>
    public static class MacOSVisionService
    {
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_getClass")]
        private static extern IntPtr objc_getClass([MarshalAs(UnmanagedType.LPStr)] string className);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
        private static extern IntPtr objc_msgSend(IntPtr receiver, IntPtr selector);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_IntPtr")]
        private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_IntPtr_IntPtr")]
        private static extern IntPtr objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1, IntPtr arg2);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName")]
        private static extern IntPtr sel_registerName([MarshalAs(UnmanagedType.LPStr)] string selectorName);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_void")]
        private static extern void objc_msgSend_void(IntPtr receiver, IntPtr selector);
        
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_double")]
        private static extern double objc_msgSend_double(IntPtr receiver, IntPtr selector);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_IntPtr_double")]
        private static extern IntPtr objc_msgSend_IntPtr_double(IntPtr receiver, IntPtr selector, double arg1);

        /// <summary>
        /// Tìm hình ảnh trên ảnh chụp màn hình (macOS)
        /// </summary>
        /// <param name="templateImageBytes">Template image bytes</param>
        /// <param name="screenshotImageBytes">Screenshot image bytes</param>
        /// <param name="minConfidence">Minimum confidence threshold</param>
        /// <returns>Position where template is found at minimum confidence, or null if not found</returns>
        public static (Position? correctPosition, double score) FindImageUsingVision(
            byte[] templateImageBytes,
            byte[] screenshotImageBytes,
            double minConfidence,
            CancellationToken cancellationToken = default)
        {
            // Any exception in decoding or matching is logged here and becomes (null, 0), so
            // callers get a result rather than a throw.
            try
            {
                // Non-macOS hosts get (null, 0) without any decoding.
                if (!System.OperatingSystem.IsMacOS())
                    return (null, 0);

                Console.WriteLine($"[Vision] Starting image search (confidence threshold: {minConfidence:F4})");
                
                // SKBitmap.Decode returns null for data it cannot read, which the check below
                // turns into (null, 0); the using blocks dispose both bitmaps once matching
                // returns.
                using (var templateBitmap = SKBitmap.Decode(templateImageBytes))
                using (var screenshotBitmap = SKBitmap.Decode(screenshotImageBytes))
                {
                    if (templateBitmap == null || screenshotBitmap == null)
                    {
                        Console.WriteLine($"[Vision] ERROR: Failed to decode images");
                        return (null, 0);
                    }
                    
                    Console.WriteLine($"[Vision] Template: {templateBitmap.Width}x{templateBitmap.Height}, Screenshot: {screenshotBitmap.Width}x{screenshotBitmap.Height}");
                    
                    var matchResult = FindBestMatchWithScaleFallback(
                        templateBitmap,
                        screenshotBitmap,
                        minConfidence,
                        cancellationToken);
                    
                    Console.WriteLine($"[Vision] Template matching complete. Result: {(matchResult.correctPosition != null ? $"Found at ({matchResult.correctPosition.x}, {matchResult.correctPosition.y})" : "Not found")}");
                    
                    return matchResult;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Vision] ERROR: {ex.Message}\n{ex.StackTrace}");
                return (null, 0);
            }
        }

        /// <summary>
        /// Matches at native resolution first. On a display with a backing scale above 1 it matches
        /// again against the screenshot shrunk by that scale, and returns the scaled hit only if it
        /// found a position scoring at least as high as the native result.
        /// </summary>
        private static (Position? correctPosition, double score) FindBestMatchWithScaleFallback(
            SKBitmap templateBitmap,
            SKBitmap screenshotBitmap,
            double minConfidence,
            CancellationToken cancellationToken = default)
        {
            var nativeMatch = PerformTemplateMatching(
                templateBitmap,
                screenshotBitmap,
                minConfidence,
                cancellationToken);

            if (!OperatingSystem.IsMacOS())
                return nativeMatch;

            var backingScale = QClick.Services.ScreenCaptureServices.MacOSScreenCaptureService.GetBackingScaleFactor();
            // At a scale of 1.0 or less no shrunk copy is made and the native result is returned
            // as is.
            if (backingScale <= 1.0)
                return nativeMatch;

            // For example, a 2880x1800 screenshot at scale 2.0 is shrunk to 1440x900.
            var scaledWidth = (int)Math.Round(screenshotBitmap.Width / backingScale);
            var scaledHeight = (int)Math.Round(screenshotBitmap.Height / backingScale);

            if (scaledWidth <= 0 || scaledHeight <= 0)
                return nativeMatch;

            // The using declaration disposes the shrunk copy on every return path after this line.
            using var scaledBitmap = ResizeBitmap(screenshotBitmap, scaledWidth, scaledHeight);
            if (scaledBitmap == null)
                return nativeMatch;

            Console.WriteLine($"[Vision] Retina fallback: matching on scaled screenshot {scaledWidth}x{scaledHeight} (scale={backingScale})");

            var scaledMatch = PerformTemplateMatching(
                templateBitmap,
                scaledBitmap,
                minConfidence,
                cancellationToken);

            // A tie goes to the scaled match, and the native match also stands whenever the scaled
            // pass found no position.
            if (scaledMatch.correctPosition != null && scaledMatch.score >= nativeMatch.score)
            {
                // The position is the template's top-left corner, multiplied back into full
                // screenshot pixels. For example, (300, 125) at scale 2.0 becomes (600, 250). At
                // scale 1.5, x = 101 gives 151.5, which Math.Round's default to-even rounding
                // makes 152.
                var mappedX = (int)Math.Round(scaledMatch.correctPosition.x * backingScale);
                var mappedY = (int)Math.Round(scaledMatch.correctPosition.y * backingScale);

                return (
                    new Position
                    {
                        x = mappedX,
                        y = mappedY
                    },
                    scaledMatch.score
                );
            }

            return nativeMatch;
        }

        /// <summary>
        /// Returns a new bitmap, keeping the source's color and alpha type, that the caller must
        /// dispose. It returns null for a non-positive size, or when ScalePixels fails, in which
        /// case the destination built here is disposed first.
        /// </summary>
        private static SKBitmap? ResizeBitmap(SKBitmap source, int width, int height)
        {
            if (width <= 0 || height <= 0)
                return null;

            var info = new SKImageInfo(width, height, source.ColorType, source.AlphaType);
            var destination = new SKBitmap(info);
            if (!source.ScalePixels(destination, SKFilterQuality.Low))
            {
                destination.Dispose();
                return null;
            }

            return destination;
        }
        
        /// <summary>
        /// Perform template matching by comparing opaque template pixels against every screenshot position
        /// </summary>
        private static (Position? correctPosition, double score) PerformTemplateMatching(
            SKBitmap templateBitmap,
            SKBitmap screenshotBitmap,
            double minConfidence,
            CancellationToken cancellationToken = default)
        {
            // Exceptions other than cancellation are logged by the outer catch and reported as
            // (null, 0).
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Console.WriteLine("[Vision] Template matching cancelled before starting");
                    return (null, 0);
                }

                int templateW = templateBitmap.Width;
                int templateH = templateBitmap.Height;
                int screenshotW = screenshotBitmap.Width;
                int screenshotH = screenshotBitmap.Height;

                // A template wider or taller than the screenshot has no position to test.
                if (templateW > screenshotW || templateH > screenshotH)
                {
                    Console.WriteLine($"[Vision] Template larger than screenshot");
                    return (null, 0);
                }

                // Both arrays are row-major, so pixel (x, y) sits at index y * width + x, which is
                // how CalculateMatchScore indexes the screenshot.
                var templatePixels = templateBitmap.Pixels;
                var screenshotPixels = screenshotBitmap.Pixels;

                // Only template pixels with alpha 10 or more take part, so an all-transparent
                // template cannot be matched.
                var templateData = BuildTemplateData(templatePixels, templateW, templateH);
                if (templateData == null || templateData.Count == 0)
                {
                    Console.WriteLine($"[Vision] Template has no opaque pixels to match");
                    return (null, 0);
                }

                // bestX and bestY stay -1 until some thread merges a position that scored above 0;
                // secondBestScore is the best score found at a position whose box does not overlap
                // the best's.
                double bestScore = 0;
                double secondBestScore = 0;
                int bestX = -1;
                int bestY = -1;
                // With stride 1 every column is scored, so the coarse pass is exhaustive; stride
                // also sets the refinement radius below.
                int stride = 1;
                
                // Calculate search area
                long totalPositions = (long)(screenshotW - templateW + 1) * (screenshotH - templateH + 1);
                var searchSw = System.Diagnostics.Stopwatch.StartNew();
                
                Console.WriteLine($"[Vision] Starting coarse search with stride={stride}");
                
                // USE ACTUALLY PARALLEL SEARCH on all CPU cores!
                var parallelOptions = new System.Threading.Tasks.ParallelOptions
                {
                    CancellationToken = cancellationToken
                };

                // Guards bestScore, secondBestScore, bestX and bestY during the per-thread merge
                // step.
                object bestLock = new object();
                
                try
                {
                    // Rows are split across threads. Each thread keeps its own LocalBest over the
                    // rows it handles and merges it into the shared totals once when it finishes,
                    // so the per-position loop takes no lock.
                    System.Threading.Tasks.Parallel.For(
                        0,
                        screenshotH - templateH + 1,
                        parallelOptions,
                        () => new LocalBest(),
                        (y, loopState, local) =>
                        {
                            // The token is checked at the start of each row and on every third
                            // column, so a cancelled search stops partway through a row.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                                return local;
                            }

                            for (int x = 0; x <= screenshotW - templateW; x += stride)
                            {
                                if (x % 3 == 0 && cancellationToken.IsCancellationRequested)
                                {
                                    loopState.Stop();
                                    return local;
                                }

                                double score = CalculateMatchScore(templateData, screenshotPixels, screenshotW, x, y);
                                // A position whose box overlaps the best's is the same hit a few
                                // pixels off, so only a position clear of it can be the runner-up.
                                bool clear = Math.Abs(x - local.BestX) >= templateW || Math.Abs(y - local.BestY) >= templateH;

                                if (score > local.BestScore)
                                {
                                    // A new best pushes the old best down when clear of it, so the
                                    // runner-up stays a genuinely different position.
                                    if (clear)
                                        local.SecondBestScore = local.BestScore;
                                    local.BestScore = score;
                                    local.BestX = x;
                                    local.BestY = y;
                                }
                                else if (clear && score > local.SecondBestScore)
                                {
                                    local.SecondBestScore = score;
                                }
                            }
                            return local;
                        },
                        local =>
                        {
                            // A thread whose every score was 0, or that stopped before scoring
                            // anything, still has BestX -1 and contributes nothing.
                            if (local.BestX < 0)
                                return;

                            lock (bestLock)
                            {
                                bool clear = Math.Abs(local.BestX - bestX) >= templateW || Math.Abs(local.BestY - bestY) >= templateH;
                                if (local.BestScore > bestScore)
                                {
                                    // When one thread's best is beaten, it is kept as a candidate
                                    // for the global runner-up if clear of the new best.
                                    if (clear)
                                        secondBestScore = Math.Max(secondBestScore, bestScore);
                                    bestScore = local.BestScore;
                                    bestX = local.BestX;
                                    bestY = local.BestY;
                                }
                                else if (clear && local.BestScore > secondBestScore)
                                {
                                    secondBestScore = local.BestScore;
                                }

                                // The thread's own runner-up is compared against the shared
                                // runner-up wherever it lies.
                                if (local.SecondBestScore > secondBestScore)
                                {
                                    secondBestScore = local.SecondBestScore;
                                }
                            }
                        }
                    );
                }
                catch (OperationCanceledException)
                {
                    Console.WriteLine($"[Vision] Template matching cancelled by user");
                    return (null, 0);
                }
                
                searchSw.Stop();
                Console.WriteLine($"[Vision] Phase 1: checked {totalPositions} positions in {searchSw.ElapsedMilliseconds}ms, best={bestScore:F4}, second={secondBestScore:F4} at ({bestX},{bestY})");
                
                // Phase 2: Fine refinement around best position (if found)
                if (bestX >= 0 && bestY >= 0 && bestScore >= minConfidence * 0.8)
                {
                    Console.WriteLine($"[Vision] Starting fine refinement around ({bestX},{bestY})");
                    searchSw.Restart();
                    
                    // With stride 1 the radius is 2, so up to 5 x 5 = 25 positions around the best
                    // are rescored, fewer at the screenshot's edges.
                    int refineRadius = stride * 2;
                    int refinedPositions = 0;
                    
                    for (int dy = -refineRadius; dy <= refineRadius; dy++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            Console.WriteLine($"[Vision] Refinement cancelled by user");
                            return (null, 0);
                        }

                        for (int dx = -refineRadius; dx <= refineRadius; dx++)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Console.WriteLine($"[Vision] Refinement cancelled by user");
                                return (null, 0);
                            }

                            int x = bestX + dx;
                            int y = bestY + dy;
                            
                            // Skips offsets that would put part of the template outside the
                            // screenshot, since CalculateMatchScore does no bounds checks of its
                            // own.
                            if (x < 0 || y < 0 || x + templateW > screenshotW || y + templateH > screenshotH)
                                continue;
                            
                            double score = CalculateMatchScore(templateData, screenshotPixels, screenshotW, x, y);
                            refinedPositions++;
                            
                            // Refinement updates only the best; secondBestScore stays as the
                            // parallel pass left it.
                            if (score > bestScore)
                            {
                                bestScore = score;
                                bestX = x;
                                bestY = y;
                                
                                // Early exit if perfect match found
                                if (bestScore >= 0.9999)
                                {
                                    Console.WriteLine($"[Vision] Perfect match found at ({bestX},{bestY}) with score={bestScore:F4}");
                                    break;
                                }
                            }
                        }
                    }
                    
                    searchSw.Stop();
                    Console.WriteLine($"[Vision] Phase 2: checked {refinedPositions} positions in {searchSw.ElapsedMilliseconds}ms, refined to ({bestX},{bestY}) with score={bestScore:F4}");
                }
                
                // For example, a best of 0.97 with a runner-up of 0.96 gives a gap of 0.01 and is
                // rejected even at minConfidence 0.9, while a runner-up of 0.90 gives 0.07 and
                // passes.
                double gap = bestScore - secondBestScore;
                Console.WriteLine($"[Vision] Best gap: {gap:F4} (best={bestScore:F4}, second={secondBestScore:F4})");
                
                // A score above threshold is still rejected if another position clear of it scores
                // within 0.015, because the hit would be ambiguous.
                if (bestScore >= minConfidence && bestX >= 0 && bestY >= 0 && gap >= 0.015)
                {
                    Console.WriteLine($"[Vision] SUCCESS: Found match at ({bestX},{bestY}) with confidence={bestScore:F4}");
                    return (new Position { x = bestX, y = bestY }, bestScore);
                }
                else
                {
                    Console.WriteLine($"[Vision] NOT FOUND: bestScore={bestScore:F4}, gap={gap:F4} (required {minConfidence:F4} and gap>=0.015)");
                }

                // A rejected match still returns its best score, which
                // FindBestMatchWithScaleFallback compares between the native and scaled passes.
                return (null, bestScore);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Vision] Template matching error: {ex.GetType().Name}: {ex.Message}");
                return (null, 0);
            }
        }

        /// <summary>
        /// Makes two passes over the template. The first counts pixels with alpha 10 or more to
        /// size the arrays, and the second stores each such pixel's offset and RGB in row-major
        /// order. Alpha itself is not kept, so a half-transparent pixel counts at full weight. It
        /// returns null when no pixel qualifies, which the caller checks.
        /// </summary>
        private static TemplateData BuildTemplateData(SKColor[] templatePixels, int templateW, int templateH)
        {
            int total = templateW * templateH;
            int opaqueCount = 0;

            for (int i = 0; i < total; i++)
            {
                if (templatePixels[i].Alpha >= 10)
                    opaqueCount++;
            }

            if (opaqueCount == 0)
                return null!;

            var xs = new int[opaqueCount];
            var ys = new int[opaqueCount];
            var rs = new byte[opaqueCount];
            var gs = new byte[opaqueCount];
            var bs = new byte[opaqueCount];

            int index = 0;
            for (int ty = 0; ty < templateH; ty++)
            {
                int row = ty * templateW;
                for (int tx = 0; tx < templateW; tx++)
                {
                    int idx = row + tx;
                    var c = templatePixels[idx];
                    if (c.Alpha < 10)
                        continue;

                    xs[index] = tx;
                    ys[index] = ty;
                    rs[index] = c.Red;
                    gs[index] = c.Green;
                    bs[index] = c.Blue;
                    index++;
                }
            }

            // The largest possible squared RGB error is 255² on each of three channels per opaque
            // pixel; e.g. 1000 opaque pixels give 1000 * 3 * 65025 = 195,075,000.
            long maxError = (long)opaqueCount * 3L * 255L * 255L;

            return new TemplateData
            {
                Xs = xs,
                Ys = ys,
                Rs = rs,
                Gs = gs,
                Bs = bs,
                Count = opaqueCount,
                MaxError = maxError
            };
        }

        /// <summary>
        /// Sums the squared RGB differences between each opaque template pixel and the screenshot
        /// pixel under it, then scores 1 - error / MaxError, clamped to [0, 1]. Identical pixels
        /// give 1.0, and a difference of 51 on every channel gives 51² / 255² = 0.04, so a score of
        /// 0.96. Offsets must keep the template inside the screenshot.
        /// </summary>
        private static double CalculateMatchScore(TemplateData templateData, SKColor[] screenshotPixels, int screenshotW, int offsetX, int offsetY)
        {
            long error = 0;

            for (int i = 0; i < templateData.Count; i++)
            {
                int sx = offsetX + templateData.Xs[i];
                int sy = offsetY + templateData.Ys[i];
                int sIdx = sy * screenshotW + sx;

                var sc = screenshotPixels[sIdx];

                int dr = templateData.Rs[i] - sc.Red;
                int dg = templateData.Gs[i] - sc.Green;
                int db = templateData.Bs[i] - sc.Blue;

                error += dr * dr + dg * dg + db * db;

                // Once more than 101 pixels have been summed, an error above 30% of MaxError
                // returns 0 at once; since the error only grows, the full score would have been
                // below 0.7 anyway.
                if (i > 100 && error > templateData.MaxError * 0.3)
                {
                    return 0;
                }
            }

            double normalizedError = (double)error / templateData.MaxError;
            double score = 1.0 - normalizedError;

            return Math.Max(0.0, Math.Min(1.0, score));
        }

        /// <summary>
        /// Holds the opaque template pixels as parallel arrays: entry i has offset (Xs[i], Ys[i])
        /// and color (Rs[i], Gs[i], Bs[i]), and Count is their shared length.
        /// </summary>
        private sealed class TemplateData
        {
            public int[] Xs { get; init; } = Array.Empty<int>();
            public int[] Ys { get; init; } = Array.Empty<int>();
            public byte[] Rs { get; init; } = Array.Empty<byte>();
            public byte[] Gs { get; init; } = Array.Empty<byte>();
            public byte[] Bs { get; init; } = Array.Empty<byte>();
            public int Count { get; init; }
            public long MaxError { get; init; }
        }

        /// <summary>
        /// One thread's running result in the parallel search; BestX -1 means that no position has
        /// yet scored above 0.
        /// </summary>
        private sealed class LocalBest
        {
            public double BestScore { get; set; } = 0;
            public double SecondBestScore { get; set; } = 0;
            public int BestX { get; set; } = -1;
            public int BestY { get; set; } = -1;
        }
    }
}
