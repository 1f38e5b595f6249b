/*
 * Wraps the admin HTTP API of a local AI gateway process for the UI: channels, route plans,
 * pricing, keys, routing settings and model mappings. Each call builds its message through
 * CreateRequestAsync and sends it through SendAsync. CreateRequestAsync classifies the call's
 * direction, refreshes the gateway version fact for expanding calls, runs the Stamp gate and
 * attaches a bearer token read from disk. Most list reads log failures and return empty results.
 * Writes and single-item reads throw instead: either AiGatewayAdminException, carrying the status
 * and server error text, or HttpRequestException from EnsureSuccessStatusCode, so callers must
 * handle both.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;
using System.IO;

namespace VelraNo.Services;

public static partial class AiGatewayAdminClient
{
    /// <summary>
    /// Every request URL is this base plus an admin path, so all calls go to one fixed local
    /// gateway endpoint rather than a configurable host.
    /// </summary>
    private const string BaseUrl = "http://127.0.0.1:11581";

    /// <summary>
    /// When set, SendAsync hands every request to this delegate instead of the shared HttpClient,
    /// so tests can answer requests without a running gateway; it is read on each send, so setting
    /// it back to null restores real network calls.
    /// </summary>
    internal static Func<HttpRequestMessage, Task<HttpResponseMessage>>? TestSendOverride;

    /// <summary>
    /// Connection setup is capped at 10 seconds and each whole request at 15; pooled connections
    /// are replaced after 5 minutes rather than kept indefinitely.
    /// </summary>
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

    /// <summary>
    /// Single send point for every call in the class; because the override is checked per call,
    /// tests intercept requests already built by the real CreateRequestAsync, including its auth
    /// header and gate checks.
    /// </summary>
    private static Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        return TestSendOverride is null ? httpClient.SendAsync(request) : TestSendOverride(request);
    }

    /// <summary>
    /// Reads the admin token from a fixed file under the application base path and trims whitespace
    /// such as a trailing newline. A missing file or any read error yields an empty string;
    /// CreateRequestAsync then sends the request with no Authorization header rather than failing
    /// here.
    /// </summary>
    private static string ReadAdminToken()
    {
        try
        {
            var path = Path.Combine(AppSettings.basePath, "Server", "AIGateway", "admin.token");
            // The existence check avoids an exception when there is no token file; a file removed
            // between the check and the read still lands in the catch.
            if (File.Exists(path)) return File.ReadAllText(path).Trim();
        }
        catch (Exception e) { DebugLog.Log("[AiGateway] ReadAdminToken failed: " + e.Message); }
        return "";
    }

    /// <summary>
    /// Client-side gate run before each request is sent. Only calls classified as Expand are
    /// checked, and all others return at once. The checks run in a fixed order and the first
    /// failure throws: gateway runtime too old, then missing or stale login lease, then VIP
    /// requirement. So an old gateway reports GatewayTooOld even when no lease was passed.
    /// </summary>
    private static void Stamp(HttpMethod method, string path, AiGatewayRequestDirection? direction = null,
        AiGatewayWriteGate.Lease? lease = null)
    {
        // An explicit direction from the caller wins; otherwise it is derived from method and
        // path, so a call that passes null is still gated if its route counts as an expansion.
        var effective = direction
            ?? AiGatewayWriteGate.DirectionFor(method, path);
        if (effective != AiGatewayRequestDirection.Expand) return;
        if (!AiGatewayWriteGate.RuntimeMeetsMinimum())
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.GatewayTooOld);
        // A null lease fails the property pattern, so it is treated the same as a lease whose
        // credential AuthSession no longer considers current.
        if (lease is not { } valid || !AuthSession.IsCurrent(valid.Credential))
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.LoginRequired);
        // The VIP check runs only after the login check passes, and only for method and path pairs
        // that AiGatewayVipOnlyEndpoints reports as VIP-only.
        if (AiGatewayVipOnlyEndpoints.RequiresVip(method, path)
            && !AiGatewayUiSafety.IsVipGateAllowed)
            throw AiGatewayAdminException.WriteGateBlocked(AiGatewayWriteBlockReason.VipRequired);
    }

    /// <summary>
    /// Builds an authorized request for a method and path. The direction is computed here and again
    /// inside Stamp from the same inputs, so both agree. If Stamp throws, the message object
    /// already exists but nothing is sent.
    /// </summary>
    private static async Task<HttpRequestMessage> CreateRequestAsync(HttpMethod method, string path,
        AiGatewayRequestDirection? direction = null, AiGatewayWriteGate.Lease? lease = null)
    {
        // Stamp checks the gateway version: an expansion first makes sure it has been read.
        if ((direction ?? AiGatewayWriteGate.DirectionFor(method, path)) == AiGatewayRequestDirection.Expand)
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        // The absolute URL is plain concatenation, so the path must start with a slash and must
        // carry any query string already escaped.
        var request = new HttpRequestMessage(method, BaseUrl + path);
        Stamp(method, path, direction, lease);
        // The token file is read on every request, so a token written or replaced while the UI
        // runs is used by the next call without a restart.
        var token = ReadAdminToken();
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    // =========================================================================
    // Health & Status
    // =========================================================================

    public static async Task<bool> HealthCheckAsync()
    {
        // Any failure reports false, whether it comes from the gate, the network or a non-success
        // status; the body of the status reply is never read.
        try
        {
            var statusReq = await CreateRequestAsync(HttpMethod.Get, "/admin/status");
            using var resp = await SendAsync(statusReq);
            return resp.IsSuccessStatusCode;
        }
        catch (Exception e) { DebugLog.Error("[AiGateway] HealthCheck failed: " + e.Message); return false; }
    }

    // =========================================================================
    // Channels
    // =========================================================================

    public static async Task<List<AiChannel>> GetChannelsAsync()
    {
        // Read failures of any kind are logged and turned into an empty list, so callers cannot
        // tell an unreachable gateway from one with no channels.
        try
        {
            var request = await CreateRequestAsync(HttpMethod.Get, "/admin/channels");
            using var resp = await SendAsync(request);
            resp.EnsureSuccessStatusCode();
            // A body that deserializes to JSON null also falls back to an empty list.
            return await ReadJsonAsync<List<AiChannel>>(resp) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetChannels failed: " + ex.Message); return []; }
    }

    public static async Task<UsableChannels> GetUsableChannelsAsync()
    {
        try
        {
            var request = await CreateRequestAsync(HttpMethod.Get, "/admin/channels/usable");
            using var resp = await SendAsync(request);
            resp.EnsureSuccessStatusCode();
            // Both a failed call and a null body produce a fresh default UsableChannels instance.
            return await ReadJsonAsync<UsableChannels>(resp) ?? new UsableChannels();
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetUsableChannels failed: " + ex.Message); return new UsableChannels(); }
    }

    // =========================================================================
    // Route Plans
    // =========================================================================

    public static async Task<List<AiGatewayRoutePlan>> GetRoutePlansAsync()
    {
        try
        {
            var request = await CreateRequestAsync(HttpMethod.Get, "/admin/route-plans");
            using var response = await SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await ReadJsonAsync<List<AiGatewayRoutePlan>>(response) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetRoutePlans failed: " + ex.Message); return []; }
    }

    /// <summary>
    /// Always gated as an expansion, whatever DirectionFor would say, so a current lease is
    /// required. On a non-success status the server error text is read and thrown together with the
    /// status code.
    /// </summary>
    public static async Task<AiGatewayRoutePlan> CreateRoutePlanAsync(
        SaveAiGatewayRoutePlanRequest request,
        AiGatewayWriteGate.Lease lease)
    {
        // A null request is rejected before any version fetch, gate check or network call.
        ArgumentNullException.ThrowIfNull(request);
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/route-plans", AiGatewayRequestDirection.Expand, lease);
        // Serialized with the shared JsonOpts, like the other admin write bodies, so property
        // naming stays consistent.
        message.Content = JsonContent.Create(request, options: JsonOpts);
        using var response = await SendAsync(message);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode,
                await ReadAdminError(response));
        return (await ReadJsonAsync<AiGatewayRoutePlan>(response))!;
    }

    public static async Task<AiGatewayRoutePlan> UpdateRoutePlanAsync(
        string id,
        SaveAiGatewayRoutePlanRequest request,
        AiGatewayWriteGate.Lease lease)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Direction is left to DirectionFor for this PUT; the lease is still passed so that Stamp
        // can validate it if the route is classified as Expand.
        var message = await CreateRequestAsync(
            HttpMethod.Put, $"/admin/route-plans/{id}", null, lease);
        message.Content = JsonContent.Create(request, options: JsonOpts);
        using var response = await SendAsync(message);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode,
                await ReadAdminError(response));
        return (await ReadJsonAsync<AiGatewayRoutePlan>(response))!;
    }

    public static async Task<AiGatewayRoutePlan> ApplyRoutePlanAsync(
        string id,
        IReadOnlyCollection<string> targetIds,
        AiGatewayWriteGate.Lease lease)
    {
        ArgumentNullException.ThrowIfNull(targetIds);
        var message = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/route-plans/{id}/apply", null, lease);
        // The caller's collection is copied into the request object here, so changes to targetIds
        // after this line do not reach the body.
        message.Content = JsonContent.Create(
            new ApplyAiGatewayRoutePlanRequest { TargetIds = [.. targetIds] },
            options: JsonOpts);
        using var response = await SendAsync(message);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode,
                await ReadAdminError(response));
        return (await ReadJsonAsync<AiGatewayRoutePlan>(response))!;
    }

    /// <summary>
    /// Takes no lease, so if DirectionFor classifies this DELETE as Expand, Stamp throws
    /// LoginRequired before anything is sent.
    /// </summary>
    public static async Task<AiGatewayRoutePlan> DetachRoutePlanTargetAsync(
        string id,
        string tokenId)
    {
        var request = await CreateRequestAsync(
            HttpMethod.Delete, $"/admin/route-plans/{id}/targets/{tokenId}");
        using var response = await SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode,
                await ReadAdminError(response));
        return (await ReadJsonAsync<AiGatewayRoutePlan>(response))!;
    }

    /// <summary>
    /// The reply has no body to read; only a non-success status is acted on, by throwing with the
    /// server error text.
    /// </summary>
    public static async Task DeleteRoutePlanAsync(string id)
    {
        var request = await CreateRequestAsync(HttpMethod.Delete, $"/admin/route-plans/{id}");
        using var response = await SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode,
                await ReadAdminError(response));
    }


    /// <summary>
    /// Creation is always gated as Expand; a failed status throws AiGatewayAdminException with the
    /// server's error text.
    /// </summary>
    public static async Task<AiChannel> CreateChannelAsync(CreateChannelRequest req, AiGatewayWriteGate.Lease lease)
    {
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/channels", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<AiChannel>(resp))!;
    }

    /// <summary>
    /// Patches a saved channel. If every field of the request is null, it is rejected locally with
    /// a 400 AiGatewayAdminException before any version fetch, gate check or network call. A
    /// non-success reply throws HttpRequestException from EnsureSuccessStatusCode rather than
    /// AiGatewayAdminException, so the server error body does not reach the caller here.
    /// </summary>
    public static async Task<AiChannel> UpdateChannelAsync(string id, UpdateChannelRequest req, AiGatewayWriteGate.Lease lease)
    {
        if (IsEmptyChannelPatch(req))
        {
            throw new AiGatewayAdminException(400, "No channel changes to apply");
        }

        var message = await CreateRequestAsync(HttpMethod.Patch, $"/admin/channels/{id}", null, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiChannel>(resp))!;
    }

    public static async Task DeleteChannelAsync(string id)
    {
        var request = await CreateRequestAsync(HttpMethod.Delete, $"/admin/channels/{id}");
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// A patch counts as empty only if all twelve optional fields are null. For example, a request
    /// carrying just Priority = 3 is not empty and is sent. A field set to an empty string or empty
    /// list still counts as a change.
    /// </summary>
    private static bool IsEmptyChannelPatch(UpdateChannelRequest req)
    {
        return req.Name is null
            && req.ApiKey is null
            && req.BaseUrl is null
            && req.Models is null
            && req.Priority is null
            && req.Weight is null
            && req.Description is null
            && req.RateMultiplier is null
            && req.BillingStructure is null
            && req.BalanceSource is null
            && req.OssBillingKind is null
            && req.SubscriptionExpiresAt is null;
    }

    /// <summary>
    /// Setting a quota is always gated as Expand and needs a current lease.
    /// </summary>
    public static async Task<AiChannel> SetQuotaAsync(string id, SetQuotaRequest req, AiGatewayWriteGate.Lease lease)
    {
        var message = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/channels/{id}/quota", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiChannel>(resp))!;
    }

    /// <summary>
    /// Resetting takes no lease; whether it passes Stamp depends on how DirectionFor classifies
    /// this route.
    /// </summary>
    public static async Task<AiChannel> ResetQuotaAsync(string id)
    {
        var request = await CreateRequestAsync(HttpMethod.Post, $"/admin/channels/{id}/reset-quota");
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiChannel>(resp))!;
    }

    /// <summary>
    /// Balance refresh is forced to Expand even though it sends no body.
    /// </summary>
    public static async Task<AiChannel> RefreshBalanceAsync(string id, AiGatewayWriteGate.Lease lease)
    {
        var request = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/channels/{id}/refresh-balance",
            AiGatewayRequestDirection.Expand, lease);
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiChannel>(resp))!;
    }

    // =========================================================================
    // Test Channel
    // =========================================================================

    public static async Task<TestChannelResult> TestChannelAsync(TestChannelRequest req, AiGatewayWriteGate.Lease lease)
    {
        // Testing an unsaved channel config is forced to Expand; a failure surfaces the server's
        // error text through AiGatewayAdminException.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/test", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));

        return (await ReadJsonAsync<TestChannelResult>(resp))!;
    }

    /// <summary>
    /// Same test against a stored channel, addressed by id, with no request body.
    /// </summary>
    public static async Task<TestChannelResult> TestSavedChannelAsync(string id, AiGatewayWriteGate.Lease lease)
    {
        var request = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/channels/{id}/test", AiGatewayRequestDirection.Expand, lease);
        using var resp = await SendAsync(request);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));

        return (await ReadJsonAsync<TestChannelResult>(resp))!;
    }

    /// <summary>
    /// Model discovery for an unsaved config reuses TestChannelRequest as its body and is gated as
    /// Expand.
    /// </summary>
    public static async Task<ModelDiscoveryResult> DiscoverModelsAsync(TestChannelRequest req, AiGatewayWriteGate.Lease lease)
    {
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/models/discover",
            AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));

        return (await ReadJsonAsync<ModelDiscoveryResult>(resp))!;
    }

    /// <summary>
    /// Although this is a GET, it is forced to Expand, so like the writes it needs a current lease
    /// and a recent enough gateway.
    /// </summary>
    public static async Task<ModelDiscoveryResult> GetChannelModelsAsync(string id, AiGatewayWriteGate.Lease lease)
    {
        var request = await CreateRequestAsync(
            HttpMethod.Get, $"/admin/channels/{id}/models",
            AiGatewayRequestDirection.Expand, lease);
        using var resp = await SendAsync(request);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));

        return (await ReadJsonAsync<ModelDiscoveryResult>(resp))!;
    }

    public static async Task<AiChannelProbeResult> ProbeChannelAsync(
        ChannelProbeRequest req,
        AiGatewayWriteGate.Lease lease)
    {
        // Probes an unsaved channel config; gated as Expand, and errors carry the server's
        // message.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/channels/probe", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<AiChannelProbeResult>(resp))!;
    }

    public static async Task<AiChannelProbeResult> ProbeSavedChannelAsync(
        string id,
        AiGatewayWriteGate.Lease lease)
    {
        var request = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/channels/{id}/probe",
            AiGatewayRequestDirection.Expand, lease);
        using var resp = await SendAsync(request);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<AiChannelProbeResult>(resp))!;
    }

    /// <summary>
    /// The limit goes into the query string as given; for example, the default produces limit=5. A
    /// null body yields an empty list, but unlike the list reads above, a failed status throws
    /// instead of being swallowed.
    /// </summary>
    public static async Task<List<AiChannelHealthHistory>> GetChannelHealthHistoryAsync(string id, int limit = 5)
    {
        var path = $"/admin/channels/{id}/health-history?limit={limit}";
        var resp = await SendAsync(await CreateRequestAsync(HttpMethod.Get, path));
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<List<AiChannelHealthHistory>>(resp)) ?? [];
    }

    /// <summary>
    /// Pricing read for one channel; it takes no lease, and errors throw with the server's message.
    /// </summary>
    public static async Task<AiChannelModelPricing> GetChannelModelPricingAsync(string id)
    {
        var path = $"/admin/channels/{id}/model-pricing";
        var resp = await SendAsync(await CreateRequestAsync(HttpMethod.Get, path));
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<AiChannelModelPricing>(resp))!;
    }

    public static async Task<AiPricingDetail> CreatePricingAsync(CreateAiPricingRequest req, AiGatewayWriteGate.Lease lease)
    {
        // Pricing creation is forced to Expand; a failed status throws HttpRequestException
        // through EnsureSuccessStatusCode.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/pricing", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiPricingDetail>(resp))!;
    }

    public static async Task<AiPricingDetail> UpdatePricingAsync(string id, UpdateAiPricingRequest req, AiGatewayWriteGate.Lease lease)
    {
        // The update leaves the direction to DirectionFor and passes the lease for the case where
        // the route counts as Expand.
        var message = await CreateRequestAsync(HttpMethod.Patch, $"/admin/pricing/{id}", null, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiPricingDetail>(resp))!;
    }

    // =========================================================================
    // Keys (Tokens)
    // =========================================================================

    public static async Task<List<TokenInfo>> GetKeysAsync()
    {
        // Unfiltered key list; any failure is logged and gives an empty list.
        try
        {
            var tokensReq = await CreateRequestAsync(HttpMethod.Get, "/admin/tokens");
            using var resp = await SendAsync(tokensReq);
            resp.EnsureSuccessStatusCode();
            return await ReadJsonAsync<List<TokenInfo>>(resp) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetKeys failed: " + ex.Message); return []; }
    }

    /// <summary>
    /// clientKind is escaped for the query, so, for example, a space becomes %20. A null clientKind
    /// makes the escape throw, which is caught here and yields an empty list.
    /// </summary>
    public static async Task<List<TokenInfo>> GetKeysAsync(string clientKind)
    {
        try
        {
            var tokensReq = await CreateRequestAsync(
                HttpMethod.Get, "/admin/tokens?clientKind=" + Uri.EscapeDataString(clientKind));
            using var resp = await SendAsync(tokensReq);
            resp.EnsureSuccessStatusCode();
            return await ReadJsonAsync<List<TokenInfo>>(resp) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetKeys failed: " + ex.Message); return []; }
    }

    public static async Task<TokenCreationResponse> CreateKeyAsync(CreateTokenRequest req, AiGatewayWriteGate.Lease lease)
    {
        // Key creation is forced to Expand and returns the creation response type, the same type
        // the plaintext lookup returns.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/tokens", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<TokenCreationResponse>(resp))!;
    }

    public static async Task<TokenCreationResponse?> GetKeyPlaintextAsync(string id)
    {
        var request = await CreateRequestAsync(HttpMethod.Get, $"/admin/tokens/{id}/plaintext");
        using var resp = await SendAsync(request);
        // A 204 reply maps to null. This check must come before EnsureSuccessStatusCode, because
        // 204 counts as success and would otherwise go on to JSON parsing of an empty body.
        if (resp.StatusCode == System.Net.HttpStatusCode.NoContent) return null;
        resp.EnsureSuccessStatusCode();
        return await ReadJsonAsync<TokenCreationResponse>(resp);
    }

    public static async Task<KeyModelReachability?> GetKeyModelReachabilityAsync(
        string id, string? clientKind = null)
    {
        var path = $"/admin/tokens/{id}/key-model-reachability";
        // clientKind is appended only when it has non-whitespace text; a null, empty or blank
        // value leaves the query off. A 204 reply maps to null, as in the plaintext lookup.
        if (!string.IsNullOrWhiteSpace(clientKind))
            path += "?clientKind=" + Uri.EscapeDataString(clientKind);

        var request = await CreateRequestAsync(HttpMethod.Get, path);
        using var resp = await SendAsync(request);
        if (resp.StatusCode == System.Net.HttpStatusCode.NoContent) return null;
        resp.EnsureSuccessStatusCode();
        return await ReadJsonAsync<KeyModelReachability>(resp);
    }

    public static async Task DeleteKeyAsync(string id)
    {
        // Deleting a key takes no lease; its gate outcome rests on DirectionFor.
        var request = await CreateRequestAsync(HttpMethod.Delete, $"/admin/tokens/{id}");
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Passing Shrink explicitly makes Stamp return at once, so no version fetch and no VIP check
    /// happen either.
    /// </summary>
    public static async Task<TokenInfo> RevokeKeyAsync(string id)
    {
        // a revoke takes a key away: a contraction, not a write that needs the signed-in lease
        var request = await CreateRequestAsync(HttpMethod.Post, $"/admin/tokens/{id}/revoke", AiGatewayRequestDirection.Shrink);
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<TokenInfo>(resp))!;
    }

    public static async Task<TokenCreationResponse> RotateKeyAsync(string id, AiGatewayWriteGate.Lease lease)
    {
        // Rotation is forced to Expand and answers with a creation response, like a new key.
        var request = await CreateRequestAsync(
            HttpMethod.Post, $"/admin/tokens/{id}/rotate", AiGatewayRequestDirection.Expand, lease);
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<TokenCreationResponse>(resp))!;
    }

    public static async Task<TokenInfo> UpdateKeyAsync(string id, UpdateTokenRequest req, AiGatewayWriteGate.Lease lease)
    {
        // The message comes from BuildTokenManagementMessageAsync instead of CreateRequestAsync;
        // the credential it also returns is not needed for this plain patch.
        var (message, _) = await BuildTokenManagementMessageAsync(HttpMethod.Patch, $"/admin/tokens/{id}", lease);
        message.Content = JsonContent.Create(req, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<TokenInfo>(resp))!;
    }

    /// <summary>
    /// If a policy is given and its DefaultChannels is null, DefaultChannels is filled from a copy
    /// of ChannelPriority. This changes the caller's object, not just the sent body. For example,
    /// ChannelPriority [a, b] with no defaults sends DefaultChannels [a, b].
    /// </summary>
    public static async Task<TokenInfo> UpdateKeyRoutingPolicyAsync(
        string id,
        AiRoutingPolicy? routingPolicy,
        AiGatewayWriteGate.Lease lease)
    {
        var (message, credential) = await BuildTokenManagementMessageAsync(
            HttpMethod.Patch, $"/admin/tokens/{id}/routing-policy", lease);
        var body = new JsonObject();
        if (routingPolicy is not null)
        {
            routingPolicy.DefaultChannels ??= [.. routingPolicy.ChannelPriority];
            body["routingPolicy"] = JsonSerializer.SerializeToNode(routingPolicy, JsonOpts);
        }
        else
        {
            // A null policy is written as an explicit JSON null, so the property is present in the
            // body rather than omitted.
            body["routingPolicy"] = null;
        }

        // Only Cloud-format credentials add an authorization node to the body; other formats send
        // the policy alone.
        if (credential.Format == Velrano.CliKey.PersistedCliKeySource.Cloud)
            body["authorization"] = credential.ToJsonNode();

        message.Content = JsonContent.Create(body, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<TokenInfo>(resp))!;
    }

    // =========================================================================
    // Routing Settings
    // =========================================================================

    public static async Task<AiRoutingSettings> GetRoutingSettingsAsync()
    {
        // Unlike most reads, a failure here throws rather than returning a default.
        var request = await CreateRequestAsync(HttpMethod.Get, "/admin/routing");
        using var resp = await SendAsync(request);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiRoutingSettings>(resp))!;
    }

    /// <summary>
    /// Wraps the strategy with extra fields. All three timestamps come from one UtcNow reading in
    /// round-trip "O" format. If now is 10:00:00 UTC, basedOnSince and basedOnLastSeenAt are both
    /// 10:00:00 and resultUntilExpiresAt is 10:30:00. basedOnExpectedVersion is null, and whether
    /// it appears in the body depends on JsonOpts.
    /// </summary>
    public static async Task<AiRoutingSettings> UpdateRoutingSettingsAsync(
        string loadBalanceStrategy,
        AiGatewayWriteGate.Lease lease)
    {
        var now = DateTime.UtcNow;
        var timestamp = now.ToString("O");

        var body = new
        {
            loadBalanceStrategy,
            actor = "admin_ui",
            action = "write",
            basedOnExpectedVersion = (string?)null,
            basedOnSince = timestamp,
            basedOnLastSeenAt = timestamp,
            resultUntilExpiresAt = now.AddMinutes(30).ToString("O"),
        };

        var message = await CreateRequestAsync(
            HttpMethod.Put, "/admin/routing", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(body, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiRoutingSettings>(resp))!;
    }

    public static async Task<RoutingSimulationResponse> SimulateRoutingAsync(
        RoutingSimulationRequest request,
        AiGatewayWriteGate.Lease lease)
    {
        // Posts to a route outside the /admin prefix, gated as Expand. The body is serialized with
        // fresh compact options from VelraNoJson instead of JsonOpts.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/routing/simulate",
            AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(
            request, options: VelraNoJson.CreateOptions(writeIndented: false));
        using var response = await SendAsync(message);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException(
                (int)response.StatusCode, await ReadAdminError(response));
        return (await ReadJsonAsync<RoutingSimulationResponse>(response))!;
    }

    // =========================================================================
    // Model Mappings
    // =========================================================================

    public static async Task<List<AiModelMapping>> GetModelMappingsAsync()
    {
        // Unfiltered mapping list; any failure is logged and gives an empty list.
        try
        {
            var request = await CreateRequestAsync(HttpMethod.Get, "/admin/model-mappings");
            using var resp = await SendAsync(request);
            resp.EnsureSuccessStatusCode();
            return await ReadJsonAsync<List<AiModelMapping>>(resp) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetModelMappings failed: " + ex.Message); return []; }
    }

    public static async Task<List<AiModelMapping>> GetModelMappingsAsync(
        string tokenId, string clientKind, string? scopeType = null)
    {
        // The query string is built before the try block, so a null tokenId or clientKind throws
        // out of this method instead of being logged. Only failures after that point are swallowed
        // into an empty list. scopeType is added only when it has non-whitespace text.
        var path = "/admin/model-mappings?tokenId=" + Uri.EscapeDataString(tokenId)
            + "&clientKind=" + Uri.EscapeDataString(clientKind);
        if (!string.IsNullOrWhiteSpace(scopeType))
            path += "&scopeType=" + Uri.EscapeDataString(scopeType);
        try
        {
            var request = await CreateRequestAsync(HttpMethod.Get, path);
            using var resp = await SendAsync(request);
            resp.EnsureSuccessStatusCode();
            return await ReadJsonAsync<List<AiModelMapping>>(resp) ?? [];
        }
        catch (Exception ex) { DebugLog.Error("[AiGateway] GetModelMappings failed: " + ex.Message); return []; }
    }

    public static async Task<AiModelMapping?> GetModelMappingAsync(string id)
    {
        // The id is escaped into the path, so characters such as a slash or a space cannot split
        // it into extra segments. A 204 reply maps to null before the success check.
        var request = await CreateRequestAsync(HttpMethod.Get, $"/admin/model-mappings/{Uri.EscapeDataString(id)}");
        using var resp = await SendAsync(request);
        if (resp.StatusCode == System.Net.HttpStatusCode.NoContent) return null;
        resp.EnsureSuccessStatusCode();
        return await ReadJsonAsync<AiModelMapping>(resp);
    }

    public static async Task<AiModelMappingPreviewResponse> PreviewModelMappingAsync(
        ModelMappingPreviewRequest request, AiGatewayWriteGate.Lease lease)
    {
        // The preview leaves the direction to DirectionFor and passes the lease; errors throw with
        // the server's message.
        var message = await CreateRequestAsync(HttpMethod.Post, "/admin/model-mappings/preview", null, lease);
        message.Content = JsonContent.Create(request, options: JsonOpts);
        using var resp = await SendAsync(message);
        if (!resp.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)resp.StatusCode, await ReadAdminError(resp));
        return (await ReadJsonAsync<AiModelMappingPreviewResponse>(resp))!;
    }

    public static async Task<AiModelMapping> CreateModelMappingAsync(
        CreateModelMappingRequest request, AiGatewayWriteGate.Lease lease)
    {
        // Mapping creation is forced to Expand; a failed status throws HttpRequestException
        // through EnsureSuccessStatusCode.
        var message = await CreateRequestAsync(
            HttpMethod.Post, "/admin/model-mappings", AiGatewayRequestDirection.Expand, lease);
        message.Content = JsonContent.Create(request, options: JsonOpts);
        using var resp = await SendAsync(message);
        resp.EnsureSuccessStatusCode();
        return (await ReadJsonAsync<AiModelMapping>(resp))!;
    }

}
