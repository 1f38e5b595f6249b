/*
 * Handles the Claude Code part of client setup: routing analysis, tier model choice, finishing
 * single and batch setups, and the setup receipt. RefreshSetupRoutingDecision asks
 * AiGatewayClaudeRoutingAnalyzer for candidate channels and a decision over _setupRoutingChannels
 * and _setupLoadBalanceStrategy. It then hands the candidates to RebuildSetupChannelStates, which
 * sets the tier model UI and resets tier picks that are no longer valid. The completion methods
 * refresh cards, write or remove integration receipts and build LastSetupReceipt through
 * BuildSetupReceipt and DescribeReceiptLine. They clear pending verification state and
 * onboardingCompletionGate only when no failure is passed.
 */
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
        // Channel selection is taken in priority order: the ordered ids of a policy draft if one
        // exists, otherwise the all-channels sentinel when "use all" is on, otherwise the ids of
        // the selected chips in chip order.
        var selectedForRouting = _setupPolicyDraft?.OrderedChannelIds.ToList()
            ?? (SetupUseAllChannels
                ? new List<string> {
                    AiGatewayConstants.AllChannelsSelectionSentinel
                  }
                : SetupChannelChips.Where(chip => chip.IsSelected).Select(chip => chip.Id).ToList());
        // Only a Claude Code setup card gets routing analysis; with no card or any other client
        // kind, the routing texts and probe flag are cleared instead.
        if (_setupClient == null
            || !string.Equals(
                _setupClient.ClientKind,
                AiGatewayClientOrder.ClaudeCode,
                StringComparison.Ordinal))
        {
            SetupRoutingDecisionText = null;
            SetupRoutingGroupsText = null;
            SetupRoutingNeedsProbe = false;
            // An empty candidate list hides the tier UI and clears both hints. Because no tier
            // pick can match an empty list, all three tier models are replaced with the planner's
            // defaults for that list.
            RebuildSetupChannelStates(
                Array.Empty<AiGatewayRoutingConnectChannel>());
            return;
        }

        // The candidate list and the decision come from two separate analyzer calls with the same
        // three inputs, so they describe the same channel set.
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

        // Channels that neither have a known direct path nor need model resolution are the ones
        // whose support is still unknown. A probe is offered only when the decision is Unknown and
        // at least one such channel exists.
        _setupSelectedChannelIds = candidateChannels
            .Where(channel => !channel.DirectPathKnown && !channel.NeedsModelResolution)
            .Select(channel => channel.Id)
            .ToList();
        SetupRoutingNeedsProbe =
            decision == RoutingConnectDecision.Unknown
            && _setupSelectedChannelIds.Count > 0;

        // Unknown and any enum value not listed both map to the "unknown" text.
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
        // The group summary is left null when there are no candidates, rather than showing zero
        // counts.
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
        // The base format receives only the direct and mapping counts; the unknown count is
        // appended as a separate suffix only when it is positive. For example, (2, 1, 0) yields
        // just the base text, while (2, 1, 3) adds the suffix filled with 3.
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
        _setupCandidateChannelIds = candidates
            .Select(channel => channel.Id)
            .ToList();

        // Tier models are shown only when there is at least one candidate and the aggregate is not
        // No. The "unknown" hint needs both visible tiers and an Unknown aggregate. The "upstream
        // managed" hint needs candidates and a No aggregate, so with zero candidates neither hint
        // appears.
        var tierAware = AiGatewayClaudeTierPlanner.AggregateTierAware(
            candidates.Select(c => c.ClaudeTierAware));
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
        // Model discovery is flagged when the tier pickers are visible but the planner found no
        // models to offer in them.
        SetupTierNeedsModelDiscovery = SetupShowTierModels
            && planned.Count == 0;

        var defaults = AiGatewayClaudeTierPlanner.DefaultTierModels(planned);
        // Each tier is checked on its own: a pick survives only if it is non-blank and matches a
        // planned model by ordinal comparison; otherwise it takes the planner default for that
        // tier.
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

    /// <summary>
    /// Test hook that feeds channels straight into the state rebuild, skipping the selection lookup
    /// and the decision calculation.
    /// </summary>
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

    /// <summary>
    /// With no failure, the pending verification and the completion gate are dropped; with a
    /// failure they are kept. The receipt's model choice map holds only this card's kind, and a
    /// verification model is looked up only for a failed setup.
    /// </summary>
    private void CompleteClientSetup(
        SingleClientSetup setup,
        bool succeeded,
        AiGatewayOnboardingCompletionOutcome? failure = null)
    {
        if (failure == null)
        {
            _pendingClientVerification = null;
            onboardingCompletionGate?.Cancel();
            onboardingCompletionGate = null;
        }

        RefreshCardState(setup.Card);
        LastSetupReceipt = BuildSetupReceipt(
            [setup.Card],
            setup.RoutingPolicy,
            new Dictionary<string, AiGatewayConnectService.SetupModelChoice>(StringComparer.Ordinal)
            {
                [setup.Card.ClientKind] = setup.ModelChoice
            },
            succeeded,
            failure,
            failure == null ? null : SetupVerificationModel(setup.Card));
        IsSettingUpClient = false;
        RefreshStates();
    }

    private string? SetupVerificationModel(AiGatewayClientCardViewModel card)
    {
        // The model of the gate's pending request wins when it is non-blank; otherwise Codex falls
        // back to its default model and every other client gets null. The gate is only read here
        // on the failure path, where it has not been cleared.
        var request = onboardingCompletionGate?.PendingRequest;
        if (!string.IsNullOrWhiteSpace(request?.Model))
        {
            return request!.Model;
        }

        return string.Equals(card.ClientKind, AiGatewayClientOrder.Codex, StringComparison.Ordinal)
            ? AiGatewayClientValues.DefaultCodexModel
            : null;
    }

    private void ApplyClientResult(
        AiGatewayClientCardViewModel card,
        VelraNo.Services.AiClientActionResult result,
        AiGatewayOnboardingCompletionOutcome completion)
    {
        ApplyClientResult(
            card,
            result.TokenId,
            result.WrittenModel,
            completion);
    }

    private void ApplyClientResult(
        AiGatewayClientCardViewModel card,
        string? tokenId,
        string model,
        AiGatewayOnboardingCompletionOutcome completion)
    {
        // Nothing is stored when the card has no onboarding kind or the token id is blank.
        // Otherwise the receipt is upserted as Verified, with a UTC timestamp in a fixed
        // invariant-culture format and a fingerprint of the card's current token.
        if (!card.OnboardingKind.HasValue || string.IsNullOrWhiteSpace(tokenId))
        {
            return;
        }

        integrationReceiptStore.Upsert(
            new AiGatewayIntegrationReceipt
            {
                ClientKind = ToReceiptClientKind(card.OnboardingKind.Value),
                ConfigPath = card.ConfigPath,
                TokenId = tokenId,
                CredentialFingerprint = ComputeCredentialFingerprint(card.Token()),
                CreatedAt = DateTime.UtcNow.ToString(
                    "yyyy-MM-dd HH:mm:ss",
                    CultureInfo.InvariantCulture),
                GatewayInstance = AiGatewayIntegrationReceiptStore.GatewayInstance,
                VerificationStatus = AiGatewayOnboardingCompletionState.Verified,
                RequestId = completion.RequestId,
                Model = model,
            });
    }

    private void RememberClientSuccess(AiGatewayClientCardViewModel card)
    {
        if (!card.OnboardingKind.HasValue)
        {
            return;
        }

        // A failure while removing the stored receipt is only logged, so the card is still marked
        // ConnectedUnverified below.
        try
        {
            integrationReceiptStore.Remove(ToReceiptClientKind(card.OnboardingKind.Value));
        }
        catch (Exception ex)
        {
            DebugLog.Log(Translate(AppStrings.AiIntegrationReceiptLoadFailedPrefix) + ex.Message);
        }
        card.State = AiClientTakeoverState.ConnectedUnverified;
    }

    private void CompleteClientSetups(
        BatchClientSetup setup,
        AiGatewayOnboardingCompletionOutcome? failure = null)
    {
        foreach (var outcome in setup.Outcomes)
        {
            // First throws if no card has the outcome's client kind, so every outcome must
            // correspond to one of the setup's cards.
            var card = setup.Cards.First(item =>
                string.Equals(item.ClientKind, outcome.ClientKind, StringComparison.Ordinal));
            // A receipt is written only for outcomes whose client kind has a recorded completion;
            // other cards are just refreshed.
            if (completionOutcomesByKeyId.TryGetValue(outcome.ClientKind, out var completion))
            {
                ApplyClientResult(card, outcome.TokenId, outcome.WrittenModel, completion);
            }

            RefreshCardState(card);
        }

        // Success requires no failure, at least one outcome, and one outcome per card. For
        // example, three cards with two outcomes is reported as not succeeded.
        var allSucceeded = failure == null
            && setup.Outcomes.Count > 0
            && setup.Outcomes.Count == setup.Cards.Count;
        // On failure, the written model of the outcome at the current onboarding index is used,
        // falling back to the first outcome's model when that index is out of range or has no
        // model; on success no verification model is set.
        var verificationModel = failure != null
            ? setup.Outcomes.ElementAtOrDefault(_onboardingIndex)?.WrittenModel
                ?? setup.Outcomes.FirstOrDefault()?.WrittenModel
            : null;
        LastSetupReceipt = BuildSetupReceipt(
            setup.Cards,
            setup.RoutingPolicy,
            setup.ModelChoices,
            allSucceeded,
            failure,
            verificationModel);
        // Pending routed setup, onboarding targets and the gate are cleared only on success, which
        // leaves them in place after a failure.
        if (failure == null)
        {
            _pendingRoutedSetup = null;
            _onboardingTargets = null;
            onboardingCompletionGate?.Cancel();
            onboardingCompletionGate = null;
        }

        IsSettingUpClient = false;
        RefreshStates();
    }

    private string? ReceiptModel(
        AiGatewayClientCardViewModel card,
        AiGatewayConnectService.SetupModelChoice? modelChoice,
        string? writtenModel)
    {
        // For Claude Code with no written model and no tier choice, the current setup tier picks
        // are used, Sonnet first, then Opus, then Haiku.
        if (card.OnboardingKind == AiGatewayOnboardingClientKind.ClaudeCode
            && string.IsNullOrWhiteSpace(writtenModel)
            && modelChoice is not AiGatewayConnectService.SetupModelChoice.ClaudeTiers)
        {
            return SetupSonnetModel ?? SetupOpusModel ?? SetupHaikuModel;
        }

        // Otherwise a non-blank written model always wins over anything derived from the choice.
        if (!string.IsNullOrWhiteSpace(writtenModel))
        {
            return writtenModel;
        }

        // An empty ModelList does not match its arm and falls through to the first setup model
        // candidate. For tiers, Sonnet null with Opus set returns Opus.
        return modelChoice switch
        {
            AiGatewayConnectService.SetupModelChoice.Primary primary => primary.Model,
            AiGatewayConnectService.SetupModelChoice.ModelList { Models.Count: > 0 } list =>
                list.Models[0],
            AiGatewayConnectService.SetupModelChoice.ClaudeTiers tiers =>
                tiers.Tiers.Sonnet ?? tiers.Tiers.Opus ?? tiers.Tiers.Haiku,
            _ => SetupModelCandidates.FirstOrDefault()
        };
    }

    private AiGatewayClientSetupReceipt BuildSetupReceipt(
        IReadOnlyList<AiGatewayClientCardViewModel> cards,
        AiRoutingPolicy routingPolicy,
        IReadOnlyDictionary<string, AiGatewayConnectService.SetupModelChoice> modelChoices,
        bool succeeded = false,
        AiGatewayOnboardingCompletionOutcome? failure = null,
        string? verificationModel = null)
    {
        // Channel names keep the policy's order. Failover mode joins them with the receipt
        // separator and other modes use the list separator.
        var channelNames = routingPolicy.ChannelIds
            .Select(channelId => ChannelDisplayName(channelId))
            .ToList();
        var lines = cards
            .Select(card => new AiGatewayClientSetupReceiptLine(
                card.ClientName,
                DescribeReceiptLine(
                    card,
                    routingPolicy,
                    modelChoices.GetValueOrDefault(card.ClientKind))))
            .ToList();
        var separator = routingPolicy.Mode == AiRoutingPolicy.ModeFailover
            ? AiGatewayClientValues.ReceiptSeparator
            : AiGatewayClientValues.ReceiptListSeparator;
        // The mode label is looked up by prefixing the routing mode to a translation key; the
        // second flag is always passed as false from here.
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
        // A card still in NotConnected is described as a first setup; every other state uses the
        // "keep default" text.
        var state = card.State == AiClientTakeoverState.NotConnected
            ? Translate(AppStrings.AiSetupReceiptFirstSetup)
            : Translate(AppStrings.AiSetupReceiptKeepDefault);
        var labelSeparator = AiGatewayClientValues.ReceiptLabelSeparator;
        // A dual choice with no small model shows the placeholder in its place.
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
        // Non-Claude clients: the multi-model client gets the whole candidate list, Codex and Kimi
        // CLI get the first candidate as primary, and any empty case or other client gets None.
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
        // No tier mapping is built when routing is unknown or there are no candidates.
        if (decision is RoutingConnectDecision.Unknown or RoutingConnectDecision.NoCandidates)
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        // Channels are filtered by membership, so they keep the order of _setupRoutingChannels
        // rather than the order of channelIds.
        var selected = channelIds.ToHashSet(StringComparer.Ordinal);
        var channels = _setupRoutingChannels
            .Where(channel => selected.Contains(channel.Id))
            .ToList();
        // When the planner reports that none of these channels needs mappings, no model choice is
        // written.
        if (!AiGatewayClaudeTierPlanner.RequiresMappings(channels))
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        // The tier defaults come from the planner's candidates for the filtered channels, while
        // the original channelIds list is carried along unchanged.
        return new AiGatewayConnectService.SetupModelChoice.ClaudeTiers(
            AiGatewayClaudeTierPlanner.DefaultTierModels(
                AiGatewayClaudeTierPlanner.TierModelCandidates(channels)),
            channelIds);
    }

    private static bool SameRoutingPolicy(AiRoutingPolicy? left, AiRoutingPolicy? right)
    {
        // The same reference, including both being null, counts as equal; after that, a single
        // null makes the policies differ.
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        // Channel ids are compared in order, so [a, b] and [b, a] are different policies, and the
        // mode is compared ordinally.
        return left != null
            && right != null
            && string.Equals(left.Mode, right.Mode, StringComparison.Ordinal)
            && left.ChannelIds.SequenceEqual(right.ChannelIds, StringComparer.Ordinal)
            && left.LowAllowanceThreshold == right.LowAllowanceThreshold;
    }

    /// <summary>
    /// Copies every listed field of the existing token into an update request, so an update built
    /// from it keeps the token's current limits, routing and expiry.
    /// </summary>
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
            // Settings are saved only when a binding was actually removed; any exception is logged
            // and swallowed, so callers never see a failure.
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
