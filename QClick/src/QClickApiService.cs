/*
 * Wraps one HttpClient, fixed to a base address at construction, with typed calls to the backend's
 * api/home endpoints. Most public methods only pick an endpoint and a result type, then delegate
 * to GetAsync, PostJson or DeleteJson. Those helpers read GlobalUserData.BearerToken at send time,
 * attach it when present, send the request and deserialize a successful response. Any non-success
 * status or exception becomes the type's default: null for DTOs, false for bool. Callers therefore
 * cannot tell a failed call from an empty result. ClientGetAsync and ClientPostJson instead take
 * an absolute URL and an explicit token and return the raw response body.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using QClick.Common;
using QClick.Globals;
using QClick.Models;
using Newtonsoft.Json;
using System.Text;

public class QClickApiService
{
    private readonly HttpClient _httpClient;

    /// <summary>
    /// baseUrl must be an absolute URI, because new Uri throws UriFormatException here at
    /// construction otherwise.
    /// </summary>
    public QClickApiService(string baseUrl)
    {
        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(baseUrl)
        };
    }


    // Fetch QScript
    public async Task<FetchQScriptDataDto?> GetQScriptAsync(string referenceId)
    {
        try
        {
            // Same flow as GetAsync, written inline. The token is read on each call, so a login
            // after construction still applies, and any failure, including unreadable JSON,
            // returns null.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/home/qscript?reference_id={referenceId}");

            if (!string.IsNullOrEmpty(GlobalUserData.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GlobalUserData.BearerToken);
            }

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<FetchQScriptDataDto>();
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // Fetch History
    public async Task<FetchHistoryDataDto?> GetHistoryAsync(string history_reference_id)
    {
        // As in the other wrappers, failure yields null rather than an exception.
        return await GetAsync<FetchHistoryDataDto>($"api/home/history?history_reference_id={history_reference_id}");
    }

    // Delete History
    public async Task<bool> DeleteHistoryAsync(object command)
    {
        // With bool as the result, a failed request comes back as false, the same as a server that
        // answers false.
        return await DeleteJson<bool>(command, "api/home/history");
    }

    // Cancel task on cloud
    public async Task<bool> CancelTaskOnCloud(object command)
    {
        return await PostJson<bool>(command, "api/home/cancel-task-oncloud");
    }

    // Update or Insert History
    public async Task<UpSertHistoryDto?> UpsertHistoryAsync(object command)
    {
        return await PostJson<UpSertHistoryDto>(command, "api/home/upsert-history");
    }

    // Sned email to himself
    public async Task<SendEmailToMySelfDto?> SendEmailAsync(object command)
    {
        return await PostJson<SendEmailToMySelfDto>(command, "api/home/email-to-myself");
    }

    // Delete QScript
    public async Task<bool> DeleteQScriptAsync(object command)
    {
        return await DeleteJson<bool>(command, $"api/home/qscript");
    }

    // Update QScript ExecuteTime
    public async Task<bool> UpdateScriptExecuteTimeAsync(string referenceId)
    {
        // Builds the body here, so the server receives a JSON object with the single property
        // reference_id.
        return await PostJson<bool>(new { reference_id = referenceId }, "api/home/update-script-execute-time");
    }

    // Update or insert QScript
    public async Task<UpSertQScriptDto?> UpsertQScriptAsync(object command)
    {
        // Same path as DeleteQScriptAsync; only the HTTP method, POST here, selects upsert rather
        // than delete.
        return await PostJson<UpSertQScriptDto>(command, "api/home/qscript");
    }

    // Public call to api for execute on cloud
    public async Task<CreateUserTaskDto?> ExecQScriptOnCloud(object command)
    {
        return await PostJson<CreateUserTaskDto>(command, "api/home/user-request-run-task-oncloud");
    }



    /// <summary>
    /// Public call to api to get task status - user desktop client
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public async Task<GetUserTaskDto?> UserFetchTaskStatus(object command)
    {
        return await PostJson<GetUserTaskDto>(command, "api/home/user-fetch-task-status");
    }

    /// <summary>
    /// Private bot call to api to get task - usign cloud bot devices
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public async Task<BotFetchTaskDto?> BotFetchTask(object command)
    {
        return await PostJson<BotFetchTaskDto>(command, "api/home/bot-fetch-task");
    }

    /// <summary>
    /// Bot status for task
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    public async Task<bool> BotUpdateTaskStatus(object command)
    {
        return await PostJson<bool>(command, "api/home/bot-update-task-status");
    }

    /// <summary>
    /// The endpoint is relative to BaseAddress. The response is parsed by System.Text.Json through
    /// ReadFromJsonAsync, while PostJson and DeleteJson write their bodies with Newtonsoft.
    /// </summary>
    public async Task<T?> GetAsync<T>(string endpoint)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, endpoint);

            // Add Bearer token to the request headers if available
            if (!string.IsNullOrEmpty(GlobalUserData.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GlobalUserData.BearerToken);
            }

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            // A non-success status returns default without reading the body or logging anything.
            return default;
        }
        catch (Exception)
        {
            return default;
        }
    }

    /// <summary>
    /// Unlike GetAsync, failures are written both to the console and through
    /// ResourceFileHelper.AppendLogsAsync, tagged with the endpoint, before default is returned.
    /// </summary>
    public async Task<T?> PostJson<T>(object command, string endpoint)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);


            // Add Bearer token to the request headers if available
            if (!string.IsNullOrEmpty(GlobalUserData.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GlobalUserData.BearerToken);
            }

            var jsonContent = new StringContent(JsonConvert.SerializeObject(command, new JsonSerializerSettings
            {
                StringEscapeHandling = StringEscapeHandling.Default // Prevent Unicode escape sequences
            }), Encoding.UTF8, "application/json"); // Use JsonConvert for serialization

            request.Content = jsonContent;

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            else
            {
                // Log response content for debugging
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"Server Error (500): {responseContent}");
                await ResourceFileHelper.AppendLogsAsync($"endpoint:{endpoint}| Server Error (500): {responseContent}");
            }
            return default;
        }
        catch (Exception ex)
        {
            // If AppendLogsAsync itself throws here, that exception leaves this method instead of
            // becoming default.
            await ResourceFileHelper.AppendLogsAsync($"Exception endpoint:{endpoint}| Server Error (500): {ex.Message}");
            Console.WriteLine($"Exception: {ex.Message}");
            return default;
        }
    }

    /// <summary>
    /// Sends a JSON body with a DELETE request, serialized with Newtonsoft's default settings.
    /// Failures are written to the console only, not to the log file.
    /// </summary>
    public async Task<T?> DeleteJson<T>(object command, string endpoint)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, endpoint);

            // Add Bearer token to the request headers if available
            if (!string.IsNullOrEmpty(GlobalUserData.BearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", GlobalUserData.BearerToken);
            }

            var jsonContent = new StringContent(JsonConvert.SerializeObject(command), Encoding.UTF8, "application/json"); // Use JsonConvert for serialization
            request.Content = jsonContent;

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<T>();
            }
            else
            {
                // Log response content for debugging
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"Server Error (500): {responseContent}");
            }
            return default;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception: {ex.Message}");
            return default;
        }
    }

    /// <summary>
    /// endpoint must be absolute. new Uri throws for a relative path, and the catch turns that into
    /// null. An absolute URI bypasses BaseAddress, and the token comes from the caller rather than
    /// GlobalUserData.
    /// </summary>
    public async Task<string?> ClientGetAsync<T>(string bearerToken, string endpoint)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(endpoint));

            // Add Bearer token to the request headers if available
            if (!string.IsNullOrEmpty(bearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                // Returns the raw body text and leaves any parsing to the caller.
                return await response.Content.ReadAsStringAsync();
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public async Task<string?> ClientPostJson<T>(string jsonPayload, string endpoint, string? bearerToken)
    {
        try
        {
            // jsonPayload is sent verbatim, so it must already be serialized JSON. A null or empty
            // bearerToken sends no Authorization header.
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(endpoint));

            // Add Bearer token to the request headers if available
            if (!string.IsNullOrEmpty(bearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            var jsonContent = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            request.Content = jsonContent;

            var response = await _httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            else
            {
                // Log response content for debugging
                var responseContent = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"Server Error (500): {responseContent}");
                await ResourceFileHelper.AppendLogsAsync($"endpoint:{endpoint}| Server Error (500): {responseContent}");

            }
            return null;
        }
        catch (Exception ex)
        {
            await ResourceFileHelper.AppendLogsAsync($"Exception endpoint:{endpoint}| Server Error (500): {ex.Message}");
            Console.WriteLine($"Exception: {ex.Message}");
            return null;
        }
    }
}
