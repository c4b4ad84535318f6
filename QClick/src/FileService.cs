using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

/// <summary>
/// Streams a URL to a file, or a file to a URL, without buffering the whole body in memory.
/// </summary>
public class FileService
{
    private readonly HttpClient _httpClient = new HttpClient();

    public async Task<bool> DownloadFileAsync(string fileUrl, string destinationPath, string? token = null)
    {
        try
        {
            // The token, when given, goes with this request only, not on the shared client, so no
            // later download carries it.
            using var request = new HttpRequestMessage(HttpMethod.Get, fileUrl);
            if (!string.IsNullOrEmpty(token))
            {
                // Gắn cái "chìa khóa" vào thùng thư
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("Bearer", token);
            }
            // ResponseHeadersRead returns as soon as headers arrive, so the body is copied as a
            // stream below.
            using (var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                using (var streamToReadFrom = await response.Content.ReadAsStreamAsync())
                using (var streamToWriteTo = File.Open(destinationPath, FileMode.Create))
                {
                    await streamToReadFrom.CopyToAsync(streamToWriteTo);
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lỗi tải file: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// PUTs the file's bytes to the URL; the token, when given, goes with this request only.
    /// </summary>
    public async Task<bool> UploadFileAsync(string fileUrl, string sourcePath, string? token = null)
    {
        try
        {
            using (var streamToReadFrom = File.OpenRead(sourcePath))
            using (var request = new HttpRequestMessage(HttpMethod.Put, fileUrl) { Content = new StreamContent(streamToReadFrom) })
            {
                if (!string.IsNullOrEmpty(token))
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using (var response = await _httpClient.SendAsync(request))
                {
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Upload failed: {ex.Message}");
            return false;
        }
    }
}
