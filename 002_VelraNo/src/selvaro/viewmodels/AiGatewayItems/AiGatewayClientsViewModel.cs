/*
 * Holds the card list of the supported coding clients, plus the state of the client setup sheet
 * and the change-channels sheet, for the AI gateway clients page. The constructor builds seven
 * client cards and gives each one its own takeover-state, connect and disconnect delegates. Four
 * of the cards also get an onboarding client kind, a policy acceptance predicate and a policy path
 * resolver. Gateway calls go through delegate fields that default to AiGatewayAdminClient or
 * AiGatewayConnectService methods, and internal properties let code in the same assembly replace
 * them. ResolveClientKeyId picks a client's key id in three tiers: the stored binding, then a
 * client key, then a fallback key.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

#endregion

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>
    /// Fixed number of channel options per page when the setup channel list is paged.
    /// </summary>
    internal const int SetupChannelPageSize = 12;

    [ObservableProperty] private string? focusedClientKind;
    [ObservableProperty] private double setupProgress;
    /// <summary>
    /// A non-null receipt switches the sheet from the form to the receipt view, so the attributes
    /// raise change notifications for IsShowingSetupReceipt, IsShowingSetupForm and
    /// ClientSetupSheetTitle whenever it changes.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsShowingSetupReceipt))] [NotifyPropertyChangedFor(nameof(IsShowingSetupForm))] [NotifyPropertyChangedFor(nameof(ClientSetupSheetTitle))] private AiGatewayClientSetupReceipt? lastSetupReceipt;
    [ObservableProperty] private bool isVerifyingSetup;

    private Action<AiRequestNavigation>? navigateToRequests;
    private AiGatewayOnboardingCompletionGate? onboardingCompletionGate;
    private SetupContext setupContext;
    private ChangeContext changeContext;
    private IReadOnlyList<SetupChannelOption>? setupChannelOptions;
    private int setupChannelPage;
    private readonly ObservableCollection<AiGatewayClientCardViewModel> clients;
    private readonly Func<Task<List<TokenInfo>>> tokenLoader;
    private Func<RoutingSimulationRequest, Task<RoutingSimulationResponse>>? routingSimulationLoader;
    private Func<string, UpdateTokenRequest, Task<TokenInfo>>? tokenUpdater;
    private Func<bool, UserControl>? resetViewFactory;
    private Func<AiGatewayClientCardViewModel, Task<bool>>? confirmMateHandoff;
    /// <summary>
    /// Raises IsClientListVisible as well, because the client list is hidden while a setup is in
    /// progress.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsClientListVisible))] private bool isSettingUpClient;
    [ObservableProperty] private bool showReconfigureHeader;
    /// <summary>
    /// ClientSetupSheetTitle falls back to this title when no receipt is shown, so it is notified
    /// too.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ClientSetupSheetTitle))] private string? setupTitle;
    [ObservableProperty] private string? setupKeySummary;
    [ObservableProperty] private string? setupKeyDetail;
    [ObservableProperty] private string? setupModelSummary;
    [ObservableProperty] private string? setupModelDetail;
    [ObservableProperty] private bool configureKeysInMate;
    [ObservableProperty] private bool configureModelsInMate;
    [ObservableProperty] private bool canConfigureKeysInMate;
    [ObservableProperty] private bool canConfigureModelsInMate;
    [ObservableProperty] private string? setupConfirmButtonTextOverride;
    [ObservableProperty] private string? setupHeaderTitle;
    [ObservableProperty] private string? setupStatusText;
    [ObservableProperty] private string? setupErrorTitle;
    [ObservableProperty] private string? setupErrorDetail;
    [ObservableProperty] private bool isSetupErrorVisible;
    [ObservableProperty] private bool isSetupComplete;
    private AiGatewayRoutingPolicyDraft? changeDraftPolicy;
    [ObservableProperty] private string? changeSummaryText;
    [ObservableProperty] private bool isLoadingChannels;
    private string? setupCurrentKeyId;
    private AiGatewayClientCardViewModel? pendingSetupClient;
    /// <summary>
    /// A lease of the same type is passed to the onboarding verify invoker alongside each verify
    /// request.
    /// </summary>
    private AiGatewayWriteGate.Lease? setupWriteLease;
    private Action? pendingSetupCallback;
    /// <summary>
    /// Raises IsClientListVisible as well, because changing channels also hides the client list.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsClientListVisible))] private bool isChangingChannels;
    [ObservableProperty] private string? routingTitle;
    [ObservableProperty] private string? routingDetail;
    private AiGatewayRoutingPolicyDraft? originalChangePolicy;
    private string? changeClientKind;
    private AiGatewayClientCardViewModel? changeClient;
    private TokenInfo? changeKey;

    private readonly AiGatewayConnectService _connectService = new();
    private readonly AiGatewayIntegrationReceiptStore integrationReceiptStore = new();
    /// <summary>
    /// The default invoker forwards to AiGatewayAdminClient.VerifyOnboardingAsync. It is a static
    /// lambda, so it captures no instance state. OnboardingVerifyInvoker can swap it out.
    /// </summary>
    private Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> onboardingVerifyInvoker =
        static (request, lease) => AiGatewayAdminClient.VerifyOnboardingAsync(request, lease);
    /// <summary>
    /// Uses ordinal comparison, so key ids that differ only in letter case are kept as separate
    /// entries.
    /// </summary>
    private readonly Dictionary<string, AiGatewayOnboardingCompletionOutcome> completionOutcomesByKeyId = new(StringComparer.Ordinal);
    private readonly DialogService dialogService = new();
    /// <summary>
    /// These loader and reconciler defaults point at the admin client and connect service methods.
    /// The internal properties below can replace each one.
    /// </summary>
    private Func<Task<List<AiChannel>>> channelsLoader = AiGatewayAdminClient.GetChannelsAsync;
    private Func<Task<List<AiAllowance>>> allowancesLoader = AiGatewayAdminClient.GetAllowancesAsync;
    private Func<string, string, IReadOnlyCollection<string>, Task<string>> clientMappingsReconciler = AiGatewayConnectService.ReconcileClientMappingsForChannelsAsync;
    /// <summary>
    /// Key ids are compared ordinally here, the same as in completionOutcomesByKeyId.
    /// </summary>
    private Dictionary<string, TokenInfo> clientKeys = new(StringComparer.Ordinal);
    [ObservableProperty] private IReadOnlyList<string> availableKeyNames = Array.Empty<string>();
    [ObservableProperty] private string setupModelSearch = string.Empty;
    /// <summary>
    /// Starts with all channels selected. Toggling it also raises a change notification for
    /// IsSetupUseSpecificChannels.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsSetupUseSpecificChannels))] private bool setupUseAllChannels = true;
    private readonly ObservableCollection<AiGatewayKeyChipViewModel> availableKeys = new();
    private readonly ObservableCollection<AiGatewayRouteChannelRowViewModel> availableChannelRows = new();
    [ObservableProperty] private string keySearch = string.Empty;
    [ObservableProperty] private string channelSearch = string.Empty;
    /// <summary>
    /// Changing the model list also raises a change notification for SetupModelHint.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(SetupModelHint))] private IReadOnlyList<string> availableModels = Array.Empty<string>();
    private readonly ObservableCollection<AiGatewaySetupModelChipViewModel> selectedSetupModels = new();
    private readonly ObservableCollection<AiGatewaySetupModelChipViewModel> availableModelChips = new();
    private List<AiGatewayRoutingConnectChannel> selectedConnectChannels = [];
    /// <summary>
    /// The default receipt path is resolved once, when the view model is constructed.
    /// </summary>
    private string setupReceiptStatePath = AiGatewayOnboardingStatePaths.GetDefaultReceiptPath();
    private List<string> setupPreferredModels = [];
    private List<string> setupKnownModels = [];
    private readonly ObservableCollection<AiGatewayKeyChipViewModel> changeAvailableKeys = new();
    private readonly ObservableCollection<AiGatewayRouteChannelRowViewModel> changeAvailableChannelRows = new();
    private List<AiChannel> clientMappingKnownChannels = [];

    /// <summary>
    /// Chains to the internal constructor with AiGatewayAdminClient.GetKeysAsync as the key loader.
    /// </summary>
    public AiGatewayClientsViewModel() : this(AiGatewayAdminClient.GetKeysAsync)
    {
    }

    /// <summary>
    /// Accepts any key loader, builds the fixed set of client cards and subscribes to their state
    /// changes.
    /// </summary>
    internal AiGatewayClientsViewModel(Func<Task<List<TokenInfo>>> tokenLoader)
    {
        this.tokenLoader = tokenLoader;
        // Cards appear in this order on the page. Only the Claude, Codex, Qwen and Kimi cards
        // receive an onboarding kind, a policy predicate and a policy path resolver; the last
        // three take only the first eight arguments. The Claude predicate returns true for a null
        // policy, or when ClaudePolicyExpansion.Expand reports
        // EntitlementLossAcknowledgementRequired.
        clients = new ObservableCollection<AiGatewayClientCardViewModel>
        {
            new AiGatewayClientCardViewModel(
                "AI.Clients.ClaudeCode",
                "AI.Clients.Claude",
                "AI.Clients.Connect.ClaudeDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.ClaudeConfigPath,
                GetClaudeTakeoverState,
                ConnectAsync,
                DisconnectItemAsync,
                AiGatewayOnboardingClientKind.ClaudeCode,
                static policy => policy == null || ClaudePolicyExpansion.Expand(policy).EntitlementLossAcknowledgementRequired,
                ResolveClaudePolicyPath),
            new AiGatewayClientCardViewModel(
                "AI.Clients.CodexCLI",
                "AI.Clients.Codex",
                "AI.Clients.Connect.CodexDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.CodexConfigPath,
                GetCodexTakeoverState,
                ConnectCodexAsync,
                DisconnectCodexAsync,
                AiGatewayOnboardingClientKind.Codex,
                AcceptsCodexPolicy,
                ResolveCodexPolicyPath),
            new AiGatewayClientCardViewModel(
                "AI.Clients.QwenCode",
                "AI.Clients.Qwen",
                "AI.Clients.Connect.QwenDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.QwenConfigPath,
                GetQwenTakeoverState,
                ConnectQwenAsync,
                DisconnectQwenAsync,
                AiGatewayOnboardingClientKind.QwenCode,
                AcceptsQwenPolicy,
                ResolveQwenPolicyPath),
            new AiGatewayClientCardViewModel(
                "AI.Clients.KimiCLI",
                "AI.Clients.Kimi",
                "AI.Clients.Connect.KimiDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.KimiConfigPath,
                GetKimiTakeoverState,
                ConnectKimiAsync,
                DisconnectKimiAsync,
                AiGatewayOnboardingClientKind.KimiCli,
                AcceptsKimiPolicy,
                ResolveKimiPolicyPath),
            new AiGatewayClientCardViewModel(
                "AI.Clients.CodeBuddyCode",
                "AI.Clients.CodeBuddy",
                "AI.Clients.Connect.CodeBuddyDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.CodeBuddyConfigPath,
                GetCodeBuddyTakeoverState,
                ConnectCodeBuddyAsync,
                DisconnectCodeBuddyAsync),
            new AiGatewayClientCardViewModel(
                "AI.Clients.OpenCode",
                "AI.Clients.OpenCode",
                "AI.Clients.Connect.OpenCodeDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.OpencodeConfigPath,
                GetOpenCodeTakeoverState,
                ConnectOpenCodeAsync,
                DisconnectOpenCodeAsync),
            new AiGatewayClientCardViewModel(
                "AI.Clients.Crush",
                "AI.Clients.Crush",
                "AI.Clients.Connect.CrushDescription",
                "AI.Clients.ConfiguredProvider.VelraNo",
                _connectService.CrushConfigPath,
                GetCrushTakeoverState,
                ConnectCrushAsync,
                DisconnectCrushAsync)
        };

        // This runs after the collection is assigned, because Clients reads the clients field.
        // Every card then reports its state changes through OnClientStateChanged.
        foreach (var client in Clients)
        {
            client.StateChanged = OnClientStateChanged;
        }
    }

    /// <summary>
    /// Exactly one of IsShowingSetupReceipt and IsShowingSetupForm is true at any time, since both
    /// are derived from the same receipt reference.
    /// </summary>
    public bool IsShowingSetupReceipt => LastSetupReceipt != null;
    public bool IsShowingSetupForm => LastSetupReceipt == null;
    /// <summary>
    /// Shows the translated receipt title while a receipt is present. Otherwise it shows
    /// SetupTitle, which may be null.
    /// </summary>
    public string? ClientSetupSheetTitle => IsShowingSetupReceipt
        ? Translate("AI.Clients.SetupReceipt.Title")
        : SetupTitle;

    internal void SetFocusedClientKind(string? clientKind)
    {
        // Blank input is stored as null; for example, both "" and "  " become null. Consumers
        // therefore only need to check for null.
        FocusedClientKind = string.IsNullOrWhiteSpace(clientKind) ? null : clientKind;
    }

    public Action<AiRequestNavigation>? NavigateToRequests
    {
        get => navigateToRequests;
        set => navigateToRequests = value;
    }

    internal Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> OnboardingVerifyInvoker
    {
        get => onboardingVerifyInvoker;
        set => onboardingVerifyInvoker = value;
    }

    /// <summary>
    /// Returns false when no onboarding completion gate exists yet.
    /// </summary>
    public bool CanRetryOnboardingVerification => onboardingCompletionGate?.CanRetry ?? false;

    /// <summary>
    /// Uses the retry label only while the completion gate allows a retry; otherwise it uses the
    /// receipt Done label.
    /// </summary>
    public string SetupConfirmButtonText =>
        Translate(CanRetryOnboardingVerification
            ? "AI.Clients.Onboarding.VerifyRetryButton"
            : "AI.Clients.SetupReceipt.Done");

    public ObservableCollection<AiGatewayClientCardViewModel> Clients => clients;

    /// <summary>
    /// True only when neither the setup sheet nor the change-channels sheet is active.
    /// </summary>
    public bool IsClientListVisible => !IsChangingChannels && !IsSettingUpClient;

    /// <summary>
    /// Counted again from the cards on every read, so it always matches their current IsConnected
    /// values.
    /// </summary>
    public int ConnectedClientCount => Clients.Count(static client => client.IsConnected);

    /// <summary>
    /// The count fills the first placeholder of the translated text. For example, three connected
    /// cards put 3 into that slot.
    /// </summary>
    public string ConnectedClientCountText => string.Format(LanguageManager.GetTranslatedText("AI.Clients.ConnectedCount"), ConnectedClientCount);

    /// <summary>
    /// These are computed properties with no backing field, so the bindings refresh only when this
    /// method raises their notifications.
    /// </summary>
    private void NotifyClientsChanged()
    {
        OnPropertyChanged(nameof(ConnectedClientCountText));
        OnPropertyChanged(nameof(IsClientListVisible));
    }

    /// <summary>
    /// Each of these internal properties reads or replaces one delegate field, which changes how
    /// later calls reach the gateway or build views.
    /// </summary>
    internal Func<Task<List<AiChannel>>> ChannelsLoader
    {
        get => channelsLoader;
        set => channelsLoader = value;
    }

    internal Func<Task<List<AiAllowance>>> AllowancesLoader
    {
        get => allowancesLoader;
        set => allowancesLoader = value;
    }

    internal Func<RoutingSimulationRequest, Task<RoutingSimulationResponse>>? RoutingSimulationLoader
    {
        get => routingSimulationLoader;
        set => routingSimulationLoader = value;
    }

    internal Func<string, UpdateTokenRequest, Task<TokenInfo>>? TokenUpdater
    {
        get => tokenUpdater;
        set => tokenUpdater = value;
    }

    internal Func<string, string, IReadOnlyCollection<string>, Task<string>> ClientMappingsReconciler
    {
        get => clientMappingsReconciler;
        set => clientMappingsReconciler = value;
    }

    internal Func<bool, UserControl>? ResetViewFactory
    {
        get => resetViewFactory;
        set => resetViewFactory = value;
    }

    internal Func<AiGatewayClientCardViewModel, Task<bool>>? ConfirmMateHandoff
    {
        get => confirmMateHandoff;
        set => confirmMateHandoff = value;
    }

    internal static (string Title, string Detail) BuildClientConfirmationText(AiGatewayClientCardViewModel client)
    {
        var title = LanguageManager.GetTranslatedText("");
        var detail = string.Format(LanguageManager.GetTranslatedText(""), client.DisplayName);
        return (title, detail);
    }

    /// <summary>
    /// Reads the stored binding for the card's client kind with ReadClientBinding, then applies the
    /// same three-tier lookup as the overload below.
    /// </summary>
    internal static string? ResolveClientKeyId(IEnumerable<TokenInfo> tokens, AiGatewayClientCardViewModel client)
    {
        return ResolveClientKeyId(tokens, client, ReadClientBinding(client.ClientKind));
    }

    internal static string? ResolveClientKeyId(IEnumerable<TokenInfo> tokens, AiGatewayClientCardViewModel client, AiGatewayClientBinding? binding)
    {
        // Up to three FirstOrDefault passes may run over the tokens. Any input that already
        // implements IReadOnlyCollection is reused as is, and any other sequence is copied into a
        // list once so it is not enumerated more than once.
        var tokenList = tokens as IReadOnlyCollection<TokenInfo> ?? tokens.ToList();
        // The binding is consulted only when it carries a non-empty KeyId. A binding without one
        // goes straight to the client-key tier.
        if (binding != null && !string.IsNullOrEmpty(binding.KeyId))
        {
            var boundKey = tokenList.FirstOrDefault(token => IsBoundKey(token, binding));
            // If the bound id no longer matches any token, the lookup falls through to the next
            // tiers instead of returning null.
            if (boundKey != null)
            {
                return boundKey.Id;
            }
        }

        // Second tier: the first token that IsClientKey accepts for this card.
        var clientKey = tokenList.FirstOrDefault(token => IsClientKey(token, client));
        if (clientKey != null)
        {
            return clientKey.Id;
        }

        // Last tier: the first token accepted by IsFallbackClientKey. The method returns null when
        // nothing matches, including when the token list is empty.
        return tokenList.FirstOrDefault(token => IsFallbackClientKey(token, client))?.Id;
    }
}
