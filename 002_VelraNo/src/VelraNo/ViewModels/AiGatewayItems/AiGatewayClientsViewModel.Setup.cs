using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Members that the Clients page's other setup entry points (the card's Setup command, the retry, the batch and the
/// onboarding verification of the pieces from other revisions) call and none of the pieces declares.
/// </summary>
public partial class AiGatewayClientsViewModel
{
    // ---- the Setup command's view of the gateway (Desktop piece): the routing model it loads, the clients and keys ----

    /// <summary>What the Setup command asks its page for: the gateway's routing model, the cards and the keys.</summary>
    private sealed class ClientsSetupParent(AiGatewayClientsViewModel page)
    {
        public AiGatewayRoutingConnectModel? Routing { get; set; }
        public IEnumerable<AiGatewayClientCardViewModel> Clients => page.Clients;
        public IEnumerable<TokenInfo> Tokens => page.clientKeys.Values;
        public AiGatewayConnectService.ClaudeCodeOption? SelectedClaudeCodeOption { get; set; }
        public LocalModelProbeRegistry LocalModelProbeRegistry { get; } = new();
        public string VelraNoCoreStatus => AiGatewayRoutingConnectModel.LastLoadSucceeded ? "running" : "unknown";

        /// <summary>The gateway's public URL becomes the proxy address the client configs get.</summary>
        public void AcceptLocalProxyUrlForClientSetup(string? url) => page._setupProxyUrl = url;
    }

    /// <summary>Probes started for a setup sheet, one generation per sheet (a newer one makes older results stale).</summary>
    internal sealed class LocalModelProbeRegistry
    {
        private readonly Dictionary<Guid, (int Generation, string Purpose)> _probes = new();

        public Guid Begin(int generation, string purpose)
        {
            var id = Guid.NewGuid();
            _probes[id] = (generation, purpose);
            return id;
        }

        public bool IsCurrent(Guid id, int generation) => _probes.TryGetValue(id, out var probe) && probe.Generation == generation;
    }

    private ClientsSetupParent? _parentModel;
    private ClientsSetupParent _parent => _parentModel ??= new ClientsSetupParent(this);
    private string? _setupProxyUrl;
    private int _prefillRuntimeGeneration;
    private string _setupRoutingMode = AiGatewayConnectService.RoutingGroupDecision.ModeFixed;
    private List<string> _setupRoutingOrderedChannelIds = new();
    private Dictionary<string, AiGatewayService.RouteEndpointProbe> _setupRouteProbe = new(StringComparer.OrdinalIgnoreCase);
    private Func<string, ClientKeyTarget> _keyTargetAddress = static clientKind => ClientKeyTarget.For(clientKind);

    /// <summary>Whether the new key also takes requests that name no configured channel.</summary>
    [ObservableProperty] private bool _receiveUnconfiguredTraffic;

    /// <summary>A channel chip typed but not yet added is added now (none here: chips come from the gateway's channels).</summary>
    private void CommitPendingChannelChip() => NotifyConfirmCanExecuteChanged();

    [RelayCommand(CanExecute = nameof(CanRemoveSetupChannel))]
    private void RemoveSetupChannel(AiGatewayKeyChipViewModel? chip)
    {
        if (chip != null && SetupChannelChips.Remove(chip))
        {
            RefreshSetupChannelScope();
        }
    }

    private bool CanRemoveSetupChannel(AiGatewayKeyChipViewModel? chip) => SetupChannelChips.Count > 1;

    /// <summary>The gateway's route mode as the setup sheet offers it: fixed unless the gateway routes over several channels.</summary>
    private static string CorrectedSetupRoutingMode(AiGatewayRoutingConnectModel? routing) =>
        routing?.RoutingOrderedChannelIds is { Count: > 1 }
            ? AiGatewayConnectService.RoutingGroupDecision.ModeFailover
            : AiGatewayConnectService.RoutingGroupDecision.ModeFixed;

