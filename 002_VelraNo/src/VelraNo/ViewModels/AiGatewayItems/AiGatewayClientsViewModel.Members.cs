using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Members of the Clients page that its pieces call and none of them declares.
/// </summary>
public partial class AiGatewayClientsViewModel
{
    // The fields behind the change hooks in VelraNo/ViewModels/AiGatewayItems/AiGatewayClientsViewModel.cs.
    [ObservableProperty] private string _clientSearchText = string.Empty;
    [ObservableProperty] private bool _setupShowAllModels;
    [ObservableProperty] private bool _setupUseSpecificChannels;
    [ObservableProperty] private string _setupModelFilterText = string.Empty;
    [ObservableProperty] private string _setupPrimaryModel = string.Empty;
    [ObservableProperty] private string _setupSmallModel = string.Empty;

    // The setup sheet's state: the card and route draft that GenerateConfigForClientAsync opens it with, the
    // gateway's channels and load-balance strategy, the channels still to probe, and the sheet's chip/row lists.
    private AiGatewayClientCardViewModel? _setupClient;
    private AiGatewayRoutingPolicyDraft? _setupPolicyDraft;
    private string? _setupConfigureClientKind;
    private List<AiGatewayRoutingConnectChannel> _setupRoutingChannels = new();
    private string _setupLoadBalanceStrategy = string.Empty;
    private List<string> _setupSelectedChannelIds = new();
    private readonly ObservableCollection<AiGatewayKeyChipViewModel> _setupChannelChips = new();
    private readonly ObservableCollection<AiGatewayRouteChannelRowViewModel> _setupRouteChannelRows = new();
    private readonly ObservableCollection<AiGatewaySetupModelChipViewModel> _setupPrimaryModelChips = new();
    private readonly ObservableCollection<AiGatewaySetupModelChipViewModel> _setupSmallModelChips = new();
    [ObservableProperty] private IReadOnlyList<string> _setupModelCandidates = Array.Empty<string>();
    [ObservableProperty] private string _setupModelListRaw = string.Empty;
    [ObservableProperty] private string _setupModelInputMode = AiGatewayConnectService.SetupModelInputMode.None;
    private readonly HashSet<string> _setupBatchKinds = new(StringComparer.Ordinal);
    private AiGatewayClientCardViewModel? _setupStatusMessage;
    private CancellationTokenSource? _setupApplyCts;

    // The change-channels sheet: the key being edited and the gateway's channels it may route to.
    [ObservableProperty] private string? _changeTitle;
    [ObservableProperty] private string? _changeErrorMessage;
    private string? _changeTokenId;
    private List<AiChannel> _changeChannels = new();

    /// <summary>Takes the models the setup sheet offers and rebuilds its model chips.</summary>
    private void ApplySetupModelCandidates(IReadOnlyList<string> models)
    {
        SetupModelCandidates = models;
        RebuildModelChips(models);
    }

    /// <summary>A gateway channel as the routing analyzer reads it.</summary>
    private static AiGatewayRoutingConnectChannel ToRoutingConnectChannel(AiChannel channel) => new(
        channel.Id,
        channel.Enabled,
        channel.DerivedStatus ?? channel.HealthStatus ?? string.Empty,
        channel.Priority,
        channel.ChannelType,
        channel.UpstreamKind ?? string.Empty,
        channel.DetectedProtocols ?? new List<string>(),
        channel.Models ?? new List<string>(),
        DiscoveredModels: channel.DiscoveredModels);

    /// <summary>Re-reads every card's config file state (the Channels page awaits it before it applies a destination).</summary>
    internal Task LoadClients()
    {
        RefreshStates();
        return Task.CompletedTask;
    }

    /// <summary>Opens the setup sheet for the focused client (else the first) with the Channels page's channel chosen.</summary>
    internal async Task BeginDraftAsync(string channelId)
    {
        var card = Clients.FirstOrDefault(c => string.Equals(c.ClientKind, FocusedClientKind, StringComparison.Ordinal))
                   ?? Clients.FirstOrDefault();
        if (card == null)
        {
            return;
        }

        await GenerateConfigForClientAsync(card);
        _setupPolicyDraft?.SetSelected(true, channelId);
        RebuildRouteRows();
        RefreshModelCandidates();
        RefreshSetupRoutingDecision();
        NotifyConfirmCanExecuteChanged();
    }

