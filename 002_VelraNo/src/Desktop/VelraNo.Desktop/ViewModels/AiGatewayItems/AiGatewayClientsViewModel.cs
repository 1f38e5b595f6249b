/*
 * Drives the AI Gateway "Clients" sub-page: it opens and fills a setup modal for one client card
 * or a batch of cards, turns the modal's fields into a model choice, and edits a draft routing
 * policy for one key. Setup prunes stale channel chips, picks the local proxy URL, fills the
 * title, hint, channel chips and model candidates, then starts background probes for tier models
 * and model prefill. Those probes run on the UI dispatcher and write into the form only when
 * IsApplyingSetup is still set and SetupTitle still equals the title captured when the modal
 * opened. CancelSetupClient and ResetSetupForm return the modal's fields and private snapshots to
 * defaults. The change-route editor keeps a draft AiRoutingPolicy; every mode change, toggle or
 * move rebuilds the row collection from that draft and raises change notices for the computed
 * display properties. BuildRoutingUpdateRequest copies a token's settings into an update request
 * that carries the new policy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Controls;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// "Clients" sub-page for the AI Gateway page: client cards, the setup modal
/// and the per-key channel routing editor.
/// </summary>
public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>Opacity of the focused card's accent bar.</summary>
    [ObservableProperty] private double _focusedClientPulseOpacity = 1.0;

    /// <summary>
    /// Set to true on Setup's single-card path; the background probe callbacks check it, together
    /// with SetupTitle, before writing their results into the form.
    /// </summary>
    [ObservableProperty] private bool _isApplyingSetup;

    /// <summary>
    /// True when the modal was opened for the batch selection rather than for a single card.
    /// </summary>
    [ObservableProperty] private bool _setupIsBatch;

    /// <summary>
    /// Localized hint that Setup picks from the state of the card's managed key, or from the batch
    /// key count.
    /// </summary>
    [ObservableProperty] private string? _setupHint;

    /// <summary>
    /// Shown in the modal; the prefill callback also writes its non-empty Owner text here.
    /// </summary>
    [ObservableProperty] private string? _setupErrorMessage;

    [ObservableProperty] private string? _setupRoutingDecisionText;

    [ObservableProperty] private string? _setupRoutingGroupsText;

    /// <summary>
    /// Setup resets this to false on each open.
    /// </summary>
    [ObservableProperty] private bool _setupRoutingNeedsProbe;

    /// <summary>
    /// Set in Setup from ClientModelPrefillService.IsDiscovery for the card's key target.
    /// </summary>
    [ObservableProperty] private bool _setupIsProbing;

    [ObservableProperty] private bool _setupShowAdvanced;

    /// <summary>
    /// When false, BuildSetupModelChoice returns None in ClaudeTiers mode even if the tier fields
    /// hold values; Setup sets it to true only for a Claude Code card whose selected option uses
    /// routed model mode.
    /// </summary>
    [ObservableProperty] private bool _setupShowTierModels;

    [ObservableProperty] private string? _setupTierAwareHint;

    [ObservableProperty] private string? _setupTierUpstreamManagedHint;

    /// <summary>
    /// Reset to an empty array on reset and on each single-card open.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<string> _setupTierModelCandidates = Array.Empty<string>();

    /// <summary>
    /// The three tier fields are filled by the tier-endpoint probe or by the offline tier read;
    /// null means no model chosen for that tier.
    /// </summary>
    [ObservableProperty] private string? _setupOpusModel;

    [ObservableProperty] private string? _setupSonnetModel;

    [ObservableProperty] private string? _setupHaikuModel;

    /// <summary>
    /// Starts true for routed Claude Code; cleared when the tier probe finishes for the same modal,
    /// when no probe channel exists, or on the offline path.
    /// </summary>
    [ObservableProperty] private bool _setupTierNeedsModelDiscovery;

    /// <summary>
    /// Set to true when the key target is a discovery target; the prefill callback clears it when
    /// its result reports DiscoveryActive.
    /// </summary>
    [ObservableProperty] private bool _setupIsDiscoveringModels;

    /// <summary>
    /// Prefilled from the card's TargetTokenName on the single-card path.
    /// </summary>
    [ObservableProperty] private string _setupNewName = string.Empty;

    /// <summary>
    /// Maps the form fields to a SetupModelChoice according to the current input mode; each mode
    /// falls back to None when its fields give no usable model.
    /// </summary>
    private AiGatewayConnectService.SetupModelChoice BuildSetupModelChoice()
    {
        // Read from the backing field; any mode that none of the branches below matches is handled
        // as a single primary model.
        string mode = _setupModelInputMode;
        if (mode == AiGatewayConnectService.SetupModelInputMode.ClaudeTiers)
        {
            // The tier section is hidden, so any leftover tier values are ignored.
            if (!SetupShowTierModels)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            ClaudeTierModels claudeTierModels =
                new ClaudeTierModels(SetupOpusModel, SetupSonnetModel, SetupHaikuModel);
            // A tier choice needs at least one tier set; tiers left empty reach ClaudeTierModels
            // as null.
            if (claudeTierModels.Opus == null &&
                claudeTierModels.Sonnet == null && claudeTierModels.Haiku == null)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            // Passes a new list built from the current model candidates together with the tier
            // models.
            return new AiGatewayConnectService.SetupModelChoice.ClaudeTiers(claudeTierModels,
                _setupModelCandidates.ToList());
        }

        if (mode == AiGatewayConnectService.SetupModelInputMode.None)
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        if (mode == AiGatewayConnectService.SetupModelInputMode.DualPrimarySmall)
        {
            // The primary model is required and the small model is optional; both are trimmed, and
            // blank values become null, so "  m1 " with a blank small model gives
            // DualPrimarySmall("m1", null).
            string? text = string.IsNullOrWhiteSpace(SetupPrimaryModel)
                ? null
                : SetupPrimaryModel.Trim();
            string? text2 = string.IsNullOrWhiteSpace(SetupSmallModel) ? null : SetupSmallModel.Trim();
            if (text == null)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            return new AiGatewayConnectService.SetupModelChoice.DualPrimarySmall(text, text2);
        }

        if (mode == AiGatewayConnectService.SetupModelInputMode.ModelList)
        {
            // Splits on commas, trims, and drops empty entries, so " a, ,b," gives ["a", "b"]; a
            // null or blank field gives None.
            List<string> models = (SetupModelListRaw ?? string.Empty)
                .Split(',')
                .Select((string m) => m.Trim())
                .Where((string m) => m.Length > 0)
                .ToList();
            if (models.Count == 0)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            return new AiGatewayConnectService.SetupModelChoice.ModelList(models);
        }

        // Trimming before IsNullOrEmpty means a whitespace-only primary model also yields None.
        string? text3 = SetupPrimaryModel?.Trim();
        if (string.IsNullOrEmpty(text3))
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        return new AiGatewayConnectService.SetupModelChoice.Primary(text3);
    }

    /// <summary>Discard the modal's form state without committing; safe even if the form was never opened (idempotent).</summary>
    [RelayCommand]
    private void CancelSetupClient()
    {
        // Drops the pending request state, then cancels any in-flight apply before releasing its
        // cancellation source.
        _pendingSetupCard = null;
        _pendingSetupRequest = null;
        _pendingSetupChoice = null;
        _pendingSetupConflicts.Clear();
        _setupApplyCts?.Cancel();
        _setupApplyCts = null;
        // Raised by hand because clearing the conflict collection doesn't raise change notices for
        // these properties.
        OnPropertyChanged(nameof(HasPendingSetupConflicts));
        OnPropertyChanged(nameof(PendingSetupConflictsText));
        IsSettingUpClient = false;
        // Passing false also blanks the status message that the form was showing.
        ResetSetupForm(keepSetupErrorMessage: false);
    }

    /// <summary>Dismiss the "what touched my config" receipt card (X button on the card).</summary>
    [RelayCommand]
    private void DismissSetupReceipt()
    {
        LastSetupReceipt = null;
    }

    /// <summary>Callback the parent wires to its tab switch, so the "Configure routing" link can hop to Routing without the child VM holding a parent reference.</summary>
    public Action? NavigateToChannels { get; set; }

    /// <summary>Switches the page to the Routing tab.</summary>
    [RelayCommand]
    private void NavigateToRouting()
    {
        NavigateToChannels?.Invoke();
    }

    /// <summary>Reset the setup form to a clean slate; optionally leaves the current status message untouched.</summary>
    private void ResetSetupForm(bool keepSetupErrorMessage)
    {
        // The shared status message object is blanked only when not keeping it; the reference is
        // dropped in both cases.
        if (!keepSetupErrorMessage && _setupStatusMessage != null)
        {
            _setupStatusMessage.SetMessage(null, AiClientMessageLevel.Neutral);
        }

        _setupStatusMessage = null;
        // Both chip collections and the private routing snapshots go back to defaults: fixed mode,
        // with empty channel, order and candidate lists.
        SetupChannelChips.Clear();
        SetupRouteChannels.Clear();
        _setupConfigureClientKind = null;
        _setupRoutingChannels = new List<AiGatewayRoutingConnectChannel>();
        _setupRoutingMode = AiGatewayConnectService.RoutingGroupDecision.ModeFixed;
        _setupRoutingOrderedChannelIds = new List<string>();
        _setupModelCandidates = new List<string>();
        SetupErrorMessage = null;
        SetupRoutingDecisionText = null;
        SetupRoutingGroupsText = null;
        SetupRoutingNeedsProbe = false;
        SetupIsProbing = false;
        SetupShowAdvanced = false;
        SetupShowTierModels = false;
        SetupTierAwareHint = null;
        SetupTierUpstreamManagedHint = null;
        SetupTierModelCandidates = Array.Empty<string>();
        SetupTierNeedsModelDiscovery = false;
        SetupIsDiscoveringModels = false;
        SetupOpusModel = null;
        SetupSonnetModel = null;
        SetupHaikuModel = null;
        SetupTitle = null;
        SetupHint = null;
        SetupIsBatch = false;
        // Clears the batch kinds and each card's batch flags, so the next open starts on the
        // single-card path unless a card is in the batch scope.
        _setupBatchKinds.Clear();
        foreach (AiGatewayClientCardViewModel card in Clients)
        {
            card.IsBatchSelected = false;
            card.HasBatchManagedKey = false;
        }

        // Use-all-channels defaults to true; Setup turns it off only in public-access mode.
        SetupNewName = string.Empty;
        SetupUseAllChannels = true;
        SetupPrimaryModel = string.Empty;
        SetupSmallModel = null;
        SetupModelListRaw = string.Empty;
        SetupModelCandidates = Array.Empty<string>();
        // Rebuilds the chip set from an empty channel list.
        RebuildChannelChips(Array.Empty<AiChannel>());
    }

    /// <summary>Projects a channel into the routing-connect shape used by the setup form.</summary>
    private static AiGatewayRoutingConnectChannel ToExistingRoutingChannel(AiChannel channel)
    {
        // Status falls back from DerivedStatus to HealthStatus to the localized "Unknown"; a null
        // protocol list becomes empty, and the Anthropic capability flags stay null when the
        // channel has no endpoint capabilities.
        return new AiGatewayRoutingConnectChannel(channel.Id, channel.Enabled,
            channel.DerivedStatus ?? channel.HealthStatus ?? Translate("Common.Status.Unknown"),
            channel.Priority, channel.ChannelType, channel.UpstreamKind,
            channel.DetectedProtocols ?? new List<string>(),
            channel.Models,
            channel.EndpointCapabilities?.Anthropic?.AcceptsClaudeNames,
            channel.EndpointCapabilities?.Anthropic?.TierAware,
            channel.DiscoveredModels);
    }

    /// <summary>Opens the setup modal for a client card, or for the whole batch selection when the card belongs to it.</summary>
    [RelayCommand]
    private async Task Setup(AiGatewayClientCardViewModel? card)
    {
        // A null card (for example an unbound command parameter) does nothing.
        if (card == null)
        {
            return;
        }

        AiGatewayRoutingConnectModel? routing = _parent.Routing;
        if (routing != null)
        {
            // Removes chips whose channel no longer passes route admissibility, matching ids
            // case-insensitively; this pruning runs even when the last routing load failed.
            HashSet<string> admissible =
                routing.Channels
                    .Where(AiGatewayRouteAdmissibility.IsEligible)
                    .Select((AiChannel c) => c.Id)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
            List<AiGatewayKeyChipViewModel> stale = SetupChannelChips
                    .Where((AiGatewayKeyChipViewModel c) =>
                        !admissible.Contains(c.Id)).ToList();
            foreach (AiGatewayKeyChipViewModel chip in stale)
            {
                SetupChannelChips.Remove(chip);
            }
        }

        if (routing != null && AiGatewayRoutingConnectModel.LastLoadSucceeded)
        {
            // Proxy URL precedence: the gateway config's PublicURL; otherwise, if routing is
            // enabled, the URL of the first enabled channel of type "gateway", then of the first
            // enabled channel, and finally routing.PublicURL when no channel is enabled.
            if (routing.GatewayConfig != null)
            {
                _parent.AcceptLocalProxyUrlForClientSetup(routing.GatewayConfig.PublicURL);
            }
            else if (routing.Enabled)
            {
                IReadOnlyList<AiChannel> enabled =
                    (routing.Channels ?? new List<AiChannel>()).Where((AiChannel c) => c.Enabled)
                    .ToList();
                AiChannel? gatewayChannel = enabled.FirstOrDefault((AiChannel c) =>
                                                (c.ChannelType ?? string.Empty)
                                                .Equals("gateway", StringComparison.OrdinalIgnoreCase)
                                            ) ?? enabled.FirstOrDefault();
                string gwUrl = gatewayChannel != null ? gatewayChannel.URL : routing.PublicURL;
                _parent.AcceptLocalProxyUrlForClientSetup(gwUrl);
            }
        }

        // && binds tighter than ||, so the batch path is taken when the card is in the visible
        // batch scope, or when batch kinds are recorded and include this card's kind.
        if (card.InBatchVisibleScope ||
            _setupBatchKinds.Count > 0 && _setupBatchKinds.Contains(card.ClientKind))
        {
            SetupIsBatch = true;
            List<AiGatewayClientCardViewModel> batchRows = _parent.Clients.Where((AiGatewayClientCardViewModel r) =>
                r.InBatchVisibleScope ||
                _setupBatchKinds.Contains(r.ClientKind)).ToList();
            // The title counts distinct client kinds case-insensitively, while the hint counts
            // rows.
            HashSet<string> clientKinds = new HashSet<string>(
                batchRows.Select((AiGatewayClientCardViewModel r) => r.ClientKind),
                StringComparer.OrdinalIgnoreCase);
            IEnumerable<string> distinctKeyIds = batchRows.Select((AiGatewayClientCardViewModel r) =>
                    r.KeyId)
                .Where((string id) => !string.IsNullOrEmpty(id)).Distinct(StringComparer.Ordinal);
            // Counts distinct non-empty key ids that match a non-revoked token; rows sharing
            // active key k1 plus one row with revoked key k2 give 1, so the "append key" hint is
            // used.
            int batchExistingKeyCount = 0;
            foreach (string keyId in distinctKeyIds)
            {
                TokenInfo keyToken = _parent.Tokens.FirstOrDefault((TokenInfo t) =>
                    string.Equals(t.Id, keyId, StringComparison.Ordinal));
                if (keyToken != null && !keyToken.Revoked)
                {
                    batchExistingKeyCount++;
                }
            }

            SetupTitle = string.Format(CultureInfo.CurrentCulture,
                Translate("AiGateway.SetupClient.TitleBatch"), clientKinds.Count,
                CurrentClientSetupGuide.DisplayName(card.ClientKind));
            SetupHint = batchExistingKeyCount > 0
                ? string.Format(CultureInfo.CurrentCulture,
                    Translate("AiGateway.SetupClient.HintBatchAppendKey"), batchRows.Count,
                    batchExistingKeyCount)
                : string.Format(CultureInfo.CurrentCulture,
                    Translate("AiGateway.SetupClient.HintBatchNewKey"), batchRows.Count);
            // The batch path clears model candidates, marks each row whose target already has a
            // managed key, and returns early, so no probes or prefill start.
            ApplySetupModelCandidates(new List<string>());
            foreach (AiGatewayClientCardViewModel row in batchRows)
            {
                row.HasBatchManagedKey = row.HasManagedKeyForTarget;
            }

            IsSettingUpClient = true;
            return;
        }

        // Single-card path from here on.
        SetupIsBatch = false;
        string displayName = CurrentClientSetupGuide.DisplayName(card.ClientKind);
        string optionName = card.OptionName;
        bool currentKeyUsable = card.ManagedKeyIsCurrent && !card.ManagedKeyRevoked;
        // Both title templates receive the option name and the display name; the option variant is
        // used only when the card has a non-empty option name.
        SetupTitle = string.Format(CultureInfo.CurrentCulture,
            optionName.Length > 0
                ? Translate("AiGateway.SetupClient.TitleOptionModify")
                : Translate("AiGateway.SetupClient.TitleModify"), optionName, displayName);
        // Captured as a marker for this modal; the async callbacks below compare SetupTitle to it
        // and drop results when a different modal title is showing.
        string modalTitle = SetupTitle ?? string.Empty;
        // Uses "update" when the current managed key is usable, "rotate" when a key id exists but
        // is not current or is revoked, and "create" when the card has no key id.
        SetupHint = currentKeyUsable
            ? Translate("AiGateway.SetupClient.HintUpdate")
            : Translate(card.ManagedKeyId.Length > 0
                ? "AiGateway.SetupClient.HintRotate"
                : "AiGateway.SetupClient.HintCreate");
        SetupNewName = card.TargetTokenName;
        IsApplyingSetup = true;
        // Routed mode requires the card's kind to match the translated Claude Code name and the
        // parent's selected Claude Code option to use the Routed model mode.
        bool isRouted = card.ClientKind.Equals(Translate("ClientKind.ClaudeCode"),
                            StringComparison.OrdinalIgnoreCase) &&
                        _parent.SelectedClaudeCodeOption?.ModelMode ==
                        AiGatewayConnectService.ClaudeCodeModelMode.Routed;
        SetupShowTierModels = isRouted;
        SetupTierAwareHint = null;
        SetupTierUpstreamManagedHint = null;
        SetupTierModelCandidates = Array.Empty<string>();
        SetupTierNeedsModelDiscovery = isRouted;
        SetupOpusModel = null;
        SetupSonnetModel = null;
        SetupHaikuModel = null;
        // In public API key mode, use-all-channels is turned off and chips are seeded from
        // enabled, healthy subscription channels that have public access, capped at
        // PublicChannelGroupSize.
        bool isPublicAccess =
            routing?.GatewayConfig?.AuthHeaderMode == AiGatewayConfigService.PublicAPIKeyMode;
        SetupUseAllChannels = !isPublicAccess;
        AiGatewayRoutingConnectChannel[] publicCapable = isPublicAccess
            ? (routing?.Channels ?? new List<AiChannel>()).Where((AiChannel c) =>
                    string.Equals(c.ChannelType, AiGatewayService.ChannelTypeSubscription,
                        StringComparison.OrdinalIgnoreCase) && c.PublicAccessEnabled && c.Enabled &&
                    string.Equals(AiGatewayService.DeriveChannelStatus(c.Health, c.Enabled),
                        AiGatewayService.ChannelStatusHealthy, StringComparison.OrdinalIgnoreCase))
                .Select(ToExistingRoutingChannel)
                .ToArray()
            : Array.Empty<AiGatewayRoutingConnectChannel>();
        SetupChannelChips.Clear();
        foreach (AiGatewayRoutingConnectChannel pc in publicCapable.Take(AiGatewayService.PublicChannelGroupSize))
        {
            SetupChannelChips.Add(new AiGatewayKeyChipViewModel(pc.Id));
        }

        ReceiveUnconfiguredTraffic = false;
        CommitPendingChannelChip();
        if (publicCapable.Length > 0)
        {
            int authorizeUpTo = Math.Min(publicCapable.Length,
                AiGatewayService.PublicChannelGroupSize);
            for (int i = 0; i < authorizeUpTo; i++)
            {
                // Adds any of the first group-size public-capable channels not already present as
                // chips, comparing ids case-insensitively, so no channel appears twice.
                if (SetupChannelChips
                    .All((AiGatewayKeyChipViewModel c) =>
                        !string.Equals(c.Id, publicCapable[i].Id, StringComparison.OrdinalIgnoreCase)))
                {
                    SetupChannelChips.Add(new AiGatewayKeyChipViewModel(publicCapable[i].Id));
                }
            }
        }

        // The chip set changed, so the remove command re-evaluates whether it can run.
        RemoveSetupChannelCommand.NotifyCanExecuteChanged();
        _setupConfigureClientKind = card.ClientKind;
        // Takes snapshots of the routing mode, channel order and channel list into private fields;
        // missing routing data gives empty lists.
        _setupRoutingMode = CorrectedSetupRoutingMode(routing);
        _setupRoutingOrderedChannelIds = (routing?.RoutingOrderedChannelIds ?? new List<string>()).ToList();
        _setupRoutingChannels = (routing?.Channels ?? new List<AiChannel>())
            .Select(ToExistingRoutingChannel)
            .ToList();
        SetupRoutingNeedsProbe = false;
        SetupIsProbing = false;
        // A fresh probe cache per open, keyed case-insensitively.
        _setupRouteProbe = new Dictionary<string, AiGatewayService.RouteEndpointProbe>(
            StringComparer.OrdinalIgnoreCase);
        // Known models are sorted by owner, then id, and deduplicated case-insensitively, keeping
        // the first of each; they seed both the raw list text and the candidates.
        IReadOnlyList<string> knownModels = (routing?.AvailableModels ?? new List<AiPublicModel>()).OrderBy(
                (AiPublicModel m) => m.Owner, StringComparer.OrdinalIgnoreCase)
            .ThenBy((AiPublicModel m) => m.Id, StringComparer.OrdinalIgnoreCase)
            .Select((AiPublicModel m) => m.Id)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (knownModels.Count > 0)
        {
            SetupModelListRaw = string.Join(", ", knownModels);
            ApplySetupModelCandidates(knownModels);
        }
        else
        {
            SetupModelListRaw = string.Empty;
            ApplySetupModelCandidates(new List<string>());
        }

        RefreshSetupRoutingProjection();
        // The primary model is the first known model containing "Anthropic", otherwise the first
        // model, otherwise ""; the small model is the first one that differs from it, so with a
        // single model it is null.
        SetupPrimaryModel =
            (knownModels.FirstOrDefault((string m) =>
                 m.Contains("Anthropic", StringComparison.OrdinalIgnoreCase)) ??
             knownModels.FirstOrDefault()) ?? "";
        SetupSmallModel = knownModels.FirstOrDefault((string m) =>
            !string.Equals(m, SetupPrimaryModel, StringComparison.OrdinalIgnoreCase));
        // Pi Agent cards use the primary/small pair; every other kind starts in the
        // comma-separated model list mode.
        SetupModelInputMode = card.ClientKind == PiAgentSetupGuide.ClientKind
            ? AiGatewayConnectService.SetupModelInputMode.DualPrimarySmall
            : AiGatewayConnectService.SetupModelInputMode.ModelList;
        AiGatewayRoutingConnectModel? groundedRouting = routing;
        RefreshSetupRoutingProjection();
        // When prefill readiness is blocked because the proxy is missing, the modal opens with an
        // error and without any probe or prefill.
        if (groundedRouting != null &&
            InputPrefillReadinessEvaluator.EvaluateNonBlocking(_keyTargetAddress(card.ClientKind)) is
                InputPrefillReadiness.PolicyBlocked pb &&
            pb.Reason == AiGatewayConnectService.DiscoveryFallbackPolicy.Reason.MissingProxy)
        {
            SetupErrorMessage = Translate("AiGateway.Clients.Share.LocalRoutingNotReadySetup");
            IsSettingUpClient = true;
            return;
        }

        ClientKeyTarget target = _keyTargetAddress(card.ClientKind);
        SetupIsProbing = ClientModelPrefillService.IsDiscovery(target);
        // Registers a probe generation under the current runtime generation and passes both into
        // the prefill request, together with the registry.
        Guid probeGeneration = _parent.LocalModelProbeRegistry.Begin(_prefillRuntimeGeneration, "configure-prefill");
        ClientModelPrefillService.Request prefillRequest = new ClientModelPrefillService.Request(target,
                                                                 probeGeneration, _parent.LocalModelProbeRegistry,
                                                                 _prefillRuntimeGeneration, _parent.VelraNoCoreStatus,
                                                                 ClientModelPrefillService.HttpUpstreamTired,
                                                                 ClientModelPrefillService.HttpUpstreamModels,
                                                                 ClientModelPrefillService.LocalClientConfigProbe,
                                                                 ClientModelPrefillService.DefaultAnthropicRouted);
        // Captured before the tier branch; the prefill below starts only if the request reports
        // Has.
        bool hasPrefillRequest = prefillRequest.Has;
        if (isRouted && card.ClientKind.Equals(Translate("ClientKind.ClaudeCode"),
                StringComparison.OrdinalIgnoreCase))
        {
            // The tier probe uses the first healthy subscription channel whose upstream is Claude
            // OAuth.
            AiChannel? cfgProbeChannel =
                            groundedRouting?.Channels?.FirstOrDefault((AiChannel ch) =>
                                string.Equals(ch.ChannelType, AiGatewayService.ChannelTypeSubscription,
                                    StringComparison.OrdinalIgnoreCase) && string.Equals(
                                    AiGatewayService.DeriveChannelStatus(ch.Health, ch.Enabled),
                                    AiGatewayService.ChannelStatusHealthy,
                                    StringComparison.OrdinalIgnoreCase) && string.Equals(
                                    ch.UpstreamKind, ClaudeOAuthService.UpstreamKind,
                                    StringComparison.OrdinalIgnoreCase));
            ClientKeyTarget pendingTarget = _keyTargetAddress(card.ClientKind);
            // Live tier probing happens only when the key target has a local proxy URL or the card
            // is Pi Agent; otherwise the tier models come from an offline read.
            if (pendingTarget.LocalProxyUrl != null ||
                card.ClientKind == PiAgentSetupGuide.ClientKind)
            {
                if (cfgProbeChannel != null)
                {
                    // Fire-and-forget on the UI thread at background priority, so the modal opens
                    // first and the property writes happen on the UI thread.
                    _ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(
                            async () =>
                            {
                                try
                                {
                                    AiChannelTierEndpointsResult tierEndpointsResult =
                                        await BackgroundFnsService
                                            .RequestAiChannelTierEndpointsAsync(cfgProbeChannel.Id);
                                    AiChannelTierEndpointsResponse tierEndpoints =
                                        tierEndpointsResult.Response;
                                    if (tierEndpoints == null)
                                    {
                                        LogClaudeDiag(
                                            $"tier-endpoints MISSING clientKind={Translate("ClientKind.ClaudeCode")} channel={cfgProbeChannel.Id}");
                                        return;
                                    }

                                    // A single found model fills the blanks: if the upstream
                                    // reports only Haiku "h", Opus, Sonnet and Haiku all become
                                    // "h".
                                    string? opus = tierEndpoints.Upstream?.ModelOpus ??
                                                   tierEndpoints.Upstream?.ModelSonnet ??
                                                   tierEndpoints.Upstream?.ModelHaiku;
                                    // The missing-upstream-model message is set only when no tier
                                    // model came back and the status reports a missing model
                                    // field.
                                    if (opus == null &&
                                        string.Equals(tierEndpoints.Status,
                                            AiClaudeOAuthEndpointService.StatusMissingModelField,
                                            StringComparison.OrdinalIgnoreCase))
                                    {
                                        SetupErrorMessage = RouteMessages.TierRoutingMissingUpstreamModel;
                                    }

                                    // Writes the tier models only while the same modal is still
                                    // applying with the tier section visible.
                                    if (IsApplyingSetup
                                        && SetupShowTierModels
                                        && SetupTitle == modalTitle
                                        && opus != null)
                                    {
                                        SetupOpusModel = opus;
                                        SetupSonnetModel = tierEndpoints.Upstream?.ModelSonnet
                                                           ?? opus;
                                        SetupHaikuModel = tierEndpoints.Upstream?.ModelHaiku
                                                          ?? opus;
                                    }
                                }
                                catch (Exception dlspEx)
                                {
                                    LogClaudeDiag(
                                        $"ProbeTierEndpoints FAILED: {dlspEx.GetType().Name}: {dlspEx.Message}{AiGatewayModel.FormatInnerException(dlspEx)}");
                                }
                                finally
                                {
                                    if (IsApplyingSetup && SetupShowTierModels
                                                        && SetupTitle == modalTitle)
                                    {
                                        SetupIsDiscoveringModels = false;
                                        SetupTierNeedsModelDiscovery = false;
                                    }
                                }
                            }, DispatcherPriority.Background);
                }
                else
                {
                    // No probe channel, so nothing will clear the discovery flags later; they are
                    // cleared now.
                    SetupIsDiscoveringModels = false;
                    SetupTierNeedsModelDiscovery = false;
                }
            }
            else
            {
                ClaudeTierModels? offlineTierModels =
                                RouteMessages.ReadClaudeCodeTierModels();
                if (offlineTierModels != null)
                {
                    SetupOpusModel = offlineTierModels.Opus;
                    SetupSonnetModel = offlineTierModels.Sonnet;
                    SetupHaikuModel = offlineTierModels.Haiku;
                }

                SetupIsDiscoveringModels = false;
                SetupTierNeedsModelDiscovery = false;
            }

            // The default tier-aware probe runs separately and receives the current title as its
            // modal marker.
            _ = ProbeDefaultTierAwareChoiceAsync(SetupTitle ?? string.Empty);
        }

        if (ClientModelPrefillService.IsDiscovery(target))
        {
            SetupIsDiscoveringModels = true;
        }

        if (hasPrefillRequest)
        {
            // Prefill is computed only if the modal is still applying when the callback runs;
            // otherwise the result is NoOp.
            _ = Dispatcher.UIThread.InvokeAsync(
                    async () =>
                    {
                        bool stillApplying = IsApplyingSetup;
                        LegacyModelPrefillResult result;
                        if (stillApplying)
                        {
                            await Task.Run(() => { });
                            Task<ClientModelPrefillResult> prefillTask =
                                ClientModelPrefillService.Compute(prefillRequest);
                            ClientModelPrefillResult prefill = await prefillTask;
                            result = LegacyModelPrefillResult.From(prefill);
                        }
                        else
                        {
                            result = LegacyModelPrefillResult.NoOp;
                        }

                        // The discovery spinner is cleared whenever discovery was active, even if
                        // the result is then dropped.
                        if (result.DiscoveryActive)
                        {
                            SetupIsDiscoveringModels = false;
                        }

                        if (!result.Apply)
                        {
                            return;
                        }

                        /* Modal may have been dismissed or replaced while the scan ran; drop stale prefill. */
                        if (!IsApplyingSetup || SetupTitle != modalTitle)
                        {
                            return;
                        }

                        // A non-empty Owner is shown in the error slot; otherwise the message is
                        // cleared.
                        SetupErrorMessage = result.Owner.Length > 0 ? result.Owner : null;
                        // An empty model list leaves the form's values from the earlier prefill in
                        // place; a non-empty one replaces them using the same primary/small
                        // selection rule as above.
                        if (result.Models.Count > 0)
                        {
                            string joinedKnownModels = string.Join(", ", result.Models);
                            SetupModelListRaw = joinedKnownModels;
                            SetupPrimaryModel =
                                result.Models.FirstOrDefault((string m) => m.Contains("Anthropic",
                                    StringComparison.OrdinalIgnoreCase)) ??
                                result.Models.FirstOrDefault();
                            SetupSmallModel = result.Models.FirstOrDefault((string m) =>
                                !string.Equals(m, SetupPrimaryModel,
                                    StringComparison.OrdinalIgnoreCase));
                            RefreshSetupRoutingProjection();
                            ApplySetupModelCandidates(result.Models);
                        }
                    }, DispatcherPriority.Background);
        }

        // The modal opens right away; the dispatched work fills it in later.
        IsSettingUpClient = true;
    }

    /// <summary>
    /// The change-route editor's collections; ChangeRouteChannels is always rebuilt from the draft
    /// policy and never edited row by row.
    /// </summary>
    public ObservableCollection<AiGatewayKeyChipViewModel> ChangeChannelChips { get; } =
        new ObservableCollection<AiGatewayKeyChipViewModel>();

    public ObservableCollection<AiGatewayRouteChannelRowViewModel> ChangeRouteChannels { get; } =
        new ObservableCollection<AiGatewayRouteChannelRowViewModel>();

    /// <summary>
    /// The getter reflects the draft's mode and is false with no draft; assigning false is ignored,
    /// so only selecting an option changes the mode.
    /// </summary>
    public bool ChangeRouteFixed
    {
        get => changeDraftPolicy?.Mode == AiRoutingPolicy.ModeFixed;
        set
        {
            if (value)
            {
                SetChangeRouteMode(AiRoutingPolicy.ModeFixed);
            }
        }
    }

    public bool ChangeRouteFailover
    {
        get => changeDraftPolicy?.Mode == AiRoutingPolicy.ModeFailover;
        set
        {
            if (value)
            {
                SetChangeRouteMode(AiRoutingPolicy.ModeFailover);
            }
        }
    }

    public bool ChangeRouteBalanced
    {
        get => changeDraftPolicy?.Mode == AiRoutingPolicy.ModeBalanced;
        set
        {
            if (value)
            {
                SetChangeRouteMode(AiRoutingPolicy.ModeBalanced);
            }
        }
    }

    /// <summary>
    /// Falls back to the fixed-mode hint when there is no draft or the mode is neither failover nor
    /// balanced.
    /// </summary>
    public string ChangeRouteModeHint
    {
        get
        {
            string key;
            string? mode = changeDraftPolicy?.Mode;
            if (mode == AiRoutingPolicy.ModeFailover)
            {
                key = "AiGateway.Clients.ChangeRoute.HintFailover";
            }
            else if (mode == AiRoutingPolicy.ModeBalanced)
            {
                key = "AiGateway.Clients.ChangeRoute.HintBalanced";
            }
            else
            {
                key = "AiGateway.Clients.ChangeRoute.HintFixed";
            }

            return Translate(key);
        }
    }

    /// <summary>
    /// Counts the draft's ordered channel ids; shows 0 with no draft.
    /// </summary>
    public string ChangeRouteSelectionCount =>
        string.Format(CultureInfo.CurrentCulture, Translate("AiGateway.Clients.ChangeRoute.SelectionCount"),
            changeDraftPolicy?.OrderedChannelIds.Count ?? 0);

    /// <summary>
    /// Lists the selected rows' ids in row order, separated by ", "; with no draft or no selected
    /// row it shows the "none" text.
    /// </summary>
    public string ChangeRouteSummary
    {
        get
        {
            if (changeDraftPolicy != null)
            {
                if (!ChangeRouteChannels.Any((AiGatewayRouteChannelRowViewModel r) => r.IsSelected))
                {
                    return Translate("AiGateway.Clients.ChangeRoute.SummaryNone");
                }

                return string.Join(", ", ChangeRouteChannels
                    .Where((AiGatewayRouteChannelRowViewModel r) => r.IsSelected)
                    .Select((AiGatewayRouteChannelRowViewModel r) => r.Id));
            }

            return Translate("AiGateway.Clients.ChangeRoute.SummaryNone");
        }
    }

    public TokenInfo? ChangeKeySnapshot => changeKey;

    /// <summary>
    /// No-op without a draft or when the mode is unchanged; otherwise the rows are rebuilt from the
    /// updated draft.
    /// </summary>
    private void SetChangeRouteMode(string mode)
    {
        if (changeDraftPolicy == null || changeDraftPolicy.Mode == mode)
        {
            return;
        }

        changeDraftPolicy.SetMode(mode);
        RebuildChangeRouteChannels();
        NotifyChangeRouteProperties();
    }

    /// <summary>
    /// The command parameter must be one of the three known modes; any other string is ignored.
    /// </summary>
    [RelayCommand]
    private void SelectChangeRouteMode(string mode)
    {
        bool isKnownMode = mode == AiRoutingPolicy.ModeFixed ||
                           mode == AiRoutingPolicy.ModeFailover ||
                           mode == AiRoutingPolicy.ModeBalanced;
        if (isKnownMode)
        {
            SetChangeRouteMode(mode);
        }
    }

    /// <summary>
    /// Flips the row's selection in the draft; rows that cannot be toggled are ignored.
    /// </summary>
    private void ToggleChangeRouteChannel(AiGatewayRouteChannelRowViewModel row)
    {
        if (changeDraftPolicy == null || !row.CanToggle)
        {
            return;
        }

        changeDraftPolicy.SetSelected(!row.IsSelected, row.Id);
        RebuildChangeRouteChannels();
    }

    /// <summary>
    /// Looks up the row's position in the draft order and moves it by offset, for example 2 with
    /// offset -1 moves to 1; the draft performs the move and the rows are rebuilt.
    /// </summary>
    private void MoveChangeRouteChannel(AiGatewayRouteChannelRowViewModel row, int offset)
    {
        if (changeDraftPolicy == null)
        {
            return;
        }

        int index = changeDraftPolicy.OrderedChannelIds.IndexOf(row.Id);
        changeDraftPolicy.MoveChannel(index, index + offset);
        RebuildChangeRouteChannels();
    }

    /// <summary>
    /// Clearing first leaves the editor empty when there is no draft; Populate wires each row's
    /// toggle and move actions back to the two methods above.
    /// </summary>
    private void RebuildChangeRouteChannels()
    {
        ChangeRouteChannels.Clear();
        if (changeDraftPolicy == null)
        {
            return;
        }

        AiGatewayRouteEditorProjection.Populate(changeDraftPolicy, ChangeRouteChannels,
            ToggleChangeRouteChannel, MoveChangeRouteChannel);
        NotifyChangeRouteProperties();
    }

    private void NotifyChangeRouteProperties()
    {
        OnPropertyChanged(nameof(ChangeRouteFixed));
        OnPropertyChanged(nameof(ChangeRouteFailover));
        OnPropertyChanged(nameof(ChangeRouteBalanced));
        OnPropertyChanged(nameof(ChangeRouteModeHint));
        OnPropertyChanged(nameof(ChangeRouteSelectionCount));
        OnPropertyChanged(nameof(ChangeRouteSummary));
    }

    /// <summary>
    /// Resets every piece of change-editor state, including the recorded original channel ids.
    /// </summary>
    [RelayCommand]
    private void CancelChangeChannels()
    {
        IsChangingChannels = false;
        changeClient = null;
        changeKey = null;
        _changeTokenId = null;
        changeDraftPolicy = null;
        _changeChannelsOriginalIds.Clear();
        ChangeRouteChannels.Clear();
    }

    /// <summary>
    /// Copies the token's name, description, model list, account, rate and usage limits, and
    /// expiry; AllowedChannels comes from the policy's channel ids, so the allowed channels match
    /// the new policy.
    /// </summary>
    internal static UpdateTokenRequest BuildRoutingUpdateRequest(TokenInfo token, AiRoutingPolicy policy)
    {
        return new UpdateTokenRequest
        {
            Name = token.Name,
            Description = token.Description,
            AllowedModels = token.AllowedModels,
            AllowedChannels = policy.ChannelIds.ToList(),
            RoutingPolicy = policy,
            SubscriptionAccountId = token.SubscriptionAccountId,
            RequestsPerMinute = token.RequestsPerMinute,
            TokensPerMinute = token.TokensPerMinute,
            RequestsPerDay = token.RequestsPerDay,
            TokensPerDay = token.TokensPerDay,
            MaxRequests = token.MaxRequests,
            MaxTokens = token.MaxTokens,
            MaxCostUsd = token.MaxCostUsd,
            ExpiresAt = token.ExpiresAt
        };
    }

    /// <summary>
    /// Refreshes the sub-page's state each time it becomes active, after the base activation.
    /// </summary>
    public override void OnPageActivated()
    {
        base.OnPageActivated();
        RefreshStates();
    }
}
