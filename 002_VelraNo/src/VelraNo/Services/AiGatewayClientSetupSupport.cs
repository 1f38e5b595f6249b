using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Services;

// What the Clients page's Setup command (Desktop/…/AiGatewayClientsViewModel.cs) reads about the gateway and the
// client it configures. Written from that command's calls: the gateway's routing state, the client's key target, the
// model prefill and the Claude tier models.

/// <summary>The gateway's routing as the setup reads it: channels, the public URL, the route order, the models.</summary>
public sealed class AiGatewayRoutingConnectModel
{
    /// <summary>The last load of the gateway's routing answered.</summary>
    public static bool LastLoadSucceeded { get; private set; }

    public List<AiChannel> Channels { get; init; } = new();
    public AiGatewayConfigService.GatewayConfig? GatewayConfig { get; init; }
    public bool Enabled => Channels.Any(channel => channel.Enabled);
    public string PublicURL { get; init; } = AiGatewayConnectService.GatewayBaseUrl;
    public List<string> RoutingOrderedChannelIds { get; init; } = new();
    public List<AiPublicModel> AvailableModels { get; init; } = new();

    /// <summary>Reads the gateway's channels; the route order is theirs by priority, the models their models.</summary>
    public static async Task<AiGatewayRoutingConnectModel?> LoadAsync()
    {
        try
        {
            var channels = await AiGatewayAdminClient.GetChannelsAsync();
            LastLoadSucceeded = true;
            return new AiGatewayRoutingConnectModel
            {
                Channels = channels,
                RoutingOrderedChannelIds = channels.Where(c => c.Enabled).OrderByDescending(c => c.Priority).Select(c => c.Id).ToList(),
                AvailableModels = channels.Where(c => c.Enabled)
                    .SelectMany(c => (c.Models ?? new List<string>()).Select(m => new AiPublicModel(m, c.Name)))
                    .ToList(),
            };
        }
        catch (Exception)
        {
            LastLoadSucceeded = false;
            return null;
        }
    }
}

/// <summary>A model the gateway offers, with the channel (owner) that serves it.</summary>
public sealed record AiPublicModel(string Id, string Owner);

public static class AiGatewayConfigService
{
    /// <summary>The gateway takes the public API key mode: only subscription channels opened to the public serve.</summary>
    public const string PublicAPIKeyMode = "public_api_key";

    public sealed record GatewayConfig(string AuthHeaderMode, string PublicURL);
}

public static class AiGatewayService
{
    public const string ChannelTypeSubscription = "subscription";
    public const string ChannelStatusHealthy = "healthy";

    /// <summary>How many public channels one setup authorizes at most.</summary>
    public const int PublicChannelGroupSize = 3;

    /// <summary>A disabled channel is "disabled"; else its health as the gateway reports it.</summary>
    public static string DeriveChannelStatus(string? health, bool enabled) =>
        !enabled ? "disabled" : string.IsNullOrEmpty(health) ? "unknown" : health;

    /// <summary>What a probe of a channel's endpoint found.</summary>
    public sealed record RouteEndpointProbe(string ChannelId, bool Reachable);
}

/// <summary>A channel may join a setup route when it is enabled and not reported unhealthy.</summary>
public static class AiGatewayRouteAdmissibility
{
    public static bool IsEligible(AiChannel channel) =>
        channel.Enabled && !string.Equals(channel.DerivedStatus ?? channel.HealthStatus, "unhealthy", StringComparison.OrdinalIgnoreCase);
}

/// <summary>The display names of the clients the Setup command names.</summary>
public static class CurrentClientSetupGuide
{
    public static string DisplayName(string clientKind) => clientKind switch
    {
        "ClaudeCode" => "Claude Code",
        "QwenCode" => "Qwen Code",
        "KimiCli" => "Kimi CLI",
        _ => AiGatewayClientKinds.DisplayName(clientKind) ?? clientKind,
    };
}

