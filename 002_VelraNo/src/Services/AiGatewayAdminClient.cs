/*
 * Exposes the gateway's admin endpoints for routing rules, allowances, budgets, route plans,
 * channels and capabilities as static async calls. Each call builds an HTTP method and path and
 * hands them to the shared SendAsync or SendAndReadAsync helpers of this partial class. Calls that
 * send a request body also take an optional write-gate lease and pass it on unchanged. The list
 * and capability reads swap a missing result for an empty object, while create, save, test and
 * disconnect calls return their nullable result as it is.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using VelraNo.Models;

namespace VelraNo.Services;

public static partial class AiGatewayAdminClient {
    // ---- Routing rules ---------------------------------------------------

    public static async Task<AiRoutingRule?> CreateRuleAsync(RoutingRuleRequest request,
        AiGatewayWriteGate.Lease lease = default) {
        // The lease is either the caller's or the default value; the returned rule may be null.
        return await SendAndReadAsync<AiRoutingRule>(HttpMethod.Post, "/v1/admin/rules", request, null, lease);
    }

    public static async Task DeleteRuleAsync(string alias) {
        // The alias is added to the path without escaping, so it must already be a valid single
        // path segment.
        await SendAsync(HttpMethod.Delete, "/v1/admin/rules/" + alias, null, null);
    }

    // ---- Quota: Allowances / Budgets ------------------------------------

    public static async Task<List<AiAllowance>> GetAllowancesAsync() {
        // A null result becomes an empty list, so callers can loop over it without a null check.
        return await SendAndReadAsync<List<AiAllowance>>(HttpMethod.Get, "/v1/admin/allowances", null, null, null)
               ?? new List<AiAllowance>();
    }

    public static async Task DeleteAllowanceAsync(string id) {
        // The id is added without escaping, so it must already be path-safe.
        await SendAsync(HttpMethod.Delete, "/v1/admin/allowances/" + id, null, null);
    }

    public static async Task<List<AiBudget>> GetBudgetsAsync() {
        // Like the allowance read, this returns an empty list when nothing comes back.
        return await SendAndReadAsync<List<AiBudget>>(HttpMethod.Get, "/v1/admin/budgets", null, null, null)
               ?? new List<AiBudget>();
    }

    public static async Task DeleteBudgetAsync(string id) {
        // The id is added without escaping.
        await SendAsync(HttpMethod.Delete, "/v1/admin/budgets/" + id, null, null);
    }

    /// <summary>Triggers gateway-side bookkeeping when a user disconnects a channel's subscription.</summary>
    public static async Task<SubscriptionDisconnectResult?> DisconnectSubscriptionAsync(string channelId) {
        // Escaping the channel id keeps characters such as '/' or spaces inside one path segment.
        return await SendAndReadAsync<SubscriptionDisconnectResult>(HttpMethod.Post,
            "/v1/admin/channels/" + Uri.EscapeDataString(channelId) + "/subscription/disconnect", null, null, null);
    }

    public static async Task<AiGatewayCapabilitiesResponse> GetCapabilitiesAsync() {
        // When nothing is read, a default-constructed response is returned instead of null.
        return await SendAndReadAsync<AiGatewayCapabilitiesResponse>(HttpMethod.Get, "/v1/admin/capabilities", null, null, null)
               ?? new AiGatewayCapabilitiesResponse();
    }

    public static async Task<AiGatewayRoutePlan?> SaveRoutePlanAsync(SaveAiGatewayRoutePlanRequest request,
        AiGatewayWriteGate.Lease lease = default) {
        return await SendAndReadAsync<AiGatewayRoutePlan>(HttpMethod.Post, "/v1/admin/routing/plan", request, null, lease);
    }

    public static async Task DeleteRoutePlanAsync(string model) {
        // Model names can hold '/', which EscapeDataString turns into %2F so it stays one segment.
        await SendAsync(HttpMethod.Delete, "/v1/admin/routing/plan/" + Uri.EscapeDataString(model), null, null);
    }

    public static async Task DeleteRuleRouteAsync(string alias) {
        // Same path as DeleteRuleAsync, but here the alias is escaped first.
        await SendAsync(HttpMethod.Delete, "/v1/admin/rules/" + Uri.EscapeDataString(alias), null, null);
    }

    /// <summary>Probe a provider's upstream model catalog using candidate credentials without persisting the channel.</summary>
    public static async Task<ModelDiscoveryResult?> TestChannelAsync(TestChannelRequest request,
        AiGatewayWriteGate.Lease lease = default) {
        // The lease is passed on unchanged, and a null result is returned to the caller as it is.
        return await SendAndReadAsync<ModelDiscoveryResult>(HttpMethod.Post, "/v1/admin/channels/test", request, null, lease);
    }

    public static async Task DeleteChannelAsync(string id) {
        await SendAsync(HttpMethod.Delete, "/v1/admin/channels/" + Uri.EscapeDataString(id), null, null);
    }

    public static async Task<AiGatewayRoutePlan?> DeleteChannelModelAsync(string channelId, string model) {
        // The channel id and the model are escaped separately before being joined into the path.
        // Unlike the other deletes, this one reads back a route plan, which may be null.
        return await SendAndReadAsync<AiGatewayRoutePlan>(HttpMethod.Delete,
            "/v1/admin/channels/" + Uri.EscapeDataString(channelId) + "" + Uri.EscapeDataString(model),
            null, null, null);
    }
}
