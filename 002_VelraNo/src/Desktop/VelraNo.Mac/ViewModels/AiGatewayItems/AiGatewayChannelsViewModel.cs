/*
 * Holds the state behind the AI gateway channels screen: the channel list, a detail pane with
 * balance, stats and timeseries, a multi-step sheet for creating or editing a channel,
 * connectivity tests, upstream and capability probes, model pricing, and an OAuth sign-in flow.
 * Most fields are CommunityToolkit.Mvvm observable fields, so each one generates a bindable
 * property. Each NotifyPropertyChangedFor attribute raises change events for a dependent property
 * whenever its field changes, which keeps derived view flags in step with the raw state. Backend
 * calls and navigation are held as delegates, so every server request and page change goes through
 * whatever callbacks were supplied.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    /// <summary>
    /// Sub-page navigation is non-nullable and must always be supplied; the remaining navigation
    /// callbacks are nullable and may be absent.
    /// </summary>
    private readonly Action<AiGatewaySubPage> _navigateToSubPage;
    private readonly Action<string>? _navigateToChannelDetail;
    private readonly Action<string>? _navigateToLogs;
    private readonly Action<AiRequestNavigation>? _navigateToRequestDetail;
    private readonly Action<string>? _navigateToKeysForChannel;

    /// <summary>
    /// Backs the detail pane for one selected channel: its stats text, balance with units, and any
    /// balance load error.
    /// </summary>
    [ObservableProperty] private AiChannelViewModel? _detailChannel;
    [ObservableProperty] private string? _detailStatsText;
    [ObservableProperty] private double _detailBalance;
    [ObservableProperty] private string _detailBalanceUnits = "";
    [ObservableProperty] private string? _detailBalanceError;
    [ObservableProperty] private bool _isChannelEditing;
    [ObservableProperty] private bool _isChannelCreating;
    /// <summary>
    /// A change here also refreshes ShowWorkflowErrorMessage and HasChannelLoadError, so the error
    /// banner and the list's load-error state update together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowWorkflowErrorMessage))]
    [NotifyPropertyChangedFor(nameof(HasChannelLoadError))]
    private string? _channelError;
    [ObservableProperty]
    private string? _workflowSuccessMessage;
    /// <summary>
    /// The template picker shares the sheet with the list and the step views, so toggling it
    /// refreshes list visibility, step flags, and the sheet title and subtitle in one pass.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShowingList))]
    [NotifyPropertyChangedFor(nameof(HasChannelLoadError))]
    [NotifyPropertyChangedFor(nameof(IsChannelEntryStep))]
    [NotifyPropertyChangedFor(nameof(IsDestinationApplyStep))]
    [NotifyPropertyChangedFor(nameof(IsWorkflowReceiptStep))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetTitle))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetSubtitle))]
    private bool _isShowingTemplatePicker;
    /// <summary>
    /// Opening or closing the editor changes the sheet header, error visibility and whether the
    /// pricing section shows, so all of those are re-notified.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsShowingList))]
    [NotifyPropertyChangedFor(nameof(HasChannelLoadError))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetTitle))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetSubtitle))]
    [NotifyPropertyChangedFor(nameof(ShowWorkflowErrorMessage))]
    [NotifyPropertyChangedFor(nameof(ShowModelPricingSection))]
    private bool _isShowingChannelEditor;
    [ObservableProperty]
    private bool _isShowingProviderList;
    [ObservableProperty]
    private string? _providerError;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ChannelSheetSubtitle))]
    private string? _channelEntryStep;
    [ObservableProperty]
    private AiGatewayKeyReceipt? _channelCreationReceipt;
    [ObservableProperty]
    private AiGatewayClientSetupReceipt? _channelAgentApplyResult;
    [ObservableProperty]
    private string? _channelSheetTitleOverride;
    /// <summary>
    /// The gate is built around the AiGatewayAdminClient.VerifyOnboardingAsync method group, so
    /// that static call is what the gate uses for its check.
    /// </summary>
    private readonly AiGatewayOnboardingCompletionGate _onboardingCompletionGate = new(AiGatewayAdminClient.VerifyOnboardingAsync);
    private readonly AiGatewayClientsViewModel _clientsViewModel;
    private readonly AiGatewayKeysViewModel _keysViewModel;
    /// <summary>
    /// Plain field with no change notification, so the UI never binds to it directly.
    /// </summary>
    private bool _isFinishingChannelCreation;
    /// <summary>
    /// Refreshing, saving and starting OAuth each re-notify IsChannelWorkflowBusy, so that single
    /// busy flag reflects all three.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChannelWorkflowBusy))]
    private bool _isRefreshingChannel;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChannelWorkflowBusy))]
    private bool _isSavingChannel;
    /// <summary>
    /// Starts at Idle; each change re-evaluates the loading, error and loaded flags, which the view
    /// uses to pick one allowance state to show.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AllowanceIsLoading))]
    [NotifyPropertyChangedFor(nameof(AllowanceIsError))]
    [NotifyPropertyChangedFor(nameof(AllowanceIsLoaded))]
    private AllowanceLoadState _allowanceState = AllowanceLoadState.Idle;

    /// <summary>
    /// Server operations held as delegates; each returns a task, so every list, create, update and
    /// quota call is awaited through these.
    /// </summary>
    private readonly Func<Task<List<AiAllowance>>> _listAllowances;
    private readonly Func<Task<List<TokenInfo>>> _listTokens;
    private readonly Func<Task<List<SubscriptionAccount>>> _subscriptionSelection;
    private readonly Func<AiUsageQuery, Task<List<UsageStat>>> _queryUsage;
    /// <summary>
    /// Current time comes from this delegate rather than from the system clock directly.
    /// </summary>
    private readonly Func<DateTimeOffset> _utcNow;
    private readonly Func<Task<List<AiChannel>>> _listChannels;
    private readonly Func<CreateChannelRequest, Task<AiChannel>> _createChannel;
    private readonly Func<string, UpdateChannelRequest, Task<AiChannel>> _updateChannel;
    private readonly Func<string, SetQuotaRequest, Task<AiChannel>> _setAdminQuota;
    /// <summary>
    /// Optional; takes two strings and yields an OAuth channel result.
    /// </summary>
    private readonly Func<string, string, Task<OAuthChannelResult>>? _pollOAuthResult;
    /// <summary>
    /// Avalonia dispatcher timers fire on the UI thread and stay idle until started; the interval
    /// here is three seconds.
    /// </summary>
    private readonly DispatcherTimer _oauthTimer = new() { Interval = TimeSpan.FromSeconds(3) };

    /// <summary>
    /// Also controls whether the base URL field is editable and what the subtitle says.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ChannelSheetSubtitle))]
    [NotifyPropertyChangedFor(nameof(EditBaseUrlIsEditable))]
    private AiChannelViewModel? _editingChannel;
    /// <summary>
    /// A fresh edit state is treated as a new endpoint by default.
    /// </summary>
    [ObservableProperty] private bool _editIsNewEndpoint = true;
    [ObservableProperty] private int _editEndpointType = 1;
    [ObservableProperty] private int _editStatus = 1;
    /// <summary>
    /// Toggling enabled changes the participation hint text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditParticipationHint))]
    private bool _editEnabled;
    /// <summary>
    /// Model discovery for the edit form depends on this test having been checked.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDiscoverModelsForEdit))]
    private bool _editTestChecked;

    [ObservableProperty] private string _editHeadersJson = "{}";
    [ObservableProperty] private double _editModelRefreshInterval;
    [ObservableProperty] private bool _editIsAutoModelRefreshEnabled;
    [ObservableProperty] private bool _activeTestIsEndpoint;
    [ObservableProperty] private bool _activeTestIsDiscovery;
    [ObservableProperty] private bool _activeTestSucceeded;
    /// <summary>
    /// Step count of the channel entry sequence; internal so other code in the same assembly can
    /// read it.
    /// </summary>
    internal const int ChannelEntryStepCount = 3;
    /// <summary>
    /// Optional factory that builds a quick-setup control from a boolean argument.
    /// </summary>
    private readonly Func<bool, UserControl>? _createQuickSetupView;
    /// <summary>
    /// Not observable, so changing it raises no notification.
    /// </summary>
    private double _channelSheetWidth;

    /// <summary>
    /// Each move between steps recomputes which step view is shown, the back and next buttons, and
    /// the sheet header.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsProviderStep))]
    [NotifyPropertyChangedFor(nameof(IsConfigStep))]
    [NotifyPropertyChangedFor(nameof(IsReviewStep))]
    [NotifyPropertyChangedFor(nameof(CanGoBack))]
    [NotifyPropertyChangedFor(nameof(CanGoNext))]
    [NotifyPropertyChangedFor(nameof(NextEnabled))]
    [NotifyPropertyChangedFor(nameof(IsChannelEntryStep))]
    [NotifyPropertyChangedFor(nameof(IsDestinationApplyStep))]
    [NotifyPropertyChangedFor(nameof(IsWorkflowReceiptStep))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetTitle))]
    [NotifyPropertyChangedFor(nameof(ChannelSheetSubtitle))]
    private int _channelEntryStepIndex;

    /// <summary>
    /// Every keystroke in the search box re-evaluates the empty-state flag and each provider
    /// category's visibility.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProviderSearchResults))]
    [NotifyPropertyChangedFor(nameof(ShowProviderSearchEmptyState))]
    [NotifyPropertyChangedFor(nameof(ShowMainstreamProviders))]
    [NotifyPropertyChangedFor(nameof(ShowCodingPlanProviders))]
    [NotifyPropertyChangedFor(nameof(ShowChinaProviders))]
    [NotifyPropertyChangedFor(nameof(ShowLocalProviders))]
    [NotifyPropertyChangedFor(nameof(ShowCustomProviders))]
    private string? _providerSearchText;

    /// <summary>
    /// Choosing a provider updates the Next button, the region toggle, the channel type shown and
    /// the manual-models placeholder.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextEnabled))]
    [NotifyPropertyChangedFor(nameof(ShowRegionToggle))]
    [NotifyPropertyChangedFor(nameof(SelectedChannelType))]
    [NotifyPropertyChangedFor(nameof(LocalizedSelectedChannelType))]
    [NotifyPropertyChangedFor(nameof(ModelsManualPlaceholder))]
    private AiGatewayProviderItemViewModel? _selectedProvider;

    [ObservableProperty] private bool _editRegionPro;

    private bool _editIsCustomEndpoint;
    private bool _isApplyingProviderTemplate;
    [ObservableProperty] private double _editBaseUrlReachableWidth;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDiscoverModels))]
    private bool _channelWizardBusy;

    [ObservableProperty] private string? _editDiscoverResult;

    /// <summary>
    /// Connectivity testing is gated by this flag, so a second test cannot be started from the view
    /// while one runs.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTestConnectivity))]
    private bool _activeTestInProgress;
    /// <summary>
    /// Every derived test field is listed here, so replacing or clearing the result refreshes all
    /// of them, including the Next button state, at once.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTestResult))]
    [NotifyPropertyChangedFor(nameof(TestSucceeded))]
    [NotifyPropertyChangedFor(nameof(TestResultText))]
    [NotifyPropertyChangedFor(nameof(TestResultBrush))]
    [NotifyPropertyChangedFor(nameof(TestReachable))]
    [NotifyPropertyChangedFor(nameof(TestReachableText))]
    [NotifyPropertyChangedFor(nameof(TestAuthState))]
    [NotifyPropertyChangedFor(nameof(TestAuthValid))]
    [NotifyPropertyChangedFor(nameof(TestAuthInvalid))]
    [NotifyPropertyChangedFor(nameof(TestAuthUntested))]
    [NotifyPropertyChangedFor(nameof(TestAuthText))]
    [NotifyPropertyChangedFor(nameof(NextEnabled))]
    [NotifyPropertyChangedFor(nameof(ShowTestBalance))]
    [NotifyPropertyChangedFor(nameof(TestBalanceText))]
    [NotifyPropertyChangedFor(nameof(ShowTestModelsAvailable))]
    [NotifyPropertyChangedFor(nameof(TestModelsAvailableText))]
    [NotifyPropertyChangedFor(nameof(ShowTestUpstreamKind))]
    [NotifyPropertyChangedFor(nameof(TestUpstreamKindText))]
    [NotifyPropertyChangedFor(nameof(ShowTestNormalizeSuggestion))]
    [NotifyPropertyChangedFor(nameof(TestNormalizeSuggestionText))]
    [NotifyPropertyChangedFor(nameof(ShowTestErrorMessage))]
    [NotifyPropertyChangedFor(nameof(TestErrorMessageText))]
    [NotifyPropertyChangedFor(nameof(HasTestSuggestions))]
    [NotifyPropertyChangedFor(nameof(TestSuggestions))]
    private TestChannelResult? _activeTestResult;
    /// <summary>
    /// Cancellation source for the running test; null when no test has one.
    /// </summary>
    private CancellationTokenSource? _activeTestCts;
    /// <summary>
    /// Debounce delay for probing: 3000 ms, that is three seconds.
    /// </summary>
    private const int ProbeDebounceMilliseconds = 3000;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProbeStatusText))]
    [NotifyPropertyChangedFor(nameof(ShowProbeStatus))]
    private bool _isProbing;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProbedUpstreamKind))]
    [NotifyPropertyChangedFor(nameof(ProbeDetectedText))]
    private string? _probedUpstreamKind;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowProbeNormalizeSuggestion))]
    [NotifyPropertyChangedFor(nameof(ProbeSuggestNormalizeText))]
    private string? _probeSuggestNormalize;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProbeError))]
    [NotifyPropertyChangedFor(nameof(ProbeErrorText))]
    private string? _probeError;
    /// <summary>
    /// Two optional probe paths: one from a probe request describing unsaved settings, one from a
    /// string identifying a saved channel.
    /// </summary>
    private readonly Func<ChannelProbeRequest, Task<AiChannelProbeResult>>? _probeChannel;
    private readonly Func<string, Task<AiChannelProbeResult>>? _probeSavedChannel;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCapabilitySummary))]
    private bool _isCapabilityProbing;
    /// <summary>
    /// Every capability row's text, icon and brush is derived from this result, so replacing it
    /// redraws the whole summary.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCapabilitySummary))]
    [NotifyPropertyChangedFor(nameof(HasCapabilityFacts))]
    [NotifyPropertyChangedFor(nameof(CapabilityProtocolsText))]
    [NotifyPropertyChangedFor(nameof(CapabilityProtocolsIcon))]
    [NotifyPropertyChangedFor(nameof(CapabilityProtocolsBrush))]
    [NotifyPropertyChangedFor(nameof(CapabilityModelsText))]
    [NotifyPropertyChangedFor(nameof(CapabilityModelsIcon))]
    [NotifyPropertyChangedFor(nameof(CapabilityModelsBrush))]
    [NotifyPropertyChangedFor(nameof(CapabilityPlanText))]
    [NotifyPropertyChangedFor(nameof(CapabilityPlanIcon))]
    [NotifyPropertyChangedFor(nameof(CapabilityPlanBrush))]
    [NotifyPropertyChangedFor(nameof(CapabilityClaudeNamesText))]
    [NotifyPropertyChangedFor(nameof(CapabilityClaudeNamesIcon))]
    [NotifyPropertyChangedFor(nameof(CapabilityClaudeNamesBrush))]
    [NotifyPropertyChangedFor(nameof(CapabilityTierAwareText))]
    [NotifyPropertyChangedFor(nameof(CapabilityTierAwareIcon))]
    [NotifyPropertyChangedFor(nameof(CapabilityTierAwareBrush))]
    [NotifyPropertyChangedFor(nameof(HasCapabilityErrors))]
    [NotifyPropertyChangedFor(nameof(CapabilityErrorLines))]
    private AiChannelProbeResult? _capabilityProbeResult;
    [ObservableProperty]
    private bool _capabilityExpanded;
    /// <summary>
    /// The summary's visibility depends on the probing flag, the result and this error together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCapabilitySummary))]
    [NotifyPropertyChangedFor(nameof(HasCapabilityProbeError))]
    [NotifyPropertyChangedFor(nameof(CapabilityProbeErrorText))]
    private string? _capabilityProbeError;
    /// <summary>
    /// Caps how many models the capability probe takes, here three.
    /// </summary>
    private const int CapabilityProbeModelLimit = 3;

    private Func<string, int, string, string, Task<AiChannelTimeseries>>? _getChannelTimeseries;
    /// <summary>
    /// Defaults to an empty array, so it is never null before accounts are loaded.
    /// </summary>
    private IReadOnlyList<SubscriptionAccount> _workflowAccountOptions = Array.Empty<SubscriptionAccount>();
    [ObservableProperty] private bool _isDetailTimeseriesLoading;
    [ObservableProperty] private bool _isDetailTimeseriesUnavailable;
    /// <summary>
    /// Caches timeseries results keyed by a pair of strings; it starts empty.
    /// </summary>
    private Dictionary<(string, string), AiChannelTimeseries> _timeseriesCache = new();

    [ObservableProperty] private bool _isModelPricingLoading;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModelPricingListIsEmpty))]
    private bool _modelPricingLoaded;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModelPricingHasError))]
    private string? _modelPricingError;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasModelPricingNotice))]
    private string? _modelPricingNotice;
    /// <summary>
    /// A count above zero drives the unpriced-models flag and its summary text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUnpricedModels))]
    [NotifyPropertyChangedFor(nameof(ModelPricingUnpricedSummary))]
    private int _unpricedModelCount;
    private Func<string, Task<AiChannelModelPricing>>? _getChannelModelPricing;
    /// <summary>
    /// Pricing create and update calls each take a write-gate lease along with the request.
    /// </summary>
    private Func<CreateAiPricingRequest, AiGatewayWriteGate.Lease, Task<AiPricingDetail>>? _createPricing;
    private Func<string, UpdateAiPricingRequest, AiGatewayWriteGate.Lease, Task<AiPricingDetail>>? _updatePricing;
    [ObservableProperty] private bool _isSavingModelPricing;
    [ObservableProperty] private string? _modelPricingSaveError;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsChannelWorkflowBusy))]
    private bool _isStartingOAuth;
    /// <summary>
    /// Holds the authorization URL and a status line shown during OAuth sign-in.
    /// </summary>
    [ObservableProperty] private string? _oauthAuthorizeUrl;
    [ObservableProperty] private string? _oauthStatusText;
    /// <summary>
    /// Fixed loopback redirect address for the OAuth flow, on a constant local port.
    /// </summary>
    private const string OAuthRedirectUri = "http://localhost:53820/callback";
}