/// <summary>The Pi agent client (configured with a primary and a small model).</summary>
public static class PiAgentSetupGuide
{
    public const string ClientKind = "PiAgent";
}

/// <summary>Where a client's key is used: the local proxy address its config will point at (none for an unknown client).</summary>
public sealed record ClientKeyTarget(string ClientKind, string? LocalProxyUrl)
{
    public static ClientKeyTarget For(string clientKind) => new(clientKind, clientKind switch
    {
        "Codex" => AiGatewayConnectService.CodexBaseUrl,
        "ClaudeCode" or "QwenCode" or "KimiCli" or "CodeBuddy" or "OpenCode" or "Crush" => AiGatewayConnectService.GatewayBaseUrl,
        _ => null,
    });
}

/// <summary>Whether the setup may prefill models for a target: without a local proxy it is blocked.</summary>
public abstract record InputPrefillReadiness
{
    public sealed record Ready : InputPrefillReadiness;

    public sealed record PolicyBlocked(AiGatewayConnectService.DiscoveryFallbackPolicy.Reason Reason) : InputPrefillReadiness;
}

public static class InputPrefillReadinessEvaluator
{
    public static InputPrefillReadiness EvaluateNonBlocking(ClientKeyTarget target) =>
        target.LocalProxyUrl == null
            ? new InputPrefillReadiness.PolicyBlocked(AiGatewayConnectService.DiscoveryFallbackPolicy.Reason.MissingProxy)
            : new InputPrefillReadiness.Ready();
}

/// <summary>What a model prefill found: the models and who answered them (empty when the gateway did).</summary>
public sealed record ClientModelPrefillResult(IReadOnlyList<string> Models, string Owner, bool Discovered);

/// <summary>Prefills a client's models: the models the gateway's channels serve, else those the client's config names.</summary>
public static class ClientModelPrefillService
{
    public const string HttpUpstreamTired = "http-upstream-tiered";
    public const string HttpUpstreamModels = "http-upstream-models";
    public const string LocalClientConfigProbe = "local-client-config";
    public const string DefaultAnthropicRouted = "anthropic-routed";

    public sealed record Request(ClientKeyTarget Target, Guid ProbeId, object Registry, int Generation, string CoreStatus,
        params string[] Sources)
    {
        public bool Has => Target.LocalProxyUrl != null && Sources.Length > 0;
    }

    /// <summary>A target with a proxy discovers its models through the gateway.</summary>
    public static bool IsDiscovery(ClientKeyTarget target) => target.LocalProxyUrl != null;

    public static async Task<ClientModelPrefillResult> Compute(Request request)
    {
        var channels = await AiGatewayAdminClient.GetChannelsAsync();
        var models = channels.Where(c => c.Enabled)
            .SelectMany(c => (c.Models is { Count: > 0 } ? c.Models : c.DiscoveredModels) ?? new List<string>())
            .Distinct(StringComparer.Ordinal)
            .ToList();
        return new ClientModelPrefillResult(models, string.Empty, IsDiscovery(request.Target));
    }
}

/// <summary>The prefill as the Setup command applies it.</summary>
public sealed record LegacyModelPrefillResult(bool Apply, bool DiscoveryActive, string Owner, IReadOnlyList<string> Models)
{
    public static readonly LegacyModelPrefillResult NoOp = new(false, false, string.Empty, Array.Empty<string>());

    public static LegacyModelPrefillResult From(ClientModelPrefillResult prefill) =>
        new(true, prefill.Discovered, prefill.Owner, prefill.Models);
}

public static class ClaudeOAuthService
{
    /// <summary>The upstream kind of a channel signed in with a Claude account.</summary>
    public const string UpstreamKind = "claude_oauth";
}

public static class AiClaudeOAuthEndpointService
{
    public const string StatusMissingModelField = "missing_model_field";
}

public sealed record AiChannelTierModels(string? ModelOpus, string? ModelSonnet, string? ModelHaiku);

