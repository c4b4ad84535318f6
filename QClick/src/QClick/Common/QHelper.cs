/*
 * Packs and unpacks files: a folder is zipped and the zip AES-encrypted into another file, and the
 * reverse pair decrypts back to a zip and extracts it. Both crypto directions share the static Key
 * and IV, so a file decrypts only with the values it was encrypted with. Zipping and unzipping
 * branch on macOS into hand-written loops that write forward-slash entry names and check each
 * extracted path against the target folder. The other helpers copy files with percent progress,
 * delete files and then folders with retries, copy folder trees, total folder sizes and format
 * byte counts.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace QClick.Common
{
    public static class QHelper
    {
        // Mặc định nên dùng 32 ký tự (256-bit) và 16 ký tự (128-bit)
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_32_BYTES_LONG___");
        /// <summary>
        /// Both arrays come from UTF-8, so their length counts bytes, not characters. AES accepts
        /// only a 16, 24 or 32 byte key and a 16 byte IV, and any other length makes the aes.Key or
        /// aes.IV assignment throw. Changing either value leaves files encrypted earlier
        /// unreadable.
        /// </summary>
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("IV_PLACEHOLDER16");
        #region Lớp mã hóa
        /// <summary>
        /// Streams the whole zip through an AES encryptor into qclickPath and replaces any file
        /// already there. Aes.Create defaults to CBC with PKCS7 padding, which always adds 1 to 16
        /// bytes, so the output is the input rounded up to the next multiple of 16. A 100-byte zip
        /// gives 112 bytes, and a 96-byte zip also gives 112.
        /// </summary>
        public static void EncryptZipToQClick(string zipPath, string qclickPath)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                // The using blocks dispose innermost first, so cryptoStream writes its final
                // padded block into qclickStream before that file closes; without it the last
                // block would be missing.
                using (FileStream fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read))
                using (FileStream qclickStream = new FileStream(qclickPath, FileMode.Create, FileAccess.Write))
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                using (CryptoStream cryptoStream = new CryptoStream(qclickStream, encryptor, CryptoStreamMode.Write))
                {
                    byte[] buffer = new byte[65536]; // Buffer 64KB
                    int bytesRead;

                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        cryptoStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
            Console.WriteLine("Thành công: Đã tạo file " + qclickPath);
        }

        /// <summary>
        /// Reverses EncryptZipToQClick with the same Key and IV. zipPath is created empty before
        /// the first read, so a file encrypted with other values, or cut short, can throw a
        /// CryptographicException from the padding check after part of the output is already
        /// written.
        /// </summary>
        public static void DecryptQClickToZip(string qclickPath, string zipPath)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;

                using (FileStream qclickStream = new FileStream(qclickPath, FileMode.Open, FileAccess.Read))
                using (FileStream zipStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (CryptoStream cryptoStream = new CryptoStream(qclickStream, decryptor, CryptoStreamMode.Read))
                {
                    byte[] buffer = new byte[65536]; // Buffer 64KB
                    int bytesRead;

                    while ((bytesRead = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        zipStream.Write(buffer, 0, bytesRead);
                    }
                }
            }
            Console.WriteLine("Thành công: Đã khôi phục file " + zipPath);
        }
        #endregion
        #region Lớp nén zip và giải nén
        /// <summary>
        /// Compresses the files under sourcePathZip into a new archive at pathZip, with entry names
        /// relative to that folder, so src/img/a.png becomes img/a.png. A missing source folder is
        /// created first, which gives an empty archive instead of an exception.
        /// </summary>
        public static void MakeZipFile(string sourcePathZip, string pathZip)
        {
            if (!Directory.Exists(sourcePathZip))
            {
                Directory.CreateDirectory(sourcePathZip);
            }
            // The old archive must go first, because both CreateFromDirectory and ZipFile.Open in
            // Create mode throw when the destination exists.
            if (File.Exists(pathZip))
            {
                File.Delete(pathZip);
            }
            // Check if macOS to use special handling
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                // On macOS, manually create the ZIP with proper path handling
                using (var archive = ZipFile.Open(pathZip, ZipArchiveMode.Create, System.Text.Encoding.UTF8))
                {
                    // Only files are enumerated, so in this branch a subfolder with no files gets
                    // no entry.
                    var files = Directory.GetFiles(sourcePathZip, "*", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        // Get relative path from source directory
                        var relativePath = Path.GetRelativePath(sourcePathZip, file);
                        
                        // Normalize path separators for ZIP (always use forward slash)
                        var entryName = relativePath.Replace("\\", "/");
                        
                        // Create entry with normalized path
                        archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
                    }
                }
            }
            else
            {
                // Windows and Linux: Use standard method
                ZipFile.CreateFromDirectory(sourcePathZip, pathZip, CompressionLevel.Optimal, false);
            }
        }

        /// <summary>
        /// Extracts into pathToUnZip, creating the folder if needed and overwriting existing files
        /// in both branches. On macOS the first entry that fails is logged and rethrown, which ends
        /// extraction and leaves the entries written before it on disk.
        /// </summary>
        public static void UnZipFile(string pathToZip, string pathToUnZip)
        {
            // Create destination directory if it doesn't exist
            if (!Directory.Exists(pathToUnZip))
            {
                Directory.CreateDirectory(pathToUnZip);
            }
            
            // Check if macOS to use special handling
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                // On macOS, manually extract to avoid path separator issues
                try
                {
                    using (var archive = ZipFile.Open(pathToZip, ZipArchiveMode.Read, System.Text.Encoding.UTF8))
                    {
                        Console.WriteLine($"[macOS UnZip] Total entries: {archive.Entries.Count}");
                        
                        // The trailing separator makes the prefix test exact; without it, a base
                        // of /tmp/out would also accept /tmp/out2/x.png.
                        var basePath = Path.GetFullPath(pathToUnZip);
                        if (!Path.EndsInDirectorySeparator(basePath))
                        {
                            basePath += Path.DirectorySeparatorChar;
                        }
                        
                        foreach (var entry in archive.Entries)
                        {
                            try
                            {
                                // Directory entries: create the folder only
                                if (string.IsNullOrEmpty(entry.Name))
                                {
                                    var dirPath = GetPathInsideDirectory(basePath, entry.FullName.Replace("\\", "/"));
                                    Directory.CreateDirectory(dirPath);
                                    continue;
                                }
                                
                                // Normalize path separator to forward slash for macOS
                                var entryPath = entry.FullName.Replace("\\", "/");
                                var destinationPath = GetPathInsideDirectory(basePath, entryPath);
                                
                                // Get directory path and create if needed
                                var destinationDir = Path.GetDirectoryName(destinationPath);
                                if (!string.IsNullOrEmpty(destinationDir) && !Directory.Exists(destinationDir))
                                {
                                    Directory.CreateDirectory(destinationDir);
                                }
                                
                                // Extract the file
                                entry.ExtractToFile(destinationPath, overwrite: true);
                            }
                            catch (Exception entryEx)
                            {
                                Console.WriteLine($"[macOS UnZip] Error extracting entry '{entry.FullName}': {entryEx.Message}");
                                throw;
                            }
                        }
                        Console.WriteLine("[macOS UnZip] Extraction completed successfully");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[macOS UnZip] Critical error: {ex.Message}");
                    Console.WriteLine($"[macOS UnZip] StackTrace: {ex.StackTrace}");
                    throw;
                }
            }
            else
            {
                // Windows and Linux: Use standard extraction
                ZipFile.ExtractToDirectory(pathToZip, pathToUnZip, overwriteFiles: true);
            }
        }

        /// <summary>
        /// GetFullPath collapses .. segments, so a base of /tmp/out/ with the entry ../etc/x gives
        /// /tmp/etc/x, which fails the ordinal prefix test and throws. A rooted entry such as
        /// /etc/x fails too, because Path.Combine returns it unchanged. baseFullPath must already
        /// be a full path ending in a separator.
        /// </summary>
        private static string GetPathInsideDirectory(string baseFullPath, string entryPath)
        {
            var fullPath = Path.GetFullPath(Path.Combine(baseFullPath, entryPath));
            if (!fullPath.StartsWith(baseFullPath, StringComparison.Ordinal))
            {
                throw new IOException($"Entry '{entryPath}' is outside the target directory.");
            }
            return fullPath;
        }
        #endregion

        #region Lớp xử lý file và foder
        /// <summary>
        /// Copies in 1 MB chunks, replacing any existing destFile, and reports the cumulative
        /// percentage after each chunk. For a 2.5 MB file whose reads fill the buffer, the reports
        /// are 40, 80 and 100. Cancellation throws between chunks and leaves a partial destination
        /// file.
        /// </summary>
        public static async Task CopyFileAsync(string sourceFile, string destFile, IProgress<double> progress = null, CancellationToken ct = default)
        {
            destFile = destFile.Replace("file:", "");
            // Leading slashes go only on Windows ("/C:/a" from "file:///C:/a"); elsewhere they root the path.
            if (OperatingSystem.IsWindows())
                destFile = destFile.TrimStart('\\').TrimStart('/');
            var sourceInfo = new FileInfo(sourceFile);
            if (!sourceInfo.Exists)
                throw new FileNotFoundException("Không tìm thấy file nguồn");

            // Tạo thư mục đích nếu chưa có
            var destDir = Path.GetDirectoryName(destFile);
            if (!string.IsNullOrEmpty(destDir))
            {
                if (destDir.Contains("file:"))
                    destDir = destDir.Replace("file:", "").TrimStart('\\').TrimStart('/');
                Directory.CreateDirectory(destDir);
            }


            const int BufferSize = 1024 * 1024; // 1 MB
            byte[] buffer = new byte[BufferSize];

            long totalBytes = sourceInfo.Length;
            long totalRead = 0;

            using (var sourceStream = new FileStream(
                sourceFile,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                BufferSize,
                useAsync: true))
            using (var destStream = new FileStream(
                destFile,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None,
                BufferSize,
                useAsync: true))
            {
                int bytesRead;
                while ((bytesRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                {
                    await destStream.WriteAsync(buffer, 0, bytesRead, ct);
                    totalRead += bytesRead;

                    // An empty source gives 0/0, which is NaN in double, so no progress is
                    // reported for it.
                    if (totalBytes > 0)
                    {
                        double percent = (double)totalRead / totalBytes * 100;
                        progress?.Report(percent);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and swallows every exception inside, including a missing
        /// path, a locked file and cancellation during the loop. In those cases the task completes
        /// normally and the caller cannot tell what remains. Only a token that is already cancelled
        /// before the work starts makes the await throw.
        /// </summary>
        public static async Task SafeDeleteAsync(string path, IProgress<double> progress = null, CancellationToken ct = default)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(path))
                        return;

                    var attr = File.GetAttributes(path);
                    if (attr.HasFlag(FileAttributes.Directory))
                    {
                        DeleteDirectoryRecursive(new DirectoryInfo(path), progress, ct);
                    }
                    else
                    {
                        DeleteFileWithRetry(new FileInfo(path));
                        progress?.Report(100);
                    }
                }
                catch (Exception)
                {
                }
            }, ct);
        }

        /// <summary>
        /// Deletes every file in the tree first and reports deleted/total as a percentage, so 4
        /// files give 25, 50, 75 and 100. An empty tree reports nothing. Cancellation is checked
        /// only before each file.
        /// </summary>
        private static void DeleteDirectoryRecursive(DirectoryInfo baseDir, IProgress<double> progress, CancellationToken ct)
        {
            if (!baseDir.Exists)
                return;

            var files = baseDir.GetFiles("*", SearchOption.AllDirectories);
            int total = files.Length;
            int deleted = 0;

            foreach (var file in files)
            {
                ct.ThrowIfCancellationRequested();

                DeleteFileWithRetry(file);
                deleted++;

                if (progress != null)
                    progress.Report((double)deleted / total * 100);
            }

            // Xóa thư mục rỗng
            DeleteEmptyDirs(baseDir);
        }

        /// <summary>
        /// Tries up to three times and sleeps 200 ms after each of the first two IOExceptions. The
        /// filter lets the third IOException, and any other exception on any attempt, leave the
        /// method at once.
        /// </summary>
        private static void DeleteFileWithRetry(FileInfo file)
        {
            const int MaxRetry = 3;
            for (int attempt = 0; attempt < MaxRetry; attempt++)
            {
                try
                {
                    // FileInfo.Delete fails on a read-only file on Windows, so the flag is cleared
                    // first.
                    if (file.IsReadOnly)
                        file.IsReadOnly = false;

                    file.Delete();
                    return;
                }
                catch (IOException) when (attempt < MaxRetry - 1)
                {
                    Thread.Sleep(200);
                }
            }

            // Lần cuối nếu still fail: gọi Delete nhưng không retry nữa
            file.Delete();
        }

        /// <summary>
        /// Removes folders bottom-up and then dir itself, base folder included. Delete(true) is
        /// recursive, so a file added after the file pass is removed too, without retries.
        /// </summary>
        private static void DeleteEmptyDirs(DirectoryInfo dir)
        {
            foreach (var sub in dir.GetDirectories())
                DeleteEmptyDirs(sub);

            dir.Delete(true);
        }

        /// <summary>
        /// Overwrites files of the same name and leaves extra destination files in place. Only
        /// top-level files are reported; subfolders are copied by CopyDirectorySync without
        /// reports, and there is no cancellation.
        /// </summary>
        public static async Task CopyDirectoryAsync(string sourceDir, string destDir, IProgress<string> progress = null)
        {
            await Task.Run(() =>
            {
                var dir = new DirectoryInfo(sourceDir);
                if (!dir.Exists)
                    throw new DirectoryNotFoundException("Nguồn không tồn tại: " + sourceDir);

                Directory.CreateDirectory(destDir);

                // Copy file
                foreach (var file in dir.GetFiles())
                {
                    string destFilePath = Path.Combine(destDir, file.Name);
                    file.CopyTo(destFilePath, true);
                    progress?.Report("Đang copy: " + file.Name);
                }

                // Copy thư mục con
                foreach (var subDir in dir.GetDirectories())
                {
                    string destSubDir = Path.Combine(destDir, subDir.Name);
                    CopyDirectorySync(subDir.FullName, destSubDir);
                }
            });
        }

        static void CopyDirectorySync(string source, string dest)
        {
            Directory.CreateDirectory(dest);

            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);

            foreach (string dir in Directory.GetDirectories(source))
                CopyDirectorySync(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }

        /// <summary>
        /// A missing folder and any exception both return 0, so 0 does not tell an empty folder
        /// from a failed scan.
        /// </summary>
        public static async Task<long> GetDirectorySizeAsync(string folderPath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var dirInfo = new DirectoryInfo(folderPath);
                    if (!dirInfo.Exists)
                        return 0L;

                    // Subfolders that cannot be read are skipped (IgnoreInaccessible is on by default);
                    // hidden and system files still count.
                    return dirInfo
                        .EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = 0 })
                        .Sum(fi => fi.Length);
                }
                catch (UnauthorizedAccessException)
                {
                    // Bỏ qua folder không đủ quyền
                    return 0L;
                }
                catch (Exception)
                {
                    return 0L;
                }
            });
        }


        /// <summary>
        /// Divides by 1024 while the value is at least 1024, up to TB. For 1,572,864 bytes, the
        /// first step gives 1536 and the second gives 1.5 with order 2, so the result is 1.5 MB.
        /// Values under 1024, negatives included, stay in B. The decimal separator follows the
        /// current culture.
        /// </summary>
        public static string FormatBytes(this long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            double len = bytes;
            int order = 0;

            while (order < sizes.Length - 1 && bytes >= 1024)
            {
                order++;
                len = bytes / 1024d;
                bytes /= 1024;
            }

            return $"{len:0.##} {sizes[order]}";
        }
        #endregion
    }
}
