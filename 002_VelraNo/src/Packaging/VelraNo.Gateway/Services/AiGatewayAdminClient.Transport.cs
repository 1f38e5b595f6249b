using System.Net.Http;
using System.Text;
using System.Text.Json;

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

    /// <summary>The shared HTTP client under the service piece's name (the OP piece calls it httpClient).</summary>
    private static HttpClient mxe => httpClient;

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
}
