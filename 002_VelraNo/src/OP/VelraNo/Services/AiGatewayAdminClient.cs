/*
 * Wraps the AI Gateway admin endpoints for the subscription feature switch, subscription accounts
 * and authorization sessions, with helpers that build query strings. Every public call goes
 * through SendJsonAsync or SendAsync with an HTTP method and a relative path. Calls that change
 * gateway state, except disconnect, must carry an AiGatewayWriteGate lease, while reads and
 * disconnect pass null. Empty responses are handled per method: most throw
 * InvalidOperationException, the account list becomes an empty list, and the account update and
 * refresh calls return null to the caller.
 */
using System.Net.Http;
using System.Text.Json;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services;

public static partial class AiGatewayAdminClient
{
    /// <summary>
    /// One static client built once when the type initializes and kept for its lifetime.
    /// </summary>
    private static readonly HttpClient httpClient = CreateHttpClient();
    /// <summary>
    /// Case-insensitive matching lets a JSON property bind to its model member regardless of
    /// casing.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new() { PropertyNameCaseInsensitive = true };

    // ---------- 订阅付费模块 API ----------

    public static async Task<SubscriptionFeatureSettings> GetSubscriptionFeatureSettingsAsync()
    {
        var resp = await SendJsonAsync<SubscriptionFeatureSettings>(
            HttpMethod.Get, "/admin/features/subscription", null, null, null).ConfigureAwait(false);
        return resp ?? throw new InvalidOperationException("AI Gateway 未返回订阅功能开关状态。");
    }

    public static async Task<SubscriptionFeatureSettings> UpdateSubscriptionFeatureSettingsAsync(
        bool enabled, AiGatewayWriteGate.Lease lease)
    {
        var resp = await SendJsonAsync<SubscriptionFeatureSettings>(
            HttpMethod.Post, "/admin/features/subscription", new { enabled }, null, lease).ConfigureAwait(false);
        return resp ?? throw new InvalidOperationException("AI Gateway 未返回更新后的订阅功能开关状态。");
    }

    public static async Task<List<SubscriptionAccount>> GetSubscriptionAccountsAsync()
    {
        var resp = await SendJsonAsync<List<SubscriptionAccount>>(
            HttpMethod.Get, "/admin/subscription-accounts", null, null, null).ConfigureAwait(false);
        // An empty response becomes an empty list, so callers can iterate without checking for
        // null.
        return resp ?? new();
    }

    public static async Task<SubscriptionAuthorizationResult> StartSubscriptionAuthorizationAsync(
        string? provider, string riskAckVersion, AiGatewayWriteGate.Lease lease)
    {
        var resp = await SendJsonAsync<SubscriptionAuthorizationResult>(
            HttpMethod.Post, "/admin/subscription-accounts/authorize",
            new { provider = provider, risk_ack_version = riskAckVersion }, null, lease).ConfigureAwait(false);
        return resp ?? throw new InvalidOperationException("AI Gateway 未返回订阅授权响应。");
    }

    public static async Task<SubscriptionAccount?> UpdateSubscriptionAccountAsync(
        string id, SubscriptionUpdateRequest request, AiGatewayWriteGate.Lease lease)
    {
        // The id is escaped so that a value such as "a/b" becomes "a%2Fb" and stays one path
        // segment.
        return await SendJsonAsync<SubscriptionAccount>(
            HttpMethod.Patch, $"/admin/subscription-accounts/{Uri.EscapeDataString(id)}", request, null, lease).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the authorization calls, an empty response here is passed on as null rather than
    /// turned into an exception.
    /// </summary>
    public static async Task<SubscriptionAccount?> RefreshSubscriptionAccountAsync(
        string id, AiGatewayWriteGate.Lease lease)
    {
        return await SendJsonAsync<SubscriptionAccount>(
            HttpMethod.Post, $"/admin/subscription-accounts/{Uri.EscapeDataString(id)}/refresh", null, null, lease).ConfigureAwait(false);
    }

    public static async Task<SubscriptionAuthorizationResult> ReauthorizeSubscriptionAccountAsync(
        string id, string riskAckVersion, AiGatewayWriteGate.Lease lease)
    {
        var resp = await SendJsonAsync<SubscriptionAuthorizationResult>(
            HttpMethod.Post, $"/admin/subscription-accounts/{Uri.EscapeDataString(id)}/reauthorize",
            new { risk_ack_version = riskAckVersion }, null, lease).ConfigureAwait(false);
        return resp ?? throw new InvalidOperationException("AI Gateway 未返回重授权响应。");
    }

    public static async Task<SubscriptionDisconnectResult> DisconnectSubscriptionAccountAsync(string id)
    {
        var resp = await SendJsonAsync<SubscriptionDisconnectResult>(
            HttpMethod.Post, $"/admin/subscription-accounts/{Uri.EscapeDataString(id)}/disconnect", null, null, null).ConfigureAwait(false);
        return resp ?? throw new InvalidOperationException("AI Gateway 未返回断开账号的响应。");
    }

    /// <summary>
    /// Errors are caught and logged by exception type name only, so a failed cancel never reaches
    /// the caller.
    /// </summary>
    public static async Task CancelSessionAsync(string sessionId, CancellationToken ct = default)
    {
        try
        {
            await SendAsync(
                HttpMethod.Delete,
                $"/admin/subscription-accounts/authorize/{Uri.EscapeDataString(sessionId)}",
                null,
                null);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"CancelSession failed: {ex.GetType().Name}", "AiGatewayAdminClient", "Warning");
        }
    }

    /// <summary>
    /// Blank values are skipped, so the first value actually added opens with '?' and later ones
    /// with '&amp;'. For example, "" plus q=" a b " gives "?q=a%20b", then adding n="1" gives
    /// "?q=a%20b&amp;n=1".
    /// </summary>
    private static void AppendQuery(string key, string value, ref string query)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            query += (query.Length == 0) ? "?" : "&";
            query += $"{key}={Uri.EscapeDataString(value.Trim())}";
        }
    }

    /// <summary>
    /// Unlike AppendQuery, this always prefixes '&amp;' and never '?', so the query must already
    /// have started.
    /// </summary>
    private static void AppendQueryParameter(string key, string value, ref string query)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            query += $"&{key}={Uri.EscapeDataString(value.Trim())}";
        }
    }

    /// <summary>
    /// Values are escaped but not trimmed, and each entry is added without any '?' or '&amp;'
    /// separator.
    /// </summary>
    internal static void AddQuery(List<string> list, string key, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        list.Add($"{key}={Uri.EscapeDataString(value)}");
    }
}
