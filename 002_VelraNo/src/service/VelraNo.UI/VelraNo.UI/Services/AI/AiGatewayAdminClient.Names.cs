using VelraNo.Models;

namespace VelraNo.Services;

// Calls the pages make under other names than the admin client's pieces hold them (one thing, two names),
// and the read-only route preview that no piece has.
public static partial class AiGatewayAdminClient
{
    public static Task<TokenCreationResponse> CreateTokenAsync(CreateTokenRequest req, AiGatewayWriteGate.Lease lease)
        => CreateKeyAsync(req, lease);

    public static Task<AiChannel> SetChannelQuotaAsync(string id, SetQuotaRequest req, AiGatewayWriteGate.Lease lease)
        => SetQuotaAsync(id, req, lease);

    /// <summary>Asks the saved channel's upstream for its models (GET /admin/channels/{id}/models).</summary>
    public static Task<ModelDiscoveryResult> ProbeChannelModelsAsync(string id, AiGatewayWriteGate.Lease lease)
        => GetChannelModelsAsync(id, lease);

    public static Task<OAuthChannelResult> CompleteOAuthAsync(string state, string code, AiGatewayWriteGate.Lease lease)
        => OAuthCallbackAsync(state, code, lease);

    /// <summary>
    /// Where a request of this key/client for this model would go, by the gateway's own resolution chain
    /// (mappings, key policy, channels). A read: it changes nothing, so it needs no lease.
    /// </summary>
    public static async Task<RoutingSimulationResponse> PreviewRouteAsync(RoutingSimulationRequest request)
    {
        var message = await CreateRequestAsync(HttpMethod.Post, "/admin/routing/preview", AiGatewayRequestDirection.Read);
        message.Content = System.Net.Http.Json.JsonContent.Create(request, options: JsonOpts);
        using var response = await SendAsync(message);
        if (!response.IsSuccessStatusCode)
            throw new AiGatewayAdminException((int)response.StatusCode, await ReadAdminError(response));
        return (await ReadJsonAsync<RoutingSimulationResponse>(response))!;
    }
}
