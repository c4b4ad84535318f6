using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Text.Json;
using SukiUI.Models;

/// <summary>
/// Reads and writes the saved login and UI preferences as AES-encrypted JSON in a single file.
/// </summary>
public static class CredentialStorage
{
    // Khóa (Phải dài ít nhất 16 ký tự - Kích thước tương ứng 128 bit, 192 bit, 256 bit)
    private static readonly byte[] Key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_");
    /// <summary>
    /// Key and IV come from fixed strings, so every save produces the same ciphertext for the same
    /// JSON.
    /// </summary>
    private static readonly byte[] IV = Encoding.UTF8.GetBytes("PLACEHOLDER_IV16"); // IV phải đúng 16 bytes

    // Đường dẫn lưu file: AppData/Roaming/ValriVelServer/user.dat
    private static string GetFilePath()
    {
        // This folder name differs from the one used by AppPaths, so credentials live apart from
        // the other settings.
        string folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ValriVelServer"
        );

        if (!Directory.Exists(folder))
            Directory.CreateDirectory(folder);

        return Path.Combine(folder, "user.dat");
    }

    // --- Hàm lưu ---
    public static void SaveCredentials(
        string username,
        string password,
        string lang,
        SukiColorTheme SukiColorTheme,
        string ThemeVariant,
        bool saveHistory = true
    )
    {
        // Any failure is only logged, so callers cannot tell whether the save happened.
        try
        {
            // 1. Chuyển Object thành Chuỗi JSON
            string jsonString = JsonSerializer.Serialize(
                new UserCredentials
                {
                    Username = username,
                    Password = password,
                    lang = lang,
                    SukiColorThemeQ = SukiColorTheme,
                    ThemeVariantQ = ThemeVariant,
                    SaveHistory = saveHistory,
                }
            );

            // 2. Khởi tạo Aes và CryptoStream để Mã hoá ngay khi ghi
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // 3. Ghi vào file thông qua dòng chảy dữ liệu
                using (FileStream fs = new FileStream(GetFilePath(), FileMode.Create))
                using (CryptoStream cs = new CryptoStream(fs, encryptor, CryptoStreamMode.Write))
                using (StreamWriter sw = new StreamWriter(cs))
                {
                    // Leaving the using blocks disposes the CryptoStream, which writes the final
                    // padded block; the file is unreadable if that is skipped.
                    sw.AutoFlush = true;
                    sw.Write(jsonString);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lỗi lưu file: {ex.Message}");
        }
    }

    // --- Hàm Đọc ---
    public static UserCredentials? LoadCredentials()
    {
        string path = GetFilePath();
        if (!File.Exists(path))
            return null;

        // A file that fails to decrypt or parse is deleted and treated as if no login was saved.
        try
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Đọc và giải mã trực tiếp
                using (FileStream fs = new FileStream(path, FileMode.Open))
                using (CryptoStream cs = new CryptoStream(fs, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    // Đọc toàn bộ dòng string đã giải mã và chuyển đổi thành Object
                    string decryptedJson = sr.ReadToEnd();
                    return JsonSerializer.Deserialize<UserCredentials>(decryptedJson);
                }
            }
        }
        catch
        {
            // Nếu file bị lỗi padding hoặc hỏng do người dùng parse/sửa bằng tay => Tự động xoá file
            File.Delete(path);
            return null;
        }
    }
}