    /// <summary>Re-projects the route rows, the model candidates and the Claude routing text from the sheet's state.</summary>
    private void RefreshSetupRoutingProjection()
    {
        RebuildRouteRows();
        RefreshSetupRoutingDecision();
        NotifyConfirmCanExecuteChanged();
    }

    private static void LogClaudeDiag(string message) =>
        DebugLog.Log("[ClaudeSetup] " + message, nameof(AiGatewayClientsViewModel), "ClaudeDiag");

    /// <summary>Asks the gateway's channels whether they take Claude's tier names, while the same sheet is open.</summary>
    private async Task ProbeDefaultTierAwareChoiceAsync(string modalTitle)
    {
        try
        {
            var channels = await channelsLoader();
            if (SetupTitle != modalTitle)
            {
                return;
            }

            _setupRoutingChannels = channels.Select(ToExistingRoutingChannel).ToList();
            RefreshSetupRoutingDecision();
        }
        catch (Exception ex)
        {
            LogClaudeDiag("tier probe failed: " + ex.Message);
        }
    }

    // ---- a setup held back until the user settles its conflicts (other tools' entries in the client's file) ----

    private AiGatewayClientCardViewModel? _pendingSetupCard;
    private CreateTokenRequest? _pendingSetupRequest;
    private AiGatewayConnectService.SetupModelChoice? _pendingSetupChoice;
    private readonly List<string> _pendingSetupConflicts = new();

    public bool HasPendingSetupConflicts => _pendingSetupConflicts.Count > 0;

    public string PendingSetupConflictsText => string.Join(Environment.NewLine, _pendingSetupConflicts);

    /// <summary>The channels the change sheet opened with (its Cancel leaves them as they were).</summary>
    private readonly List<string> _changeChannelsOriginalIds = new();

    /// <summary>The channels the Claude routing analysis took as candidates for the open setup sheet.</summary>
    private List<string> _setupCandidateChannelIds = new();

    // ---- the retry / routed-setup pieces (lib piece): the pending verifications and their completion ----

    private SingleClientSetup? _pendingRoutedSetup;
    private SingleClientSetup? _pendingClientVerification;
    private AiGatewayOnboardingCompletionGate? _onboardingVerifier => onboardingCompletionGate;
    private List<CodexCliVerification>? _pendingCodexCliVerificationOperations;
    private int _pendingCodexCliVerificationIndex;
    private readonly Dictionary<string, AiGatewayOnboardingCompletionOutcome> _pendingCodexCliVerificationOutcomes = new(StringComparer.Ordinal);
    private IReadOnlyList<AiGatewayOnboardingTarget>? _onboardingTargets;
    private int _onboardingIndex;
    private readonly List<AiGatewayOnboardingTarget> _onboardingFailures = new();

    /// <summary>One first-request check the Codex CLI setup queues (one per protocol the key serves).</summary>
    private sealed record CodexCliVerification(string Key, string TokenId, string Model, string Protocol);

    private Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> CreateOnboardingGateOptions() =>
        onboardingVerifyInvoker;

    /// <summary>Verifies the queued onboarding targets in order; stops at the first failure (kept for the retry).</summary>
    private async Task<bool> RunNextOnboardingStepAsync()
    {
        while (_onboardingTargets != null && _onboardingIndex < _onboardingTargets.Count)
        {
            var target = _onboardingTargets[_onboardingIndex];
            if (!await VerifyOnboardingTokenAsync(target.TokenId, target.Model, target.Protocol))
            {
                _onboardingFailures.Add(target);
                return false;
            }

            _onboardingIndex++;
        }

        return true;
    }

    private async Task<bool> RetryPendingClientVerificationAsync()
    {
        if (onboardingCompletionGate is not { CanRetry: true } gate)
        {
            return false;
        }

        var outcome = await gate.RetryAsync();
        ApplyCompletionOutcome(outcome);
        return outcome.Succeeded;
    }

    private Task<bool> RetryRoutedSetupVerificationAsync() => RetryPendingClientVerificationAsync();

