/*
 * Creates or reuses a gateway connect key and writes role-to-model mappings onto it, based on the
 * channels the client binding points at. Claude clients get tier mappings planned from a routing
 * analysis of the bound channels under the saved load-balance strategy. Other client kinds map
 * every catalog role to one default model. Creating a new key and per-key role reconciliation both
 * check connect operation guards first. Mapping failures are logged and returned as an outcome
 * description, or swallowed, rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

#nullable enable

namespace VelraNo.Services
{
public sealed partial class AiGatewayConnectService
{
    /// <summary>
    /// Returns the empty outcome unless three things hold: the routing decision is AutoApply or
    /// ReconcileMapping, the candidate channels need mappings, and the planner yields at least one
    /// plan. The first count is the number of plans. The second count is the same number when the
    /// write reports false, and zero otherwise: three plans with a failed write give (3, 3, false).
    /// </summary>
    private static async Task<ClaudeMappingWriteOutcome> ReconcileManagedClaudeRoleMappingsAsync(
        IReadOnlyCollection<string> bindKeyIds,
        ClaudeTierModels userProvided,
        string keyId)
    {
        var emptyOutcome = new ClaudeMappingWriteOutcome(0, 0, false);
        var settings = await GetRoutingSettingsAsync();
        var strategy = settings?.RoutingSettings.LoadBalanceStrategy
            ?? RoutingStrategyPolicy.DefaultLoadBalanceStrategy;
        // The channels are materialized once because both the routing decision and the candidate
        // selection enumerate them.
        var channels = ToRoutingConnectChannels(await GetChannelsAsync()).ToList();
        var decision = AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(channels, bindKeyIds, strategy);
        if (decision != RoutingConnectDecision.AutoApply
            && decision != RoutingConnectDecision.ReconcileMapping) return emptyOutcome;
        var candidateChannels =
            AiGatewayClaudeRoutingAnalyzer.CandidateChannels(channels, bindKeyIds, strategy).ToList();
        if (!AiGatewayClaudeTierPlanner.RequiresMappings(candidateChannels)) return emptyOutcome;
        // Only the first candidate channel feeds the mapping planner. FirstOrDefault yields null
        // if the list is empty.
        var primary = candidateChannels.FirstOrDefault();
        var plans = AiGatewayClaudeMappingPlanner.Plan(userProvided, ToConnectChannel(primary));
        if (plans.Count == 0) return emptyOutcome;
        var triples = plans.Select(p => (p.SourceModel, p.TargetChannelId, p.TargetModel)).ToList();
        var written = await ReconcileManagedModelMappingsAsync(keyId, ClaudeClientKind, triples, true, null, null);
        return new ClaudeMappingWriteOutcome(plans.Count, written ? 0 : plans.Count, false);
    }

    /// <summary>
    /// An existing key is returned as is with its plaintext, and its third value is false. Both
    /// creation branches call createToken when one is supplied, and otherwise the backend under the
    /// current connect lease; their third value is true.
    /// </summary>
    private static async Task<ConnectTokenResult> CreateConnectTokenAsync(
        SetupKeyChoice choice,
        Func<CreateTokenRequest, Task<TokenCreationResponse>>? createToken = null)
    {
        // Reusing an existing key needs no guards. Creating a key without them throws the takeover
        // gate exception before any request is made.
        if (choice is not SetupKeyChoice.Existing && !HasConnectOperationGuards())
            throw new AiGatewayTakeoverGateException();
        switch (choice)
        {
            case SetupKeyChoice.Existing existing:
                return new ConnectTokenResult(existing.Plaintext, existing.Id, false);
            case SetupKeyChoice.CreateNew created:
            {
                // The lease is read here, before the lambda is built, so the backend call uses the
                // lease in effect at this point. A missing lease becomes the default value.
                var connectLease = CurrentConnectLease.Value.GetValueOrDefault();
                Func<CreateTokenRequest, Task<TokenCreationResponse>> create =
                    createToken ?? (request => CreateTokenViaBackendAsync(connectLease, request));
                var response = await create(new CreateTokenRequest
                {
                    Name = created.Name,
                    Description = string.IsNullOrWhiteSpace(created.Description) ? null : created.Description,
                    ClientKind = null,
                    AllowedChannels = created.AllowedChannels is null
                        ? null
                        : new List<string>(created.AllowedChannels)
                });
                // A response without Info produces an empty key id rather than null.
                return new ConnectTokenResult(response.Token, response.Info?.Id ?? string.Empty, true);
            }
            // Unlike plain creation, the routed variant always copies its allowed channels. It
            // also sends a routing policy and stamps the key with the setup marker as its manager.
            case SetupKeyChoice.CreateNewRouted routed:
            {
                var connectLease = CurrentConnectLease.Value.GetValueOrDefault();
                Func<CreateTokenRequest, Task<TokenCreationResponse>> create =
                    createToken ?? (request => CreateTokenViaBackendAsync(connectLease, request));
                var response = await create(new CreateTokenRequest
                {
                    Name = routed.Name,
                    Description = string.IsNullOrWhiteSpace(routed.Description) ? null : routed.Description,
                    ClientKind = null,
                    AllowedChannels = new List<string>(routed.AllowedChannels),
                    RoutingPolicy = routed.RoutingPolicy,
                    ManagedBy = AiGatewaySetupMarker.Value
                });
                return new ConnectTokenResult(response.Token, response.Info?.Id ?? string.Empty, true);
            }
            default:
                throw new InvalidOperationException($"VelraNo.AI disconnect cannot create a connect token {choice}");
        }
    }

    /// <summary>
    /// Returns null when there is nothing to do or the write succeeded, and a failure description
    /// otherwise. Empty inputs and missing guards also return null; missing guards are logged as
    /// well.
    /// </summary>
    private static async Task<string?> ReconcileManagedRoleMappingsForKeyAsync(
        IReadOnlyCollection<string> bindKeyIds,
        string keyId,
        string clientKind)
    {
        if (string.IsNullOrEmpty(keyId) || string.IsNullOrEmpty(clientKind)) return null;
        if (bindKeyIds.Count == 0) return null;
        if (!HasConnectOperationGuards())
        {
            DebugLog.Log(
                ManagedRoleMappingGuardMissing,
                ManagedRoleMappingComponent,
                CodexConnectReconcileSeverity);
            return null;
        }
        try
        {
            // For Claude, default tier models come from the routing analyzer's candidate channels
            // and are written by the Claude-specific writer.
            if (string.Equals(clientKind, ClaudeClientKind, StringComparison.Ordinal))
            {
                var settings = await GetRoutingSettingsAsync();
                var strategy = settings?.RoutingSettings.LoadBalanceStrategy
                    ?? RoutingStrategyPolicy.DefaultLoadBalanceStrategy;
                var channels = ToRoutingConnectChannels(await GetChannelsAsync());
                var tiers = AiGatewayClaudeTierPlanner.DefaultTierModels(
                    AiGatewayClaudeTierPlanner.TierModelCandidates(
                        AiGatewayClaudeRoutingAnalyzer.CandidateChannels(channels, bindKeyIds, strategy).ToList()));
                var outcome = await WriteManagedClaudeRoleMappingsAsync(keyId, bindKeyIds, tiers);
                return DescribeMappingOutcome(outcome);
            }
            var roles = ManagedRoleCatalog.RolesFor(clientKind);
            if (roles == null || roles.Length == 0) return null;
            // Other client kinds filter channels only by membership in bindKeyIds, without
            // consulting the routing strategy.
            var candidates = AiGatewayClaudeTierPlanner.TierModelCandidates(
                ToRoutingConnectChannels(await GetChannelsAsync())
                    .Where(channel => bindKeyIds.Contains(channel.Id)));
            if (candidates.Count == 0) return null;
            // The Sonnet tier default is used if there is one; otherwise the first candidate is.
            // With candidates [a, b] and no Sonnet default, every role maps to a.
            var defaultModel = AiGatewayClaudeTierPlanner.DefaultTierModels(candidates).Sonnet ?? candidates[0];
            var triples = roles.Select(role => (role.SourceModel, role.Role, defaultModel)).ToList();
            var written = await ReconcileManagedModelMappingsAsync(keyId, clientKind, triples, false, null, null);
            // A failed write is reported as a single failure (1, 1), however many roles were sent.
            return written ? null : DescribeMappingOutcome(new ClaudeMappingWriteOutcome(1, 1, false));
        }
        catch (Exception ex)
        {
            DebugLog.Log(
                ManagedRoleMappingFailure + clientKind + ManagedRoleMappingFailureMiddle + ex.Message,
                ManagedRoleMappingComponent,
                CodexConnectReconcileSeverity);
            // Exceptions produce the same single-failure description as a failed write.
            return DescribeMappingOutcome(new ClaudeMappingWriteOutcome(1, 1, false));
        }
    }

    public static async Task ReconcileManagedBindingMappingsIfEnabledAsync(
        IReadOnlyDictionary<string, AiGatewayClientBinding>? baselineBindings,
        string bindKeyId,
        string? clientKind,
        Func<ModelMappingReconcileRequest, Task<ModelMappingReconcileResponse>>? reconcileMappings,
        Func<string, string, string, Task<List<AiModelMapping>>>? upsertMapping,
        Func<string, Task>? refreshBoundModels)
    {
        try
        {
            // When no baseline is passed, the bindings saved in UI settings are used.
            baselineBindings ??= UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings;
            // If the key is absent, bound stays null and the next check decides; the dereference
            // after it relies on that check passing.
            baselineBindings.TryGetValue(bindKeyId, out var bound);
            if (!IsAutoReconciledManagedBinding(bound, clientKind)) return;
            DebugLog.Log(
                CodexConnectReconcileAttempt + bindKeyId + CodexConnectReconcileKeyIdMiddle + bound!.KeyId,
                CodexConnectReconcileComponent,
                CodexConnectReconcileSeverity);
            // Roles retargeted by a key change are cleaned up first, and bound models are
            // refreshed only after that.
            await CleanupManagedRolesRetargetedByKeyChangeAsync(
                bindKeyId, bound.KeyId, reconcileMappings, upsertMapping);
            await ReconcileBoundManagedModelsIfNeededAsync(
                bindKeyId, baselineBindings, refreshBoundModels);
        }
        catch (Exception ex)
        {
            DebugLog.Log(
                CodexConnectReconcileFailure + bindKeyId + CodexConnectReconcileFailureMiddle + ex.Message,
                CodexConnectReconcileComponent,
                CodexConnectReconcileSeverity);
        }
    }
}
}
