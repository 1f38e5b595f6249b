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

    [ObservableProperty] private bool _isApplyingSetup;

    [ObservableProperty] private bool _setupIsBatch;

    [ObservableProperty] private string? _setupHint;

    [ObservableProperty] private string? _setupErrorMessage;

    [ObservableProperty] private string? _setupRoutingDecisionText;

    [ObservableProperty] private string? _setupRoutingGroupsText;

    [ObservableProperty] private bool _setupRoutingNeedsProbe;

    [ObservableProperty] private bool _setupIsProbing;

    [ObservableProperty] private bool _setupShowAdvanced;

    [ObservableProperty] private bool _setupShowTierModels;

    [ObservableProperty] private string? _setupTierAwareHint;

    [ObservableProperty] private string? _setupTierUpstreamManagedHint;

    [ObservableProperty] private IReadOnlyList<string> _setupTierModelCandidates = Array.Empty<string>();

    [ObservableProperty] private string? _setupOpusModel;

    [ObservableProperty] private string? _setupSonnetModel;

    [ObservableProperty] private string? _setupHaikuModel;

    [ObservableProperty] private bool _setupTierNeedsModelDiscovery;

    [ObservableProperty] private bool _setupIsDiscoveringModels;

    [ObservableProperty] private string _setupNewName = string.Empty;

    private AiGatewayConnectService.SetupModelChoice BuildSetupModelChoice()
    {
        string mode = _setupModelInputMode;
        if (mode == AiGatewayConnectService.SetupModelInputMode.ClaudeTiers)
        {
            if (!SetupShowTierModels)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            ClaudeTierModels claudeTierModels =
                new ClaudeTierModels(SetupOpusModel, SetupSonnetModel, SetupHaikuModel);
            if (claudeTierModels.Opus == null &&
                claudeTierModels.Sonnet == null && claudeTierModels.Haiku == null)
            {
                return new AiGatewayConnectService.SetupModelChoice.None();
            }

            return new AiGatewayConnectService.SetupModelChoice.ClaudeTiers(claudeTierModels,
                _setupModelCandidates.ToList());
        }

        if (mode == AiGatewayConnectService.SetupModelInputMode.None)
        {
            return new AiGatewayConnectService.SetupModelChoice.None();
        }

        if (mode == AiGatewayConnectService.SetupModelInputMode.DualPrimarySmall)
        {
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
        _setupApplyCts?.Cancel();
        _setupApplyCts = null;
        IsSettingUpClient = false;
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
        if (!keepSetupErrorMessage && _setupStatusMessage != null)
        {
            _setupStatusMessage.SetMessage(null, AiClientMessageLevel.Neutral);
        }

        _setupStatusMessage = null;
        SetupChannelChips.Clear();
        SetupRouteChannels.Clear();
        _setupConfigureClientKind = null;
        _setupRoutingChannels = new List<AiGatewayRoutingConnectChannel>();
        _setupPolicyDraft = null;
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
        _setupBatchKinds.Clear();
        foreach (AiGatewayClientCardViewModel card in Clients)
        {
            card.IsBatchSelected = false;
            card.HasBatchManagedKey = false;
        }

        SetupNewName = string.Empty;
        SetupUseAllChannels = true;
        SetupPrimaryModel = string.Empty;
        SetupSmallModel = null;
        SetupModelListRaw = string.Empty;
        SetupModelCandidates = Array.Empty<string>();
    }

    /// <summary>Projects a channel into the routing-connect shape used by the setup form.</summary>
    private static AiGatewayRoutingConnectChannel ToExistingRoutingChannel(AiChannel channel)
    {
        return new AiGatewayRoutingConnectChannel(channel.Id, channel.Enabled,
            channel.DerivedStatus ?? channel.HealthStatus ?? Translate("Common.Status.Unknown"),
            channel.Priority, channel.ChannelType, channel.UpstreamKind,
            channel.DetectedProtocols ?? new List<string>(),
            channel.Models,
            channel.EndpointCapabilities?.Anthropic?.AcceptsClaudeNames,
            channel.EndpointCapabilities?.Anthropic?.TierAware,
            channel.DiscoveredModels);
    }

    public ObservableCollection<AiGatewayKeyChipViewModel> ChangeChannelChips { get; } =
        new ObservableCollection<AiGatewayKeyChipViewModel>();

    public ObservableCollection<AiGatewayRouteChannelRowViewModel> ChangeRouteChannels { get; } =
        new ObservableCollection<AiGatewayRouteChannelRowViewModel>();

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

    public string ChangeRouteSelectionCount =>
        string.Format(CultureInfo.CurrentCulture, Translate("AiGateway.Clients.ChangeRoute.SelectionCount"),
            changeDraftPolicy?.OrderedChannelIds.Count ?? 0);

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

    private void ToggleChangeRouteChannel(AiGatewayRouteChannelRowViewModel row)
    {
        if (changeDraftPolicy == null || !row.CanToggle)
        {
            return;
        }

        changeDraftPolicy.SetSelected(!row.IsSelected, row.Id);
        RebuildChangeRouteChannels();
    }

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

    [RelayCommand]
    private void CancelChangeChannels()
    {
        IsChangingChannels = false;
        changeClient = null;
        changeKey = null;
        _changeTokenId = null;
        changeDraftPolicy = null;
        ChangeRouteChannels.Clear();
    }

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

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        RefreshStates();
    }
}