    private void CompletePendingClientVerification(SingleClientSetup setup, AiGatewayOnboardingCompletionOutcome? failure)
    {
        if (failure == null && onboardingCompletionGate?.LastOutcome is { } outcome)
        {
            ApplyClientResult(setup.Card, setup.Result, outcome);
        }

        CompleteClientSetup(setup, failure == null, failure);
    }

    /// <summary>The card shows that its first request is being verified.</summary>
    private void MarkOnboardingStarted(AiGatewayClientCardViewModel card)
    {
        card.State = AiClientTakeoverState.ConnectedUnverified;
        _pendingClientVerification = null;
    }

    /// <summary>Connects every card chosen for the batch with one new key over the sheet's route.</summary>
    private async Task ConnectBatchAsync()
    {
        var cards = Clients.Where(card => card.IsBatchSelected).ToList();
        var policy = _setupPolicyDraft?.ToRoutingPolicy();
        if (cards.Count == 0 || policy == null)
        {
            return;
        }

        IsApplyingSetup = true;
        SetupErrorMessage = null;
        var choices = new Dictionary<string, AiGatewayConnectService.SetupModelChoice>(StringComparer.Ordinal);
        var outcomes = new List<BatchClientOutcome>();
        try
        {
            foreach (var card in cards)
            {
                var modelChoice = BuildSetupModelChoice(card, policy.ChannelIds);
                choices[card.ClientKind] = modelChoice;
                var keyName = card.ClientKind + "-" + SetupNewName;
                var result = await card.ConnectAsync(
                    new AiGatewayConnectService.SetupKeyChoice.CreateNewRouted(keyName, null, policy.ChannelIds, policy), modelChoice);
                card.SetMessage(result.Success ? null : result.Detail, result.Success);
                if (!result.Success)
                {
                    SetupErrorMessage = card.DisplayName + ": " + result.Detail;
                    break;
                }

                await SaveClientBindingAsync(result, card, keyName);
                outcomes.Add(new BatchClientOutcome(card.ClientKind, result.TokenId, result.WrittenModel));
            }

            CompleteClientSetups(new BatchClientSetup(cards, policy, choices, outcomes));
        }
        finally
        {
            IsApplyingSetup = false;
        }
    }

    // ---- the batch dialog (macOS piece) ----

    private TokenInfo? _batchSetupToken;
    private Dictionary<string, TokenInfo> _existingBatchKeys = new(StringComparer.Ordinal);

    private static TokenInfo? FindExistingBatchKey(IEnumerable<TokenInfo> tokens, AiGatewayClientCardViewModel client) =>
        tokens.FirstOrDefault(token => !token.Revoked && BatchClientModelConfigurator.ContainsClient(token.Name, client.ClientKind));

    /// <summary>The batch sheet's Connect follows the cards chosen for it.</summary>
    private void RefreshClientCapability()
    {
        OnPropertyChanged(nameof(SetupSelectedClientCount));
        NotifyConfirmCanExecuteChanged();
    }

    /// <summary>Re-reads the texts the open sheet shows in the current language.</summary>
    private void ApplyLocalization()
    {
        OnPropertyChanged(nameof(ClientSetupSheetTitle));
        OnPropertyChanged(nameof(SetupModelHint));
        NotifyRoutingChanged();
    }

    // ---- the single-client setup (VelraNoAvaloniaApp piece): the sheet's first state ----

    /// <summary>Without an enabled channel the key would route nowhere: the sheet says so.</summary>
    private void PrecheckPoolCoverage(IReadOnlyCollection<AiChannel> channels)
    {
        if (!channels.Any(channel => channel.Enabled))
        {
            SetupErrorMessage = Translate("AiGateway.Clients.ChangeRoute.SummaryNone");
        }
    }

    private void BuildReceiptTemplatePreview()
    {
        RebuildChannelChips(_setupPolicyDraft?.ChannelStates.Select(state => new AiChannel { Id = state.Id, Name = state.Name })
                            ?? Enumerable.Empty<AiChannel>());
        RebuildRouteRows();
    }

    private void ApplyInitialAccountTokenSelection() => SyncSetupSelectedChannels();

