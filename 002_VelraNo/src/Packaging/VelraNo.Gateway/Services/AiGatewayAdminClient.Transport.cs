using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Velrano.CliKey;

namespace VelraNo.Services;

/// <summary>
/// Transport helpers of the admin client that its pieces call but none of them defines
/// (service/VelraNo.UI/…/AiGatewayAdminClient.cs, Packaging/VelraNo.Gateway/…, OP/…).
/// Failures surface as <see cref="AiGatewayAdminException"/>: connection problems as Network /
/// GatewayNotRunning, HTTP errors through ForHttp / Parse403, undecodable bodies as Decoding.
/// </summary>
public static partial class AiGatewayAdminClient
{
    private const string JsonMediaType = "application/json";

    /// <summary>The admin API speaks snake_case JSON; explicit JsonPropertyName attributes win.</summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    };

    /// <summary>A JSON string literal for hand-built bodies.</summary>
    private static string Json(string? value) => JsonSerializer.Serialize(value ?? string.Empty);

    /// <summary>GET <paramref name="path"/>; the answer must decode to a <typeparamref name="T"/>.</summary>
    private static async Task<T> GetRequiredAsync<T>(string path)
    {
        using var request = await CreateRequestAsync(HttpMethod.Get, path);
        using var response = await SendCheckedAsync(request, path, licenseErrors: false);
        return await ReadRequiredAsync<T>(response);
    }

    /// <summary>
    /// POST a JSON body (an object, or an already serialized JSON string). With a lease the request is an
    /// expansion and goes through the write gate (login, gateway version, VIP endpoints). Without one it is
    /// one of the client's own non-expanding writes (licence-session rotation, request cleanup, budget reset)
    /// and is sent as a contraction, which the gate does not restrict.
    /// </summary>
    private static async Task<T> PostJsonAsync<T>(string path, object? body, AiGatewayWriteGate.Lease? lease = null)
    {
        var direction = lease is null ? AiGatewayRequestDirection.Shrink : AiGatewayRequestDirection.Expand;
        using var request = await CreateRequestAsync(HttpMethod.Post, path, direction, lease);
        string json = body as string ?? JsonSerializer.Serialize(body ?? new { }, JsonOpts);
        request.Content = new StringContent(json, Encoding.UTF8, JsonMediaType);
        using var response = await SendCheckedAsync(request, path, licenseErrors: false);
        return await ReadRequiredAsync<T>(response);
    }

    /// <summary>
    /// POST a licence body. Always an expansion: the write gate needs the lease of a current signed-in
    /// session and a gateway at the minimum version. Licence refusals (nonce, fence, signature, expiry)
    /// come back as their own <see cref="AiGatewayAdminErrorKind"/>; the caller owns the response.
    /// </summary>
    private static async Task<HttpResponseMessage> PostBodySignedAsync(string path, string body, AiGatewayWriteGate.Lease? lease)
    {
        using var request = await CreateRequestAsync(HttpMethod.Post, path, AiGatewayRequestDirection.Expand, lease);
        request.Content = new StringContent(body, Encoding.UTF8, JsonMediaType);
        return await SendCheckedAsync(request, path, licenseErrors: true);
    }

    private static async Task<HttpResponseMessage> SendCheckedAsync(HttpRequestMessage request, string path, bool licenseErrors)
    {
        HttpResponseMessage response;
        string text;
        try
        {
            response = await SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                return response;
            }
            text = await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            throw AiGatewayAdminException.Network(ex);
        }