    /// <summary>Connects the client of the open setup sheet: creates its gateway key and writes its config.</summary>
    [RelayCommand(CanExecute = nameof(CanConfirmSetupClient))]
    private async Task ConfirmSetupClient()
    {
        var card = _setupClient;
        var policy = _setupPolicyDraft?.ToRoutingPolicy();
        if (card == null || policy == null)
        {
            return;
        }

        IsApplyingSetup = true;
        SetupErrorMessage = null;
        try
        {
            var modelChoice = BuildSetupModelChoice(card, policy.ChannelIds);
            var keyChoice = new AiGatewayConnectService.SetupKeyChoice.CreateNew(SetupNewName, card.DisplayName, policy.ChannelIds);
            var result = await card.ConnectAsync(keyChoice, modelChoice);
            card.SetMessage(result.Success ? null : result.Detail, result.Success);
            if (!result.Success)
            {
                SetupErrorMessage = result.Detail;
                return;
            }

            await SaveClientBindingAsync(result, card, SetupNewName);
            LastSetupReceipt = BuildSetupReceipt(
                new[] { card },
                policy,
                new Dictionary<string, AiGatewayConnectService.SetupModelChoice>(StringComparer.Ordinal) { [card.ClientKind] = modelChoice },
                succeeded: false); // no first request was verified: the receipt says so
            IsSettingUpClient = false;
        }
        catch (Exception ex)
        {
            SetupErrorMessage = AdminErrorMessage(ex);
        }
        finally
        {
            IsApplyingSetup = false;
            RefreshCardState(card);
        }
    }

    /// <summary>A key name the setup sheet accepts: one line of letters, digits, '-', '_' or '.'.</summary>
    private static readonly System.Text.RegularExpressions.Regex SetupKeyNameRegex = new(@"^[\w.-]{1,64}$");

    // The setup sheet: whether the model chips (12 or fewer) show, and the route the sheet's draft makes.
    [ObservableProperty] private bool _setupShowModelChips;

    public bool SetupShowRouting => _setupPolicyDraft != null;

    public string SetupRoutingSummary => _setupPolicyDraft is { OrderedChannelIds.Count: > 0 } draft
        ? string.Join(AiGatewayClientValues.ReceiptListSeparator, draft.OrderedChannelIds.Select(ChannelDisplayName))
        : Translate("AiGateway.Clients.ChangeRoute.SummaryNone");

    public string SetupRoutingHint => Translate(AiGatewayClientValues.RoutingModeKeyPrefix + (_setupPolicyDraft?.Mode ?? string.Empty));

    /// <summary>A channel's name as the setup draft knows it (else its id).</summary>
    private string ChannelDisplayName(string channelId) =>
        _setupPolicyDraft?.ChannelStates.FirstOrDefault(state => state.Id == channelId)?.Name ?? channelId;

    private void OnClientStateChanged()
    {
        OnPropertyChanged(nameof(ConnectedClientCount));
        NotifyClientsChanged();
    }

    private static bool IsBoundKey(TokenInfo token, AiGatewayClientBinding binding) =>
        string.Equals(token.Id, binding.KeyId, StringComparison.Ordinal);

    // The setup sheet names a client's key "<ClientKind>-<time>" (GenerateConfigForClientAsync).
    private static bool IsClientKey(TokenInfo token, AiGatewayClientCardViewModel client) =>
        token.Name?.StartsWith(client.ClientKind + "-", StringComparison.Ordinal) == true;

    private static bool IsFallbackClientKey(TokenInfo token, AiGatewayClientCardViewModel client) =>
        token.Name?.Contains(client.ClientKind, StringComparison.OrdinalIgnoreCase) == true;

    private static string? FindClientTokenId(IEnumerable<TokenInfo> tokens, AiGatewayClientCardViewModel client) =>
        ResolveClientKeyId(tokens, client);

    /// <summary>With "all channels" every channel chip counts as chosen.</summary>
    private void SyncSetupSelectedChannels()
    {
        if (SetupUseAllChannels)
        {
            foreach (var chip in SetupChannelChips)
            {
                chip.IsSelected = true;
            }
        }
    }

    private void RefreshSetupChannelChoices()
    {
        RebuildRouteRows();
        NotifyConfirmCanExecuteChanged();
    }

    private void ReconcileSetupInputs()
    {
        SyncModelChipSelection();
        NotifyConfirmCanExecuteChanged();
    }

    /// <summary>Writes the gateway session's lease for the setup; refused (with the gate's text) when no session may write.</summary>
    private async Task<bool> EnsureGatewayReadyAsync(int clientCount, AiGatewayWriteGate.Lease? lease)
    {
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        setupWriteLease = lease ?? AiGatewayWriteGate.CaptureLease();
        var reason = AiGatewayWriteGate.EvaluateLease(setupWriteLease.Value);
        if (reason == AiGatewayWriteBlockReason.None)
        {
            return true;
        }

        AiGatewayGatePrompt.Send(reason, this);
        return false;
    }

    private async Task<bool> ConfirmDisconnectAsync(AiGatewayClientCardViewModel card)
    {
        var (title, detail) = BuildClientConfirmationText(card);
        return await dialogService.ShowConfirmation(title, detail, title, true, null, null) == true;
    }

    private void RefreshCardAfterDisconnect(AiGatewayClientCardViewModel card) => RefreshCardState(card);

    [RelayCommand]
    private Task SetupClient(AiGatewayClientCardViewModel? card) => GenerateConfigForClientAsync(card);

    [RelayCommand]
    private Task DisconnectClient(AiGatewayClientCardViewModel card) => RequestDisconnectAsync(card);

    [RelayCommand]
    private Task ChangeChannels(AiGatewayClientCardViewModel? card) => ShowChangeChannelsDialogAsync(card);

    [RelayCommand]
    private Task SaveChangeChannels() => ChangeModelAsync();
}
