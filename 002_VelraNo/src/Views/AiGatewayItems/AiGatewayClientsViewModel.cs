using System.Globalization;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Resources.Languages;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>
    /// Refreshes the Claude Code routing decision and the chosen tier models
    /// for the current channel selection and setup card.
    /// </summary>
    private void RefreshSetupRoutingDecision()
    {
        var selectedForRouting = _setupPolicyDraft?.OrderedChannelIds.ToList()
            ?? (SetupUseAllChannels
                ? new List<string> {
                    AiGatewayConstants.AllChannelsSelectionSentinel
                  }
                : SetupChannelChips.Where(chip => chip.IsSelected).Select(chip => chip.Id).ToList());
        if (_setupClient == null
            || !string.Equals(
                _setupClient.ClientKind,
                AiGatewayClientOrder.ClaudeCode,
                StringComparison.Ordinal))
        {
            SetupRoutingDecisionText = null;
            SetupRoutingGroupsText = null;
            SetupRoutingNeedsProbe = false;
            RebuildSetupChannelStates(
                Array.Empty<AiGatewayRoutingConnectChannel>());
            return;
        }

        var candidateChannels = AiGatewayClaudeRoutingAnalyzer
            .CandidateChannels(
                _setupRoutingChannels,
                selectedForRouting,
                _setupLoadBalanceStrategy)
            .ToList();
        var decision = AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(
            _setupRoutingChannels,
            selectedForRouting,
            _setupLoadBalanceStrategy);

        _setupSelectedChannelIds = candidateChannels
            .Where(channel => channel.AcceptsClaudeNames is null)
            .Select(channel => channel.Id)
            .ToList();
        SetupRoutingNeedsProbe =
            decision == RoutingConnectDecision.Unknown
            && _setupSelectedChannelIds.Count > 0;

        SetupRoutingDecisionText = decision switch
        {
            RoutingConnectDecision.DirectSupported =>
                Translate(AppStrings.AiSetupClaudeDecisionDirect),
            RoutingConnectDecision.Mixed =>
                Translate(AppStrings.AiSetupClaudeDecisionMixed),
            RoutingConnectDecision.MappingRequired =>
                Translate(AppStrings.AiSetupClaudeDecisionMapping),
            RoutingConnectDecision.Unknown =>
                Translate(AppStrings.AiSetupClaudeDecisionUnknown),
            RoutingConnectDecision.NoCandidates =>
                Translate(AppStrings.AiSetupClaudeDecisionNone),
            _ => Translate(AppStrings.AiSetupClaudeDecisionUnknown)
        };

        var groups = AiGatewayClaudeRoutingAnalyzer.CountGroups(candidateChannels);
        SetupRoutingGroupsText = candidateChannels.Count == 0
            ? null
            : FormatGroups(groups.Direct, groups.Mapping, groups.Unknown);

        RebuildSetupChannelStates(candidateChannels);
    }

    internal static string FormatGroups(
        int direct,
        int mapping,
        int unknown)
    {
        var text = string.Format(
            Translate(AppStrings.AiSetupClaudeCandidateGroups),
            direct,
            mapping);
        if (unknown > 0)
        {
            text += string.Format(
                Translate(AppStrings.AiSetupClaudeCandidateGroupsUnknownSuffix),
                unknown);
        }

        return text;
    }

    private void RebuildSetupChannelStates(
        IReadOnlyList<AiGatewayRoutingConnectChannel> candidates)
    {
        var tierAware = AiGatewayClaudeTierPlanner.AggregateTierAware(
            candidates.Select(c => c.TierAware ?? string.Empty));
        SetupShowTierModels =
            candidates.Count > 0 && tierAware != ClaudeTierAware.No;
        SetupTierAwareHint = SetupShowTierModels
            && tierAware == ClaudeTierAware.Unknown
            ? Translate(AppStrings.AiSetupClaudeTierAwareUnknown)
            : null;
        SetupTierUpstreamManagedHint =
            candidates.Count > 0
            && tierAware == ClaudeTierAware.No
            ? Translate(AppStrings.AiSetupClaudeTierUpstreamManaged)
            : null;

        var planned =
            AiGatewayClaudeTierPlanner.TierModelCandidates(candidates);
        SetupTierModelCandidates = planned;
        SetupTierNeedsModelDiscovery = SetupShowTierModels
            && planned.Count == 0;

        var defaults = AiGatewayClaudeTierPlanner.DefaultTierModels(planned);
        if (!IsValidTierModel(SetupOpusModel, planned))
        {
            SetupOpusModel = defaults.Opus;
        }

        if (!IsValidTierModel(SetupSonnetModel, planned))
        {
            SetupSonnetModel = defaults.Sonnet;
        }

        if (!IsValidTierModel(SetupHaikuModel, planned))
        {
            SetupHaikuModel = defaults.Haiku;
        }
    }

    internal void AnalyzeClaudeCodeRoutingForTest(
        IReadOnlyList<AiGatewayRoutingConnectChannel> channels)
    {
        RebuildSetupChannelStates(channels);
    }

    private static bool IsValidTierModel(
        string? value,
        IReadOnlyList<string> candidates) =>
        !string.IsNullOrWhiteSpace(value)
        && candidates.Contains(value, StringComparer.Ordinal);

    private AiGatewayClientSetupReceipt BuildSetupReceipt(
        IReadOnlyList<AiGatewayClientCardViewModel> cards,
        AiRoutingPolicy routingPolicy,
        IReadOnlyDictionary<string, AiGatewayConnectService.SetupModelChoice> modelChoices,
        bool succeeded = false,
        AiGatewayOnboardingCompletionOutcome? failure = null,
        string? verificationModel = null)
    {
        var channelNames = routingPolicy.ChannelIds
            .Select(channelId => ChannelDisplayName(channelId))
            .ToList();
        var lines = cards
            .Select(card => new AiGatewayClientSetupReceiptLine(
                card.DisplayName,
                DescribeReceiptLine(
                    card,
                    routingPolicy,
                    modelChoices.GetValueOrDefault(card.ClientKind))))
            .ToList();
        var separator = routingPolicy.Mode == AiRoutingPolicy.ModeFailover
            ? AiGatewayClientValues.ReceiptSeparator
            : AiGatewayClientValues.ReceiptListSeparator;
        return new AiGatewayClientSetupReceipt(
            LanguageManager.GetTranslatedText(
                AiGatewayClientValues.RoutingModeKeyPrefix + routingPolicy.Mode),
            string.Join(separator, channelNames),
            lines,
            succeeded,
            false,
            failure?.ErrorCode,
            failure?.SuggestedActions,
            verificationModel);
    }

    private string DescribeReceiptLine(
        AiGatewayClientCardViewModel card,
        AiRoutingPolicy routingPolicy,
        AiGatewayConnectService.SetupModelChoice? modelChoice)
    {
        var state = card.State == AiClientTakeoverState.NotConnected
            ? Translate(AppStrings.AiSetupReceiptFirstSetup)
            : Translate(AppStrings.AiSetupReceiptKeepDefault);
        var labelSeparator = AiGatewayClientValues.ReceiptLabelSeparator;
        var detail = modelChoice switch
        {
            AiGatewayConnectService.SetupModelChoice.Primary primary =>
                Translate(AppStrings.AiSetupReceiptPrimaryModel) + labelSeparator + primary.Model,
            AiGatewayConnectService.SetupModelChoice.DualPrimarySmall dual =>
                Translate(AppStrings.AiSetupReceiptPrimaryModel) + labelSeparator + dual.PrimaryModel
                + AiGatewayClientValues.ReceiptSeparator
                + Translate(AppStrings.AiSetupReceiptSmallModel) + labelSeparator
                + (dual.SmallModel ?? AiGatewayClientValues.NoModelPlaceholder),
            AiGatewayConnectService.SetupModelChoice.ModelList list =>
                Translate(AppStrings.AiSetupReceiptModels) + labelSeparator
                + string.Join(AiGatewayClientValues.ModelListSeparator, list.Models),
            AiGatewayConnectService.SetupModelChoice.ClaudeTiers =>
                Translate(AppStrings.AiSetupClaudeDecisionMapping),
            _ => string.Equals(card.ClientKind, AiGatewayClientOrder.ClaudeCode, StringComparison.Ordinal)
                ? AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(
                        _setupRoutingChannels,
                        routingPolicy.ChannelIds,
                        _setupLoadBalanceStrategy) switch
                    {
                        RoutingConnectDecision.DirectSupported =>
                            Translate(AppStrings.AiSetupClaudeDecisionDirect),
                        RoutingConnectDecision.Mixed =>
                            Translate(AppStrings.AiSetupClaudeDecisionMixed),
                        RoutingConnectDecision.MappingRequired =>
                            Translate(AppStrings.AiSetupClaudeDecisionMapping),
                        RoutingConnectDecision.NoCandidates =>
                            Translate(AppStrings.AiSetupClaudeDecisionNone),
                        _ => Translate(AppStrings.AiSetupClaudeDecisionUnknown)
                    }
                : Translate(AppStrings.AiSetupReceiptKeepDefault)
        };

        return state + AiGatewayClientValues.ReceiptSeparator + detail;
    }

    private AiGatewayConnectService.SetupModelChoice BuildSetupModelChoice(
        AiGatewayClientCardViewModel card,
        IReadOnlyList<string> channelIds)
    {
        if (!string.Equals(card.ClientKind, AiGatewayClientOrder.ClaudeCode, StringComparison.Ordinal))
        {
            if (string.Equals(card.ClientKind, AiGatewayClientOrder.MultiModelClient, StringComparison.Ordinal))
            {
                return SetupModelCandidates.Count != 0
                    ? new AiGatewayConnectService.SetupModelChoice.ModelList(SetupModelCandidates)
                    : new AiGatewayConnectService.SetupModelChoice.None();
            }

            if (card.OnboardingKind is AiGatewayOnboardingClientKind.Codex
                or AiGatewayOnboardingClientKind.KimiCli)
            {
                var model = SetupModelCandidates.FirstOrDefault();
                return model == null
                    ? new AiGatewayConnectService.SetupModelChoice.None()
                    : new AiGatewayConnectService.SetupModelChoice.Primary(model);
            }

            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        var decision = AiGatewayClaudeRoutingAnalyzer.AnalyzeClaudeCodeRouting(
            _setupRoutingChannels,
            channelIds,
            _setupLoadBalanceStrategy);
        if (decision is RoutingConnectDecision.Unknown or RoutingConnectDecision.NoCandidates)
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        var selected = channelIds.ToHashSet(StringComparer.Ordinal);
        var channels = _setupRoutingChannels
            .Where(channel => selected.Contains(channel.Id))
            .ToList();
        if (!AiGatewayClaudeTierPlanner.RequiresMappings(channels))
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        return new AiGatewayConnectService.SetupModelChoice.ClaudeTiers(
            AiGatewayClaudeTierPlanner.DefaultTierModels(
                AiGatewayClaudeTierPlanner.TierModelCandidates(channels)),
            channelIds);
    }

    private static bool SameRoutingPolicy(AiRoutingPolicy? left, AiRoutingPolicy? right)
    {
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        return left != null
            && right != null
            && string.Equals(left.Mode, right.Mode, StringComparison.Ordinal)
            && left.ChannelIds.SequenceEqual(right.ChannelIds, StringComparer.Ordinal)
            && left.LowAllowanceThreshold == right.LowAllowanceThreshold;
    }

    private static UpdateTokenRequest ToUpdateTokenRequest(TokenInfo token) =>
        new()
        {
            Name = token.Name,
            Description = token.Description,
            AllowedModels = token.AllowedModels,
            AllowedChannels = token.AllowedChannels,
            RoutingPolicy = token.RoutingPolicy,
            SubscriptionAccountId = token.SubscriptionAccountId,
            RequestsPerMinute = token.RequestsPerMinute,
            TokensPerMinute = token.TokensPerMinute,
            RequestsPerDay = token.RequestsPerDay,
            TokensPerDay = token.TokensPerDay,
            MaxRequests = token.MaxRequests,
            MaxTokens = token.MaxTokens,
            MaxCostUsd = token.MaxCostUsd,
            ExpiresAt = token.ExpiresAt,
        };

    private static void RemoveClientBinding(string clientName)
    {
        try
        {
            if (UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.Remove(clientName))
            {
                UISettingsService.Instance.SaveSync();
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("Failed to remove AI gateway client binding: " + ex.Message);
        }
    }
}