        int status = (int)response.StatusCode;
        response.Dispose();
        if (status == 403)
        {
            throw AiGatewayAdminException.Parse403(text);
        }
        if (licenseErrors && status is 400 or 401 or 409)
        {
            throw AiGatewayAdminException.ParseLicenseError(status, text)
                ?? AiGatewayAdminException.ForHttp(status, path, text);
        }
        throw AiGatewayAdminException.ForHttp(status, path, text);
    }

    private static async Task<T> ReadRequiredAsync<T>(HttpResponseMessage response)
    {
        string text;
        try
        {
            text = await response.Content.ReadAsStringAsync();
        }
        catch (Exception ex)
        {
            throw AiGatewayAdminException.Network(ex);
        }

        try
        {
            T? result = JsonSerializer.Deserialize<T>(text, JsonOpts);
            return result ?? throw new JsonException("The admin API answered with an empty body.");
        }
        catch (JsonException ex)
        {
            throw AiGatewayAdminException.Decoding(ex);
        }
    }

    // ---- helpers the service piece calls ----

    /// <summary>Decodes a successful answer; an empty body reads as null.</summary>
    private static async Task<T?> ReadJsonAsync<T>(HttpResponseMessage response)
    {
        string text = await response.Content.ReadAsStringAsync();
        if (string.IsNullOrWhiteSpace(text)) return default;
        try { return JsonSerializer.Deserialize<T>(text, JsonOpts); }
        catch (JsonException ex) { throw AiGatewayAdminException.Decoding(ex); }
    }

    /// <summary>The error body of a failed answer, for <see cref="AiGatewayAdminException"/>(status, body).</summary>
    private static async Task<string> ReadAdminError(HttpResponseMessage response)
    {
        try { return await response.Content.ReadAsStringAsync(); }
        catch (Exception ex) { return ex.Message; }
    }

    /// <summary>
    /// A key-management write: an expansion under the caller's lease. The credential says how the change is
    /// authorised: by the signed-in account (Cloud, its token goes along in the body) or by the admin token alone.
    /// </summary>
    private static async Task<(HttpRequestMessage, PersistedCliKeyCredential)> BuildTokenManagementMessageAsync(
        HttpMethod method, string path, AiGatewayWriteGate.Lease lease)
    {
        var message = await CreateRequestAsync(method, path, AiGatewayRequestDirection.Expand, lease);
        var token = lease.Credential.Token;
        var credential = string.IsNullOrEmpty(token)
            ? new PersistedCliKeyCredential(PersistedCliKeySource.Local, null)
            : new PersistedCliKeyCredential(PersistedCliKeySource.Cloud, token);
        return (message, credential);
    }

    // ---- helpers the Packaging piece calls ----

    private static async Task<List<T>> GetListAsync<T>(string path)
        => await GetRequiredAsync<List<T>>(path);

    /// <summary>GET that may find nothing: 404/204 read as null.</summary>
    private static async Task<T?> GetOptionalAsync<T>(string path) where T : class
    {
        using var request = await CreateRequestAsync(HttpMethod.Get, path);
        HttpResponseMessage response;
        try { response = await SendAsync(request); }
        catch (Exception ex) { throw AiGatewayAdminException.Network(ex); }
        using (response)
        {
            if (response.StatusCode is System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.NoContent) return null;
            if (!response.IsSuccessStatusCode)
                throw AiGatewayAdminException.ForHttp((int)response.StatusCode, path, await ReadAdminError(response));
            return await ReadJsonAsync<T>(response);
        }
    }

    private static async Task<string> GetTextAsync(string path)
    {
        using var request = await CreateRequestAsync(HttpMethod.Get, path);
        using var response = await SendCheckedAsync(request, path, licenseErrors: false);
        return await response.Content.ReadAsStringAsync();
    }

    private static Task<T> PutJsonAsync<T>(string path, object? body, AiGatewayWriteGate.Lease? lease)
        => SendBodyAsync<T>(HttpMethod.Put, path, body, lease);

    private static Task<T> PatchJsonAsync<T>(string path, object? body, AiGatewayWriteGate.Lease? lease)
        => SendBodyAsync<T>(HttpMethod.Patch, path, body, lease);

    /// <summary>POST of an already serialized JSON body (always under a lease).</summary>
    private static Task<T> PostBodyAsync<T>(string path, string body, AiGatewayWriteGate.Lease? lease)
        => PostJsonAsync<T>(path, body, lease);

    private static async Task DeleteAsync(string path)
    {
        using var request = await CreateRequestAsync(HttpMethod.Delete, path);
        using var _ = await SendCheckedAsync(request, path, licenseErrors: false);
    }

    /// <summary>PUT/PATCH: the write gate derives the direction from the method and path.</summary>
    private static async Task<T> SendBodyAsync<T>(HttpMethod method, string path, object? body, AiGatewayWriteGate.Lease? lease)
    {
        using var request = await CreateRequestAsync(method, path, null, lease);
        request.Content = new StringContent(body as string ?? JsonSerializer.Serialize(body ?? new { }, JsonOpts), Encoding.UTF8, JsonMediaType);
        using var response = await SendCheckedAsync(request, path, licenseErrors: false);
        return await ReadRequiredAsync<T>(response);
    }

    private static void AppendIfNotBlank(ref string query, string key, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        query += (query.Length == 0 ? "" : "&") + key + "=" + Uri.EscapeDataString(value.Trim());
    }

    private static void AppendIfNotBlank(List<string> values, string key, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value)) values.Add(key + "=" + Uri.EscapeDataString(value.Trim()));
    }

    // ---- helpers the OP piece calls ----

    /// <summary>Sends a request with an optional JSON body and reads the answer (null when empty).</summary>
    private static async Task<T?> SendJsonAsync<T>(HttpMethod method, string path, object? body,
        AiGatewayRequestDirection? direction, AiGatewayWriteGate.Lease? lease)
    {
        using var response = await SendAsync(method, path, body, direction, lease);
        return await ReadJsonAsync<T>(response);
    }

    private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? body,
        AiGatewayRequestDirection? direction, AiGatewayWriteGate.Lease? lease = null)
    {
        using var request = await CreateRequestAsync(method, path, direction, lease);
        if (body is not null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, JsonOpts), Encoding.UTF8, JsonMediaType);
        return await SendCheckedAsync(request, path, licenseErrors: false);
    }
}
