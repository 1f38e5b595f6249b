using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text.Json;
using VelraNo.ApiClient.Models;
using VelraNo.Models.Api;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ApiClient;

/// <summary>
/// Sends requests to the account/package API (<see cref="AppSettings.ApiBaseUrl"/>), adding the
/// system information every request carries and the session token.
/// </summary>
public class ApiRequestManager
{
    public static ApiRequestManager Shared { get; } = new();

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// GET <paramref name="path"/> with the system information and <paramref name="additionalParams"/> as query.
    /// </summary>
    /// <param name="retry">try once more when the request fails to reach the server</param>
    /// <param name="credential">the session to authenticate with; the current one when null</param>
    public async Task<ApiResponse<T>> RequestWithSystemInfoAsync<T>(string path, Dictionary<string, string>? additionalParams = null,
        bool retry = false, AuthCredential? credential = null) where T : class, IDecodableData
    {
        var query = new Dictionary<string, string>
        {
            ["uid"] = AppSettings.Instance.Uid,
            ["os"] = RuntimeInformation.OSDescription,
            ["arch"] = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant(),
            ["version"] = typeof(ApiRequestManager).Assembly.GetName().Version?.ToString() ?? string.Empty,
        };
        foreach (var (key, value) in additionalParams ?? new()) query[key] = value;

        var url = BuildUrl(path);
        url += (url.Contains('?') ? "&" : "?") + string.Join("&", query.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value ?? string.Empty)}"));
        var token = (credential ?? AuthSession.Capture()).Token;

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrEmpty(token)) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using var response = await Http.SendAsync(request);
                var body = await response.Content.ReadAsStringAsync();
                ApiResponse<T>? result = null;
                try { result = JsonSerializer.Deserialize<ApiResponse<T>>(body); }
                catch (JsonException) { }
                result ??= new ApiResponse<T> { StatusCode = (int)response.StatusCode, Message = response.ReasonPhrase ?? string.Empty };
                if (!response.IsSuccessStatusCode) result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (HttpRequestException ex) when (retry && attempt == 0)
            {
                DebugLog.Log("API request failed, retrying: " + ex.Message, "ApiRequestManager");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                DebugLog.Log("API request failed: " + ex.Message, "ApiRequestManager");
                return new ApiResponse<T> { StatusCode = -1, Message = ex.Message, Error = ex };
            }
        }
    }

    /// <summary>
    /// Telemetry ping (GET ping): <paramref name="action"/> is the step or event, or the address whose reachability is checked.
    /// </summary>
    public Task<ApiResponse<PingModel>> PingAsync(string action) =>
        RequestWithSystemInfoAsync<PingModel>("ping", new Dictionary<string, string> { ["action"] = action });

    private static string BuildUrl(string path)
    {
        if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase)) return path;
        var baseUrl = AppSettings.ApiBaseUrl.TrimEnd('/');
        // paths given from the site root ("/api/v1/…") replace the API's own prefix
        if (path.StartsWith("/api/", StringComparison.Ordinal)) baseUrl = baseUrl[..^"/api/v1".Length];
        return baseUrl + "/" + path.TrimStart('/');
    }
}
