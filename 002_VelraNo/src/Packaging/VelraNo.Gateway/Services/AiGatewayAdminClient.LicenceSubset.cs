using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

// The members of the admin client that the licence code in the build calls (AiGatewayLicensePusher,
// AiGatewayLicenseFence, AiGatewayLicenseTransport, AiGatewayWriteGate), taken from the three pieces the
// client is built from while those files are not in the build yet (their other members need most of the
// AI gateway models). Each block names the file it comes from. When those files join the build, leave
// this file out; the two mends marked "mend" below then go into the service piece.
public static partial class AiGatewayAdminClient
{
    // ---- from service/VelraNo.UI/VelraNo.UI/Services/AI/AiGatewayAdminClient.cs ----

    private const string BaseUrl = "http://127.0.0.1:11581";

    internal static Func<HttpRequestMessage, Task<HttpResponseMessage>>? TestSendOverride;

    private static HttpClient CreateHttpClient()
    {
        var handler = new SocketsHttpHandler
        {
            ConnectTimeout = TimeSpan.FromSeconds(10),
            PooledConnectionLifetime = TimeSpan.FromMinutes(5)
        };

        return new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(15)
        };
    }

    private static Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        return TestSendOverride is null ? mxe.SendAsync(request) : TestSendOverride(request);
    }

    private static string ReadAdminToken()
    {
        try
        {
            var path = Path.Combine(AppSettings.basePath, "Server", "AIGateway", "admin.token");
            if (File.Exists(path)) return File.ReadAllText(path).Trim();
        }
        catch (Exception e) { DebugLog.Log("[AiGateway] ReadAdminToken failed: " + e.Message); }
        return "";
    }

    private static void Stamp(HttpMethod method, string path, AiGatewayRequestDirection? direction = null,
        AiGatewayWriteGate.Lease? lease = null)
    {
        var effective = direction
            ?? AiGatewayWriteGate.DirectionFor(method, path);
        if (effective != AiGatewayRequestDirection.Expand) return;
        if (!AiGatewayWriteGate.RuntimeMeetsMinimum())
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.GatewayTooOld);
        if (lease is not { } valid || !AuthSession.IsCurrent(valid.Credential))
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.LoginRequired);
        if (AiGatewayVipOnlyEndpoints.RequiresVip(method, path)
            && !AiGatewayUiSafety.IsVipGateAllowed)
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.VipRequired);
    }

    private static async Task<HttpRequestMessage> CreateRequestAsync(HttpMethod method, string path,
        AiGatewayRequestDirection? direction = null, AiGatewayWriteGate.Lease? lease = null)
    {
        // mend: an expansion first makes sure the gateway version is known (Stamp checks it).
        if ((direction ?? AiGatewayWriteGate.DirectionFor(method, path)) == AiGatewayRequestDirection.Expand)
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        var request = new HttpRequestMessage(method, BaseUrl + path);
        Stamp(method, path, direction, lease);
        // mend: the admin API takes the admin token as a Bearer token.
        var token = ReadAdminToken();
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    public static async Task<bool> HealthCheckAsync()
    {
        try
        {
            var statusReq = await CreateRequestAsync(HttpMethod.Get, "/admin/status");
            using var resp = await SendAsync(statusReq);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception e) { DebugLog.Error("[AiGateway] HealthCheck failed: " + e.Message); return false; }
    }

    // ---- from OP/VelraNo/Services/AiGatewayAdminClient.cs ----

    private static readonly HttpClient httpClient = CreateHttpClient();

    // ---- from Packaging/VelraNo.Gateway/Services/AiGatewayAdminClient.cs ----

    /// <summary>
    /// Loads the orchestrator's push-mode license state for the control-plane API.
    /// </summary>
    public static Task<AiGatewayLicense> GetLicenseAsync()
        => GetRequiredAsync<AiGatewayLicense>(AiGatewayAppPaths.AdminLicenseLegacyPath);

    /// <summary>
    /// Replaces Gateway's pushed license state (write-through semantics — the desktop app is the
    /// only caller). <paramref name="fenceId"/> tags the accepted push with the session token the
    /// desktop holds. Pass null when the session endpoint was unavailable.
    /// </summary>
    public static Task<AiGatewayLicense> SetLicenseAsync(
        AiGatewayLicensePush blob, string? fenceId = null,
        AiGatewayWriteGate.Lease? lease = null)
        => SendSignedLicenseAsync(BuildLicensePushBody(blob, fenceId), lease);

    public static Task<AiGatewayLicense> SetLicenseV4Async(
        AiGatewayLicenseV4Push blob, string? fenceId = null,
        AiGatewayWriteGate.Lease? lease = null)
        => SendSignedLicenseAsync(BuildLicensePushBody(blob, fenceId), lease);

    private static async Task<AiGatewayLicense> SendSignedLicenseAsync(
        string? body, AiGatewayWriteGate.Lease? lease)
    {
        using var response = await PostBodySignedAsync(
            AiGatewayAppPaths.AdminLicensePath, body ?? "{}", lease).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        var result = JsonSerializer.Deserialize<AiGatewayLicense>(payload,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        return result ?? new AiGatewayLicense { Status = "pushed" };
    }

    /// <summary>
    /// Pure serializer for the license POST body. Kept internal so the unit tests can pin down the
    /// contract — when <paramref name="fenceId"/> is supplied, the resulting JSON contains a
    /// top-level <c>fence_id</c> field.
    /// </summary>
    internal static string BuildLicensePushBody(AiGatewayLicensePush blob, string? fenceId)
    {
        var node = JsonSerializer.SerializeToNode(blob)?.AsObject() ?? new JsonObject();
        if (!string.IsNullOrEmpty(fenceId))
        {
            node[AiGatewayAppPaths.LicenseFenceIdKey] = fenceId;
        }
        return node.ToJsonString();
    }

    /// <summary>
    /// Pure serializer for the V4 license POST body; same envelope as V3 push.
    /// </summary>
    internal static string BuildLicensePushBody(AiGatewayLicenseV4Push blob, string? fenceId)
    {
        var node = JsonSerializer.SerializeToNode(blob)?.AsObject() ?? new JsonObject();
        if (!string.IsNullOrEmpty(fenceId))
        {
            node[AiGatewayAppPaths.LicenseFenceIdKey] = fenceId;
        }
        return node.ToJsonString();
    }

    /// <summary>
    /// Asks Gateway to mint a new fence_id for the local app session. The returned
    /// envelope is what the caller must hand back to <see cref="SetLicenseAsync"/> as its
    /// <c>fenceId</c> argument on the next license push.
    /// </summary>
    public static Task<AiGatewayFenceRotation> RotateLicenseSessionAsync(
        string fenceId, string previousFenceId)
    {
        var body = $"{{\"{AiGatewayAppPaths.LicenseFenceIdKey}\":{Json(fenceId)},\"{AiGatewayAppPaths.LicensePreviousFenceIdKey}\":{Json(previousFenceId ?? string.Empty)}}}";
        return PostJsonAsync<AiGatewayFenceRotation>(AiGatewayAppPaths.AdminLicenseSessionPath, body);
    }

    /// <summary>
    /// Inspects the fence state the desktop app believes Gateway is in.
    /// </summary>
    public static Task<AiGatewayFenceStateView> GetLicenseSessionAsync()
        => GetRequiredAsync<AiGatewayFenceStateView>(AiGatewayAppPaths.AdminLicenseSessionPath);

    public static Task<AiGatewayDiagnostics> GetDiagnosticsAsync()
        => GetRequiredAsync<AiGatewayDiagnostics>(AiGatewayAppPaths.AdminDiagnosticsPath);
}
