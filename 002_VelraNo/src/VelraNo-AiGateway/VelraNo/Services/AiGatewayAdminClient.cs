/*
 * Sends authenticated requests to an admin HTTP API and returns raw text, typed results or a
 * success flag. Each call gets a bearer token from GetToken and throws NoToken before any request
 * if the token is null or empty. In the request paths shown here, a 403 response becomes Parse403,
 * any other status of 400 or above becomes Http with the status and body, and other exceptions are
 * wrapped by Network. Typed getters delegate to AdminFetch, and most of them replace a null result
 * with an empty instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services;

public static partial class AiGatewayAdminClient
{
    public static async Task<string> GetStatusRawAsync(string id, string? from, string? to)
    {
        var token = GetToken();
        if (string.IsNullOrEmpty(token)) throw AiGatewayAdminException.NoToken();

        // The id is always escaped and sent, while from and to are added only when non-empty; for
        // example, id "a b" with only to "x" gives "/api/status?id=a%20b&to=x".
        var path = "/api/status?id=" + Uri.EscapeDataString(id);
        if (!string.IsNullOrEmpty(from)) path = path + "&from=" + Uri.EscapeDataString(from);
        if (!string.IsNullOrEmpty(to))   path = path + "&to=" + Uri.EscapeDataString(to);

        using var req = new HttpRequestMessage(HttpMethod.Get, AdminBase + path);
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        // The first catch rethrows AiGatewayAdminException unchanged so that the 403 and HTTP
        // errors raised inside this block are not rewrapped as Network errors by the general
        // catch.
        try
        {
            using var resp = await Http.SendAsync(req);
            // The body is read before the status is checked, so the error factories receive the
            // server's response text.
            var body = await resp.Content.ReadAsStringAsync();
            // 403 is tested before the general 400-or-above check so it gets Parse403 handling
            // rather than the generic Http error.
            if (resp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                throw AiGatewayAdminException.Parse403(body);
            if ((int)resp.StatusCode >= 400)
                throw AiGatewayAdminException.Http((int)resp.StatusCode, body);
            return body;
        }
        catch (AiGatewayAdminException) { throw; }
        catch (Exception ex) { throw AiGatewayAdminException.Network(ex); }
    }

    /// <summary>
    /// Same stats query as the summary, plus the client filter, which only this endpoint passes to
    /// BuildStatsQuery.
    /// </summary>
    public static async Task<List<UsageStat>> GetStatsByClientAsync(string? from, string? to, string? model, string? providerId, string? priceSyncHours, string? client)
    {
        return await AdminFetch<List<UsageStat>>(HttpMethod.Get,
            "/api/stats/by_client" + BuildStatsQuery(from, to, model, providerId, priceSyncHours, client)) ?? new();
    }

    public static async Task<SummaryStats> GetSummaryStatsAsync(string? from, string? to, string? model, string? providerId, string? priceSyncHours)
    {
        return await AdminFetch<SummaryStats>(HttpMethod.Get,
            "/api/stats/summary" + BuildStatsQuery(from, to, model, providerId, priceSyncHours)) ?? new();
    }

    public static async Task<AiChannelTimeseries> GetChannelTimeseriesAsync(string metric, int rangeHours, string mode, string priceSyncHours)
    {
        // Unlike the list and summary getters, this returns the AdminFetch result without an
        // empty-object fallback.
        return await AdminFetch<AiChannelTimeseries>(HttpMethod.Get,
            BuildChannelTimeseriesQuery(metric, rangeHours, mode, priceSyncHours));
    }

    public static async Task<List<SubscriptionAccount>> GetSubscriptionsAsync()
    {
        return await AdminFetch<List<SubscriptionAccount>>(HttpMethod.Get, "/api/subscriptions") ?? new();
    }

    public static async Task<List<SubscriptionProviderInfo>> GetSubscriptionProvidersAsync()
    {
        return await AdminFetch<List<SubscriptionProviderInfo>>(HttpMethod.Get, "/api/subscriptions/providers") ?? new();
    }

    public static async Task<SubscriptionFeatureSettings> GetSubscriptionFeatureAsync()
    {
        return await AdminFetch<SubscriptionFeatureSettings>(HttpMethod.Get, "/api/subscriptions/feature");
    }

    public static async Task<AiRoutingSettings> GetRoutingSettingsAsync()
    {
        return await AdminFetch<AiRoutingSettings>(HttpMethod.Get, "/api/routing/settings");
    }

    public static async Task<AiRoutingStrategiesResponse> GetRoutingStrategiesAsync()
    {
        return await AdminFetch<AiRoutingStrategiesResponse>(HttpMethod.Get, "/api/routing/strategies");
    }

    public static async Task<List<AiStrategyMatchEvent>> GetRoutingStrategyMatchesAsync(
        string strategyId,
        string providerId,
        int limit)
    {
        // Both IDs are escaped, and limit is clamped to 1..100, so 0 becomes 1 and 500 becomes
        // 100.
        return await AdminFetch<List<AiStrategyMatchEvent>>(
            HttpMethod.Get,
            $"/api/routing/strategies/matches?strategy_id={Uri.EscapeDataString(strategyId)}&provider_id={Uri.EscapeDataString(providerId)}&limit={Math.Clamp(limit, 1, 100)}") ?? new();
    }

    public static async Task<UsableChannels> GetUsableChannelsAsync()
    {
        return await AdminFetch<UsableChannels>(HttpMethod.Get, "/api/subscriptions/usable_channels") ?? new();
    }

    /// <summary>
    /// Same token, 403 and error flow as GetStatusRawAsync, but the body is discarded on success;
    /// it returns only true, since every failure throws.
    /// </summary>
    private static async Task<bool> AdminSend(HttpMethod method, string path)
    {
        var token = GetToken();
        if (string.IsNullOrEmpty(token)) throw AiGatewayAdminException.NoToken();

        using var req = new HttpRequestMessage(method, AdminBase + path);
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        try
        {
            using var resp = await Http.SendAsync(req);
            var body = await resp.Content.ReadAsStringAsync();
            if (resp.StatusCode == System.Net.HttpStatusCode.Forbidden)
                throw AiGatewayAdminException.Parse403(body);
            if ((int)resp.StatusCode >= 400)
                throw AiGatewayAdminException.Http((int)resp.StatusCode, body);
            return true;
        }
        catch (AiGatewayAdminException) { throw; }
        catch (Exception ex) { throw AiGatewayAdminException.Network(ex); }
    }
}
