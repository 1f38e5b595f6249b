/*
 * Sends admin write requests to the AI gateway through the shared SendAsync helper, one method per
 * operation: model mappings, pricing, routing settings and rules, subscription accounts and the
 * subscription feature, onboarding verification, route plans and request retention. Each method
 * picks an HTTP verb and an ApiPaths route, builds or passes on a request body, and forwards the
 * optional write lease. The subscription methods also work out a start or stop direction from
 * their input.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.ViewModels;

namespace VelraNo.Services;

public static partial class AiGatewayAdminClient
{
    public static async Task<AiModelMapping?> CreateMappingAsync(AiOutboundMappingEditorViewModel draft, AiGatewayWriteGate.Lease? writeLease = null)
    {
        // The body uses the draft's normalized values. A blank description is sent as null,
        // otherwise trimmed. The header key is sent only for the header auth type. The three
        // credential fields are sent only when the draft has a token. The lease token goes in the
        // body and the lease is also passed to SendAsync.
        return await SendAsync<AiModelMapping>(HttpMethod.Post, ApiPaths.AiModelMappings, new
        {
            name = draft.NormalizedName,
            description = string.IsNullOrWhiteSpace(draft.Description) ? null : draft.Description.Trim(),
            protocol = draft.SelectedProtocol,
            authType = draft.SelectedAuthType,
            headerKey = draft.SelectedAuthType == AiGatewayAuthCatalog.HeaderType ? draft.NormalizedHeaderKey : null,
            credentialBackendType = draft.HasAuthToken ? AiGatewayAuthCatalog.CredentialBackendType(draft.SelectedAuthType) : null,
            credentialBackendKey = draft.HasAuthToken ? AiGatewayAuthCatalog.CredentialBackendKey(draft.SelectedAuthType, draft.NormalizedHeaderKey) : null,
            credentialToken = draft.HasAuthToken ? draft.NormalizedAuthToken : null,
            upstreamAssets = draft.NormalizedUpstreamRows(),
            writeLease = writeLease?.Token
        }, writeLease: writeLease);
    }

    /// <summary>
    /// The mapping name is placed in the URL path by ApiPaths, and the request is sent unchanged.
    /// </summary>
    public static async Task<AiPricingDetail?> UpdateMappingPricingAsync(string mappingName, UpdateAiPricingRequest request, AiGatewayWriteGate.Lease? writeLease = null)
    {
        return await SendAsync<AiPricingDetail>(HttpMethod.Put, ApiPaths.AiModelMappingPricing(mappingName), request, writeLease: writeLease);
    }

    public static async Task<AiRoutingSettings?> UpdateRoutingSettingsAsync(string? loadBalanceStrategy, AiGatewayWriteGate.Lease? writeLease = null)
    {
        // Only the strategy is set, and a null strategy is passed through as null.
        var request = new UpdateRoutingSettingsRequest { LoadBalanceStrategy = loadBalanceStrategy };
        return await SendAsync<AiRoutingSettings>(new HttpMethod("PATCH"), ApiPaths.AiRoutingSettings, request, writeLease: writeLease);
    }

    public static async Task<SubscriptionAccount?> UpdateSubscriptionAccountAsync(
        SubscriptionUpdateRequest body,
        string proto,
        AiGatewayWriteGate.Lease? writeLease = null)
    {
        // The request counts as Stop only when it disables the account and leaves display name and
        // priority null. For example, Enabled=false with Priority=3 is Start, and so is
        // Enabled=null.
        var direction = body.Enabled == false && body.DisplayName == null && body.Priority == null
            ? AiGatewayRequestDirection.Stop
            : AiGatewayRequestDirection.Start;
        return await SendAsync<SubscriptionAccount>(new HttpMethod("PATCH"), ApiPaths.SubscriptionAccount(proto), body, direction, writeLease);
    }

    public static async Task<SubscriptionFeatureSettings?> SetSubscriptionFeatureEnabledAsync(bool enabled, AiGatewayWriteGate.Lease? writeLease = null)
    {
        // The direction follows the flag: enabling sends Start and disabling sends Stop.
        return await SendAsync<SubscriptionFeatureSettings>(HttpMethod.Put, ApiPaths.AiSubscriptionFeature, new SubscriptionFeatureSettings { Enabled = enabled }, enabled ? AiGatewayRequestDirection.Start : AiGatewayRequestDirection.Stop, writeLease);
    }

    public static async Task<AiGatewayOnboardingVerifyResponse?> RunOnboardingVerificationAsync(AiGatewayOnboardingVerifyRequest request, AiGatewayWriteGate.Lease? writeLease = null)
    {
        return await SendAsync<AiGatewayOnboardingVerifyResponse>(HttpMethod.Post, ApiPaths.AiGatewayVerify, request, writeLease: writeLease);
    }

    public static async Task<AiGatewayRoutePlan?> SaveAiRoutePlanAsync(string domain, SaveAiGatewayRoutePlanRequest request, AiGatewayWriteGate.Lease? writeLease = null)
    {
        return await SendAsync<AiGatewayRoutePlan>(HttpMethod.Put, ApiPaths.AiRoutePlan(domain), request, writeLease: writeLease);
    }

    public static async Task<AiRoutingRule?> UpsertRoutingRuleAsync(string domain, RoutingRuleRequest request, AiGatewayWriteGate.Lease? writeLease = null)
    {
        return await SendAsync<AiRoutingRule>(HttpMethod.Put, ApiPaths.AiRoutingRule(domain), request, writeLease: writeLease);
    }

    public static async Task<AiRequestRetentionSettings?> UpdateRequestRetentionAsync(int days, AiGatewayWriteGate.Lease? writeLease = null)
    {
        // A null result is replaced by a default settings object, so this method never returns
        // null despite its nullable type.
        return await SendAsync<AiRequestRetentionSettings>(HttpMethod.Put, ApiPaths.AiRequestRetentionSettings, new AiRequestRetentionSettings
        {
            RetentionDays = days
        }, writeLease: writeLease) ?? new AiRequestRetentionSettings();
    }
}
