/*
 * Each method builds a request path by joining fixed fragments with its arguments, some of them
 * URI-escaped, and hands the HTTP method and path to the shared helper A. List-returning methods
 * and the diagnostics and license methods replace a null result with an empty list or a
 * default-constructed object, so their callers never get null. The other single-object methods
 * return null unchanged. Only the discovery call uses POST and passes a write lease.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using VelraNo.Models;
namespace VelraNo.Services;
public static partial class AiGatewayAdminClient
{
    [LifecycleTriggerProof]
    public static async Task<List<AiChannelHealthHistory>> GetChannelHealthHistoryAsync(string channelId, int limit)
        => await A<List<AiChannelHealthHistory>>(
               HttpMethod.Get,
               $"{daa.eqy.CzY()}{channelId}{daa.eqy.cAc()}{Math.Clamp(limit, 1, 100)}") ??
           new List<AiChannelHealthHistory>();
    [LifecycleTriggerProof]
    public static async Task<AiChannelModelPricing?> GetChannelModelPricingAsync(string channelId)
        => await A<AiChannelModelPricing>(
            HttpMethod.Get,
            daa.eqy.CzY() + Uri.EscapeDataString(channelId) + daa.eqy.cAD());
    [LifecycleTriggerProof]
    public static async Task<ModelDiscoveryResult?> DiscoverChannelModelsAsync(string channelId, AiGatewayWriteGate.Lease lease)
        => await A<ModelDiscoveryResult>(
            HttpMethod.Post,
            daa.eqy.CzY() + channelId + daa.eqy.cAd(),
            writeLease: lease);
    [LifecycleTriggerProof]
    public static async Task<AiChannelTimeseries?> GetChannelTimeseriesAsync(string channelId, string range, int points)
        => await A<AiChannelTimeseries>(
            HttpMethod.Get,
            $"{daa.eqy.cAE()}{Uri.EscapeDataString(channelId)}{daa.eqy.cAe()}{Uri.EscapeDataString(range)}{daa.eqy.aPm()}{points}");
    [LifecycleTriggerProof]
    public static async Task<List<AiChannel>> GetChannelsAsync()
        => await A<List<AiChannel>>(HttpMethod.Get, daa.eqy.CzV()) ??
           new List<AiChannel>();
    [LifecycleTriggerProof]
    public static async Task<AiGatewayDiagnostics> GetDiagnosticsAsync()
        => await A<AiGatewayDiagnostics>(HttpMethod.Get, daa.eqy.cAF()) ??
           new AiGatewayDiagnostics();
    [LifecycleTriggerProof]
    public static async Task<List<AiRouteEvent>> GetRouteEventsAsync(int limit, string? channelId, string? key)
    {
        // The limit is not clamped here.
        var query = $"{daa.eqy.cAf()}{limit}";
        // The channel filter wins over the key filter. With both set, the key is dropped, and the
        // key is only added when channelId is null or empty.
        if (!string.IsNullOrEmpty(channelId))
        {
            query = query + daa.eqy.cAG() + Uri.EscapeDataString(channelId);
        }
        else if (!string.IsNullOrEmpty(key))
        {
            query = query + daa.eqy.aPn() + Uri.EscapeDataString(key);
        }

        return await A<List<AiRouteEvent>>(HttpMethod.Get, daa.eqy.cAg() + query) ??
               new List<AiRouteEvent>();
    }
    [LifecycleTriggerProof]
    public static async Task<KeyModelReachability?> GetKeyModelReachabilityAsync(string key, string? model)
    {
        var path = daa.eqy.Czy() + key + daa.eqy.cAH();
        // The model segment is appended only when a non-empty model is given.
        if (!string.IsNullOrEmpty(model))
        {
            path = path + daa.eqy.cAh() + Uri.EscapeDataString(model);
        }

        return await A<KeyModelReachability>(HttpMethod.Get, path);
    }
    [LifecycleTriggerProof]
    public static async Task<TokenCreationResponse?> RevealKeyAsync(string key)
        => await A<TokenCreationResponse>(HttpMethod.Get, daa.eqy.Czy() + key + daa.eqy.cAI());
    [LifecycleTriggerProof]
    public static async Task<List<TokenInfo>> GetKeysAsync()
        => await A<List<TokenInfo>>(HttpMethod.Get, daa.eqy.Czv()) ??
           new List<TokenInfo>();
    [LifecycleTriggerProof]
    public static async Task<List<TokenInfo>> GetKeysAsync(string? channelId)
    {
        // A null, empty or whitespace-only channelId falls back to the unfiltered overload.
        if (string.IsNullOrWhiteSpace(channelId))
        {
            return await GetKeysAsync();
        }

        var path = daa.eqy.cAi() + Uri.EscapeDataString(channelId);
        return await A<List<TokenInfo>>(HttpMethod.Get, path) ??
               new List<TokenInfo>();
    }
    [LifecycleTriggerProof]
    public static async Task<AiGatewayLicense> GetLicenseAsync()
        => await A<AiGatewayLicense>(HttpMethod.Get, daa.eqy.cAJ()) ??
           new AiGatewayLicense();
}