public sealed record AiChannelTierEndpointsResponse(string Status, AiChannelTierModels? Upstream);

public sealed record AiChannelTierEndpointsResult(AiChannelTierEndpointsResponse? Response);

public static class BackgroundFnsService
{
    /// <summary>The Claude tier models a channel serves, read from its models (opus / sonnet / haiku in the name).</summary>
    public static async Task<AiChannelTierEndpointsResult> RequestAiChannelTierEndpointsAsync(string channelId)
    {
        var channel = (await AiGatewayAdminClient.GetChannelsAsync()).FirstOrDefault(c => c.Id == channelId);
        if (channel == null)
        {
            return new AiChannelTierEndpointsResult(null);
        }

        var models = channel.Models ?? new List<string>();
        string? Tier(string tier) => models.FirstOrDefault(m => m.Contains(tier, StringComparison.OrdinalIgnoreCase));
        var upstream = new AiChannelTierModels(Tier("opus"), Tier("sonnet"), Tier("haiku"));
        var status = upstream is { ModelOpus: null, ModelSonnet: null, ModelHaiku: null }
            ? AiClaudeOAuthEndpointService.StatusMissingModelField
            : "ok";
        return new AiChannelTierEndpointsResult(new AiChannelTierEndpointsResponse(status, upstream));
    }
}

public static class RouteMessages
{
    public const string TierRoutingMissingUpstreamModel = "The channel names no Claude tier model (opus, sonnet or haiku).";

    /// <summary>The tier models Claude Code's settings name (env ANTHROPIC_DEFAULT_*_MODEL), when it has them.</summary>
    public static ClaudeTierModels? ReadClaudeCodeTierModels()
    {
        var env = new ClaudeSettingsStore().Env();
        string? Read(string name) => AiClientJsonFile.Str(env?[name]);
        var tiers = new ClaudeTierModels(Read("ANTHROPIC_DEFAULT_OPUS_MODEL"), Read("ANTHROPIC_DEFAULT_SONNET_MODEL"),
            Read("ANTHROPIC_DEFAULT_HAIKU_MODEL"));
        return tiers is { Opus: null, Sonnet: null, Haiku: null } ? null : tiers;
    }
}

public static class AiGatewayModel
{
    /// <summary>" → " and the inner exception's message, when there is one.</summary>
    public static string FormatInnerException(Exception ex) => ex.InnerException == null ? string.Empty : " → " + ex.InnerException.Message;
}

public sealed partial class AiGatewayConnectService
{
    /// <summary>How Claude Code reaches its models: straight through, or routed over the gateway's tier mappings.</summary>
    public enum ClaudeCodeModelMode
    {
        Direct,
        Routed,
    }

    /// <summary>A Claude Code option the page offers (its model mode).</summary>
    public sealed record ClaudeCodeOption(string Name, ClaudeCodeModelMode ModelMode);

    public static class DiscoveryFallbackPolicy
    {
        public enum Reason
        {
            None,
            MissingProxy,
        }
    }

    /// <summary>The route modes a setup group takes.</summary>
    public static class RoutingGroupDecision
    {
        public static string ModeFixed => AiRoutingPolicy.ModeFixed;
        public static string ModeFailover => AiRoutingPolicy.ModeFailover;
    }

    /// <summary>Writes the model mappings of a client's key after its connect (the lane mappings the key's route needs).</summary>
    public static Task<string?> ReconcileClientModelMappingsAsync(string clientKind, string tokenId) =>
        ReconcileLaneMappingCoreAsync(tokenId);

    /// <summary>The same after the key's channels changed; answers the problem, empty when there is none.</summary>
    public static async Task<string> ReconcileClientMappingsForChannelsAsync(string clientKind, string tokenId, IReadOnlyCollection<string> channelIds) =>
        await ReconcileLaneMappingCoreAsync(tokenId) ?? string.Empty;
}