    private void RefreshSetupReceiptPreview() => RefreshSetupRoutingDecision();

    // ---- the change-channels sheet (VelraNoAvaloniaApp piece) ----

    /// <summary>Gemini's CLI needs a channel that speaks Gemini's protocol among the chosen ones.</summary>
    private Func<string, string, IReadOnlyCollection<string>, Task<string?>> _changeGeminiProtocolProblemAsync => (_, _, channelIds) =>
        Task.FromResult(_changeChannels.Any(channel => channelIds.Contains(channel.Id)
                                                        && channel.DetectedProtocols?.Contains(AiGatewayCli.GeminiProtocol) == true)
            ? null
            : Translate("AiGateway.Clients.ChangeRoute.GeminiProtocolMissing"));

    internal static Func<RoutingSimulationRequest, Task<RoutingSimulationResponse>>? AiGatewayRoutePreviewForTests { get; set; }

    /// <summary>After a refused route the sheet tells what the gateway reports about itself.</summary>
    private async Task BuildAndSetOnboardingDiagnosticsAsync()
    {
        try
        {
            var diagnostics = await AiGatewayAdminClient.GetDiagnosticsAsync();
            ChangeSummaryText = diagnostics.Version;
        }
        catch (Exception ex)
        {
            ChangeSummaryText = AdminErrorMessage(ex);
        }
    }
}

/// <summary>The AI CLIs the change-channels sheet treats apart.</summary>
internal static class AiGatewayCli
{
    public const string Gemini = "Gemini";
    public const string GeminiProtocol = "gemini";
}

/// <summary>Key names of the Clients page's setup: "&lt;ClientKind&gt;-…" per client.</summary>
internal static class BatchClientModelConfigurator
{
    private static readonly string[] ClientKinds = ["ClaudeCode", "Codex", "QwenCode", "KimiCli", "CodeBuddy", "OpenCode", "Crush"];

    public static bool IsManagedTokenName(string? name) =>
        name != null && ClientKinds.Any(kind => name.StartsWith(kind + "-", StringComparison.Ordinal));

    public static bool ContainsClient(string? name, string clientKind) =>
        name?.Contains(clientKind, StringComparison.OrdinalIgnoreCase) == true;
}

/// <summary>The models a client's key is checked with before its route changes, and the check on the gateway's preview.</summary>
internal static class AiGatewayClientModelMappings
{
    /// <summary>The key's own models, else the first model of each chosen channel; in the protocol the client speaks.</summary>
    public static IReadOnlyList<(string SourceProtocol, string SourceModel)> ResolveCandidateModels(
        string clientKind, IEnumerable<string>? allowedModels, IEnumerable<AiChannel> channels)
    {
        var protocol = clientKind == AiGatewayClientOrder.ClaudeCode
            ? LanguageTokens.AiGatewayProtocolAnthropicMessages
            : LanguageTokens.AiGatewayProtocolOpenAiChat;
        var models = allowedModels?.Where(m => !string.IsNullOrWhiteSpace(m) && m != AiGatewayConstants.AllChannelsSelectionSentinel).ToList() ?? new();
        if (models.Count == 0)
        {
            models = channels.Select(c => (c.Models is { Count: > 0 } ? c.Models : c.DiscoveredModels)?.FirstOrDefault())
                .OfType<string>()
                .Distinct(StringComparer.Ordinal)
                .ToList();
        }

        return models.Select(model => (protocol, model)).ToList();
    }

    /// <summary>The key may be used and one of the route's channels takes the request.</summary>
    public static bool PassesRelayCandidateCheck(RoutingSimulationResponse preview, AiRoutingPolicy policy) =>
        preview.TokenUsable && preview.Candidates.Any(c => c.Eligible && policy.ChannelIds.Contains(c.Id, StringComparer.Ordinal));

    public static string BuildRelayCandidateFailureMessage(RoutingSimulationResponse preview, string sourceModel) =>
        RoutingSimulationHelper.BuildSummary(preview, sourceModel);
}
