/*
 * Backs the AI gateway overview page: gateway health, one recent routing event, consumer cards for
 * client apps and project keys, channel cards with ledger usage and sparklines, and a GLM
 * migration banner. OnPageActivated starts RefreshAsync, which loads health, events, keys,
 * channels and today's per-key usage, builds the consumer cards, then hands the fetched channels
 * to LoadConfiguredChannelsAsync to add allowances, subscription accounts, ledger usage and
 * sparklines and rebuild the channel cards. While the page is active, a 20-second timer reruns
 * that channel load. Full consumer lists are kept privately and projected into the bound
 * collections, at most three unless expanded; channel cards show four unless expanded. Navigation
 * and sheets go through host-assigned callbacks, and loader delegates can replace the admin client
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayOverviewViewModel : ViewModelBase
{
    /// <summary>
    /// Shows the confirmation dialogs for the GLM cleanup and for disabling a channel.
    /// </summary>
    private readonly DialogService _dialogService = new();
    /// <summary>
    /// Loaded at the end of RefreshAsync, after the finally block, so it reloads even when the main
    /// load failed.
    /// </summary>
    private readonly AiGatewayOverviewUsageSummaryViewModel _usageSummary = new();

    /// <summary>
    /// When set, ToggleChannelAsync calls this instead of AiGatewayAdminClient.UpdateChannelAsync;
    /// the captured write lease is not passed to it.
    /// </summary>
    internal Func<string, UpdateChannelRequest, Task<AiChannel>>? UpdateChannelForWrite { get; set; }

    public AiGatewayOverviewUsageSummaryViewModel UsageSummary => _usageSummary;

    /// <summary>
    /// Host-assigned navigation and sheet callbacks; while one is null, the command that would
    /// invoke it does nothing.
    /// </summary>
    public Action<AiRequestNavigation>? NavigateToRequests { get; set; }
    public Action<AiGatewaySubPage>? NavigateRequest { get; set; }
    public Action<AiGatewayEventItem>? OpenEventSheetRequested { get; set; }
    public Action<AiRequestSuggestedAction>? NavigateSuggestedAction { get; set; }
    public Action? OpenAddChannelSheetRequested { get; set; }
    public Action<string?>? OpenChannelEditorSheetRequested { get; set; }
    public Action<string?>? OpenClientRouteSheetRequested { get; set; }
    public Action<string?>? OpenProjectKeySheetRequested { get; set; }
    public Func<Task<AiGatewayChannelsViewModel>>? PrepareAddChannelEditor { get; set; }
    public Func<string?, Task<AiGatewayChannelsViewModel>>? PrepareChannelEditor { get; set; }
    public Func<string?, Task<AiGatewayClientsViewModel>>? PrepareClientRouteEditor { get; set; }
    public Func<string?, Task<AiGatewayKeysViewModel>>? PrepareProjectKeyEditor { get; set; }

    // GLM 迁移横幅展示条件与 cc-switch 快照清理动作。
    [ObservableProperty]
    private bool _isGlmMigrationNoticeDismissed = ComputeIsGlmMigrationNoticeDismissed();

    /// <summary>
    /// The banner is hidden once the persisted dismissal flag is set, or when no legacy snapshot is
    /// found; if the check throws, it is logged and false is returned, so the banner stays visible.
    /// </summary>
    private static bool ComputeIsGlmMigrationNoticeDismissed()
    {
        if (UISettingsService.Instance.Settings.Ai.IsAiGatewayGlmMigrationNoticeDismissed)
        {
            return true;
        }

        try
        {
            return !HasLegacyGlmCcSwitchSnapshot();
        }
        catch (Exception ex)
        {
            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_CCSWITCH_HIDE_BANNER")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_SETTINGS_LABEL"));
            return false;
        }
    }

    private static bool HasLegacyGlmCcSwitchSnapshot()
    {
        // The path is built under the user profile folder; the directory and file name segments
        // come from L calls.
        string refPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), L("PATH_DOT_CC_SWITCH"), L("AI_GATEWAY_OVERVIEW_SETTINGS_FILE"));
        return HasLegacyGlmCcSwitchSnapshot(refPath);
    }

    /// <summary>
    /// True only when the file exists, parses as JSON and has an object-valued env property holding
    /// at least one of four named keys. An empty path, a missing file, unreadable or invalid JSON,
    /// a non-object env value or {"env":{}} all give false.
    /// </summary>
    internal static bool HasLegacyGlmCcSwitchSnapshot(string? refPath)
    {
        if (string.IsNullOrEmpty(refPath) || !File.Exists(refPath))
        {
            return false;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(refPath));
            if (!doc.RootElement.TryGetProperty(L("AI_GATEWAY_OVERVIEW_ENV_FIELD"), out var env) ||
                env.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            return env.TryGetProperty(L("AI_SDK_ENV_BASE_URL"), out _) ||
                   env.TryGetProperty(L("AI_GATEWAY_OVERVIEW_AUTH_TOKEN"), out _) ||
                   env.TryGetProperty(L("AI_GATEWAY_OVERVIEW_API_KEY"), out _) ||
                   env.TryGetProperty(L("AI_GATEWAY_OVERVIEW_MODEL"), out _);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Sets both the bound property and the persisted flag and saves synchronously, so the next
    /// ComputeIsGlmMigrationNoticeDismissed returns true at its first check.
    /// </summary>
    [RelayCommand]
    private void DismissGlmMigrationNotice()
    {
        IsGlmMigrationNoticeDismissed = true;
        UISettingsService.Instance.Settings.Ai.IsAiGatewayGlmMigrationNoticeDismissed = true;
        UISettingsService.Instance.SaveSync();
    }

    /// <summary>
    /// Runs only after confirmation. A cleanup failure is logged, not shown, and the banner is
    /// still dismissed and the Clients page opened.
    /// </summary>
    [RelayCommand]
    private async Task CleanupGlmMigrationAsync()
    {
        string yes = LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_YES");
        string question = LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_EXCHANGABLE_ENV_MODAL_QUESTION");
        bool? confirmed = await _dialogService.ShowConfirmation(yes, question, yes, true);
        // A null result, such as a dialog closed without choosing, counts as no.
        if (!confirmed.GetValueOrDefault()) return;

        try
        {
            new ClaudeSettingsStore().RemoveLegacyModelKeys(L("AI_GATEWAY_OVERVIEW_GLM_LEGACY_KEY"));
        }
        catch (Exception ex)
        {
            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_CCSWITCH_CLEANUP_FAILED")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_SETTINGS_LABEL"));
        }

        DismissGlmMigrationNotice();
        NavigateRequest?.Invoke(AiGatewaySubPage.Clients);
    }

    // ── Health ─────────────────────────────────────

    [ObservableProperty] private bool _isHealthy;
    /// <summary>
    /// GatewayHealthText is computed, so it has to be notified by hand when IsHealthy changes.
    /// </summary>
    partial void OnIsHealthyChanged(bool value) => OnPropertyChanged(nameof(GatewayHealthText));
    public string GatewayHealthText => IsHealthy
        ? LanguageManager.GetTranslatedText("AI_GATEWAY_DETAIL_SERVICE_AVAILABLE")
        : LanguageManager.GetTranslatedText("AI_GATEWAY_DETAIL_SERVICE_UNAVAILABLE");

    [ObservableProperty] private bool _isLoading;

    [ObservableProperty] private string? _errorMessage;

    // ── Collections ────────────────────────────────

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowChannelItems))]
    [NotifyPropertyChangedFor(nameof(VisibleChannelHealthList))]
    [NotifyPropertyChangedFor(nameof(HiddenChannelCount))]
    [NotifyPropertyChangedFor(nameof(ChannelDisclosureIcon))]
    [NotifyPropertyChangedFor(nameof(ChannelDisclosureLabel))]
    private bool _isChannelSectionExpanded;

    /// <summary>
    /// Four is the cut-off: with five or more channel cards the section gets a toggle, with four or
    /// fewer every card always shows.
    /// </summary>
    public bool HasCollapsibleChannelSection => ChannelHealthList.Count > 4;
    public bool ShowChannelItems => !HasCollapsibleChannelSection || IsChannelSectionExpanded;

    /// <summary>
    /// Builds a new array on each read; collapsed, it holds the first four cards in list order.
    /// </summary>
    public IReadOnlyList<AiGatewayChannelItem> VisibleChannelHealthList =>
        (IsChannelSectionExpanded
            ? ChannelHealthList
            : ChannelHealthList.Take(4)).ToArray();

    /// <summary>
    /// For example, seven cards collapsed gives 3; expanded always gives 0, and Math.Max keeps
    /// short lists at 0.
    /// </summary>
    public int HiddenChannelCount => !IsChannelSectionExpanded
        ? Math.Max(0, ChannelHealthList.Count - 4)
        : 0;

    /// <summary>
    /// Counts cards with IsAvailableEntry; every other card counts as unavailable. Five cards with
    /// three available pass 3, 2 and 5 to the format string.
    /// </summary>
    public string ChannelAvailabilitySummary
    {
        get
        {
            var available = ChannelHealthList.Count(static item => item.IsAvailableEntry);
            var unavailable = ChannelHealthList.Count - available;

            return string.Format(
                CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_CHANNEL_SUMMARY_FORMAT"),
                available,
                unavailable,
                ChannelHealthList.Count);
        }
    }

    public string ChannelAccountCountText =>
        string.Format(
            CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_CHANNEL_ACCOUNT_COUNT_FORMAT"),
            ChannelHealthList.Count);

    public string ChannelDisclosureIcon => IsChannelSectionExpanded
        ? AiGatewayUiConstants.ChevronReveal
        : AiGatewayUiConstants.ChevronHide;

    public string ChannelDisclosureLabel => !IsChannelSectionExpanded
        ? string.Format(
            CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_SHOW_MORE_CHANNELS_FORMAT"),
            HiddenChannelCount)
        : LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_APPROVAL_SECTION_COLLAPSE");

    /// <summary>
    /// RebuildChannelCards replaces the whole collection, so this runs on every rebuild; items
    /// changed inside the collection would not trigger it. Resetting the expanded flag at four or
    /// fewer cards keeps the section from staying expanded while its toggle is hidden. The other
    /// computed properties read the list, so they are raised here by hand.
    /// </summary>
    partial void OnChannelHealthListChanged(ObservableCollection<AiGatewayChannelItem> value)
    {
        if (value.Count <= 4)
        {
            IsChannelSectionExpanded = false;
        }

        OnPropertyChanged(nameof(ChannelAvailabilitySummary));
        OnPropertyChanged(nameof(HasCollapsibleChannelSection));
        OnPropertyChanged(nameof(ShowChannelItems));
        OnPropertyChanged(nameof(VisibleChannelHealthList));
        OnPropertyChanged(nameof(ChannelAccountCountText));
        OnPropertyChanged(nameof(HiddenChannelCount));
        OnPropertyChanged(nameof(ChannelDisclosureLabel));
    }

    /// <summary>
    /// Set by LoadConfiguredCards from the full, uncapped client list.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerCount))]
    [NotifyPropertyChangedFor(nameof(HasCollapsibleConsumerSection))]
    [NotifyPropertyChangedFor(nameof(ConsumerDisclosureLabel))]
    private int _clientConsumerCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerCount))]
    [NotifyPropertyChangedFor(nameof(HasCollapsibleConsumerSection))]
    [NotifyPropertyChangedFor(nameof(ConsumerDisclosureLabel))]
    private int _projectConsumerCount;

    /// <summary>
    /// Tab 0 is client apps; SelectedConsumerCount treats any other index as the project tab.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerActionIcon))]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerActionLabel))]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerDescription))]
    [NotifyPropertyChangedFor(nameof(SelectedConsumerCount))]
    [NotifyPropertyChangedFor(nameof(HasCollapsibleConsumerSection))]
    [NotifyPropertyChangedFor(nameof(ConsumerDisclosureLabel))]
    private int _selectedConsumerTabIndex;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConsumerDisclosureIcon))]
    [NotifyPropertyChangedFor(nameof(ConsumerDisclosureLabel))]
    private bool _isConsumerSectionExpanded;

    /// <summary>
    /// Changing tab collapses the section before the visible lists are rebuilt, so a new tab always
    /// opens showing at most three entries.
    /// </summary>
    partial void OnSelectedConsumerTabIndexChanged(int value)
    {
        IsConsumerSectionExpanded = false;
        RefreshVisibleConsumers();
    }
    partial void OnIsConsumerSectionExpandedChanged(bool value)
    {
        RefreshVisibleConsumers();
    }

    /// <summary>
    /// Full consumer lists from the last LoadConfiguredCards; ClientConsumers and ProjectConsumers
    /// only ever hold a view of these.
    /// </summary>
    private IReadOnlyList<AiGatewayConsumerItem> _allClientConsumers = Array.Empty<AiGatewayConsumerItem>();
    private IReadOnlyList<AiGatewayProjectConsumerItem> _allProjectConsumers = Array.Empty<AiGatewayProjectConsumerItem>();
    /// <summary>
    /// One route channel id list per consumer card, rebuilt by LoadConfiguredCards and read by
    /// CountChannelProjections during channel card assembly.
    /// </summary>
    private readonly List<IReadOnlyList<string>> _channelProjections = new();
    /// <summary>
    /// Sparkline series and ledger usage, both keyed by ledger range, filled by
    /// LoadLedgerUsageAsync and read by RebuildChannelCards.
    /// </summary>
    private readonly AiGatewayChannelSparklineCache _sparklines = new();
    private readonly AiGatewayLedgerUsageCache _ledgerUsage = new();
    private List<AiChannel> _loadedChannels = new();
    private List<AiAllowance> _loadedAllowances = new();
    /// <summary>
    /// Null when the last subscription account load failed; it is passed to the card assembler as
    /// it stands.
    /// </summary>
    private IReadOnlyList<SubscriptionAccount>? _subscriptionAccounts;
    /// <summary>
    /// Filled from subscription accounts in LoadConfiguredChannelsAsync; ids are only ever added
    /// here.
    /// </summary>
    private readonly HashSet<string> _enterpriseProjectionChannelIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Created on first activation and reused after that.
    /// </summary>
    private DispatcherTimer? _sparklineTimer;

    /// <summary>
    /// Each loader, when null, is replaced by the matching AiGatewayAdminClient call; NowProvider
    /// falls back to DateTimeOffset.Now.
    /// </summary>
    internal Func<Task<List<AiChannel>>>? ChannelsLoader { get; set; }
    internal Func<Task<List<AiAllowance>>>? AllowancesLoader { get; set; }
    internal Func<Task<List<SubscriptionAccount>>>? SubscriptionAccountsLoader { get; set; }
    internal Func<AiUsageQuery, Task<List<UsageStat>>>? UsageLoader { get; set; }
    internal Func<string, int, string, string, Task<AiChannelTimeseries>>? TimeseriesLoader { get; set; }
    internal Func<DateTimeOffset>? NowProvider { get; set; }

    /// <summary>
    /// Example: tab 0 with 5 clients and 2 projects gives 5; tab 1 gives 2.
    /// </summary>
    public int SelectedConsumerCount => SelectedConsumerTabIndex == 0
        ? ClientConsumerCount
        : ProjectConsumerCount;

    /// <summary>
    /// Three is the consumer cut-off: four or more consumers on the selected tab get a toggle.
    /// </summary>
    public bool HasCollapsibleConsumerSection => SelectedConsumerCount > 3;

    public string ConsumerDisclosureIcon => IsConsumerSectionExpanded
        ? AiGatewayUiConstants.ChevronReveal
        : AiGatewayUiConstants.ChevronHide;

    /// <summary>
    /// Collapsed, this shows how many entries are hidden. Six consumers give 3 in place of the
    /// literal {hiddenCount} token; fewer than three give 0.
    /// </summary>
    public string ConsumerDisclosureLabel
    {
        get
        {
            if (IsConsumerSectionExpanded)
            {
                return LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_APPROVAL_SECTION_COLLAPSE");
            }

            var hiddenCount = Math.Max(0, SelectedConsumerCount - 3);
            return LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_SHOW_MORE_CONSUMERS_FORMAT")
                .Replace("{hiddenCount}", hiddenCount.ToString(CultureInfo.CurrentCulture), StringComparison.Ordinal);
        }
    }

    public string SelectedConsumerActionIcon => SelectedConsumerTabIndex == 0
        ? AiGatewayUiConstants.AddCircleOutline
        : AiGatewayUiConstants.Key;

    public string SelectedConsumerActionLabel => LanguageManager.GetTranslatedText(
        SelectedConsumerTabIndex == 0
            ? "AI_GATEWAY_OVERVIEW_ADD_CLIENT_ROUTE"
            : "AI_GATEWAY_OVERVIEW_CREATE_PROJECT_KEY");

    /// <summary>
    /// The client tab joins two translated texts with a separator; the project tab adds a suffix to
    /// its translated description.
    /// </summary>
    public string SelectedConsumerDescription =>
        SelectedConsumerTabIndex == 0
            ? LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_CLIENT_DESCRIPTION") +
              L("AI_GATEWAY_OVERVIEW_EVENT_SEPARATOR") +
              LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_CLIENT_PLAYGROUND")
            : LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_PROJECT_DESCRIPTION") +
              L("AI_GATEWAY_OVERVIEW_PROJECT_DESCRIPTION_SUFFIX");

    /// <summary>
    /// Ignored when the section is not collapsible, so four or fewer cards can never be put into
    /// the expanded state by this command.
    /// </summary>
    [RelayCommand]
    private void ToggleChannelSection()
    {
        if (!HasCollapsibleChannelSection)
        {
            return;
        }

        IsChannelSectionExpanded = !IsChannelSectionExpanded;
    }

    [RelayCommand]
    private void OpenAddChannel()
    {
        OpenAddChannelSheetRequested?.Invoke();
    }

    /// <summary>
    /// Same guard as the channel toggle, using the selected tab's consumer count.
    /// </summary>
    [RelayCommand]
    private void ToggleConsumerSection()
    {
        if (!HasCollapsibleConsumerSection)
        {
            return;
        }

        IsConsumerSectionExpanded = !IsConsumerSectionExpanded;
    }

    /// <summary>
    /// Replaced as a whole on each rebuild, which drives OnChannelHealthListChanged.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AiGatewayChannelItem> _channelHealthList = new();

    [ObservableProperty]
    private ObservableCollection<AiGatewayConsumerItem> _clientConsumers = new();

    [ObservableProperty]
    private ObservableCollection<AiGatewayProjectConsumerItem> _projectConsumers = new();

    [ObservableProperty]
    private ObservableCollection<AiGatewayEventItem> _recentEvents = new();

    /// <summary>
    /// A retry is just a full refresh: health, events, consumers, channels and the usage summary.
    /// </summary>
    [RelayCommand]
    private Task RetryLoadAsync() => RefreshAsync();

    /// <summary>
    /// This async void timer handler catches everything itself, because an exception leaving an
    /// async void method goes to the synchronization context instead of to a caller.
    /// </summary>
    private async void OnSparklineTimerTick(object? sender, EventArgs e)
    {
        try
        {
            await LoadConfiguredChannelsAsync(null);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_USAGE_RELOAD_FAILED")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_LOG_LABEL"));
        }
    }

    // 结算窗按钮分段。
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LedgerRangeLabel))]
    private int _ledgerRangeIndex = AiGatewayLedgerRanges.DefaultIndex;

    partial void OnLedgerRangeIndexChanged(int value) => _ = ReloadLedgerAsync();

    [ObservableProperty] private bool _isLedgerLoading;

    /// <summary>
    /// Maps the segment index to a range; LedgerRangeLabel translates that range's label key.
    /// </summary>
    public AiGatewayLedgerRange LedgerRange => AiGatewayLedgerRanges.FromIndex(LedgerRangeIndex);
    public string LedgerRangeLabel => LanguageManager.GetTranslatedText(AiGatewayLedgerRanges.LabelKey(LedgerRange));

    /// <summary>
    /// Reloads usage and sparklines for the current range and rebuilds the cards from the cached
    /// channels, allowances and accounts without fetching them again. Only the exception type name
    /// is logged, and the loading flag is cleared in finally even on failure.
    /// </summary>
    internal async Task ReloadLedgerAsync()
    {
        IsLedgerLoading = true;
        try
        {
            await LoadLedgerUsageAsync();
            RebuildChannelCards();
        }
        catch (Exception ex)
        {
            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_LEDGER_RELOAD_FAILED")}{ex.GetType().Name}", L("AI_GATEWAY_OVERVIEW_LEDGER_LOG_LABEL"));
        }
        finally
        {
            IsLedgerLoading = false;
        }
    }

    /// <summary>
    /// Order matters: channels, allowances, subscription accounts, then ledger usage and
    /// sparklines, then the card rebuild. Prefetched channels skip the channel call. A channel or
    /// allowance failure propagates before any card changes; a subscription failure is logged and
    /// the cards are built with null accounts.
    /// </summary>
    internal async Task LoadConfiguredChannelsAsync(List<AiChannel>? prefetchedChannels = null)
    {
        _loadedChannels = prefetchedChannels ?? await (ChannelsLoader ?? AiGatewayAdminClient.GetChannelsAsync)();
        _loadedAllowances = await (AllowancesLoader ?? AiGatewayAdminClient.GetAllowancesAsync)();

        try
        {
            var accounts = await (SubscriptionAccountsLoader ?? AiGatewayAdminClient.GetSubscriptionAccountsAsync)();
            _subscriptionAccounts = accounts;
            foreach (var channelId in AiGatewayCardEntryExpander.ProjectionChannelIds(accounts))
            {
                _enterpriseProjectionChannelIds.Add(channelId);
            }
        }
        catch (Exception ex)
        {
            _subscriptionAccounts = null;
            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_SUBSCRIPTION_ACCOUNTS_FAILED")}{ex.GetType().Name}", L("AI_GATEWAY_OVERVIEW_SUBSCRIPTION_LOG_LABEL"));
        }

        await LoadLedgerUsageAsync();
        RebuildChannelCards();
    }

    /// <summary>
    /// Loads the selected range and, unless it already is Total, also the Total range, then
    /// refreshes sparklines.
    /// </summary>
    private async Task LoadLedgerUsageAsync()
    {
        Func<AiUsageQuery, Task<List<UsageStat>>> queryUsage =
            UsageLoader ?? AiGatewayAdminClient.GetUsageAsync;
        // One timestamp serves both range queries, so the two windows end at the same instant.
        var now = NowProvider?.Invoke() ?? DateTimeOffset.Now;
        await _ledgerUsage.LoadAsync(LedgerRange, queryUsage, now);

        if (LedgerRange != AiGatewayLedgerRange.Total)
        {
            await _ledgerUsage.LoadAsync(AiGatewayLedgerRange.Total, queryUsage, now);
        }

        await ReloadSparklinesAsync();
    }

    /// <summary>
    /// Loads sparkline series for the current ledger range, using the local UTC offset in minutes.
    /// </summary>
    internal Task ReloadSparklinesAsync()
    {
        Func<string, int, string, string, Task<AiChannelTimeseries>> queryTimeseries =
            TimeseriesLoader ?? QueryUsageTimeseriesAsync;
        return _sparklines.LoadAsync(LedgerRange, queryTimeseries, AiGatewayAdminClient.LocalUtcOffsetMinutes());
    }

    private static Task<AiChannelTimeseries> QueryUsageTimeseriesAsync(string range, int utcOffsetMinutes, string bucket, string channelId) =>
        AiGatewayAdminClient.GetUsageTimeseriesAsync(range, utcOffsetMinutes, bucket, channelId);

    /// <summary>
    /// Combines every cached input into fresh cards; ledger usage comes from the selected range,
    /// and projection counts come from the consumer routes captured by LoadConfiguredCards.
    /// </summary>
    private void RebuildChannelCards()
    {
        ChannelHealthList = new ObservableCollection<AiGatewayChannelItem>(AiGatewayCardEntryAssembler.Build(
            _loadedChannels,
            _subscriptionAccounts,
            _enterpriseProjectionChannelIds,
            _loadedAllowances,
            _ledgerUsage.Get(LedgerRange),
            _ledgerUsage.Lifetime,
            CountChannelProjections,
            _sparklines.Series));
    }

    /// <summary>
    /// Counts consumers that route to this channel, counting Auto routes for every channel. With
    /// routes [a, b] and [auto], channel a counts 2 and channel c counts 1.
    /// </summary>
    private int CountChannelProjections(string channelId)
    {
        return _channelProjections.Count(ids =>
            ids.Contains(channelId, StringComparer.Ordinal) ||
            ids.Contains(AiChannelKinds.Auto, StringComparer.Ordinal));
    }

    /// <summary>
    /// Clears the ledger cache first so stale range data is not reused. Health, events, keys or
    /// channels failing ends the load and sets ErrorMessage, unless the exception is marked silent
    /// for the sub-page; a failed today-usage query only leaves project usage unknown.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        _ledgerUsage.Clear();

        try
        {
            IsHealthy = await AiGatewayAdminClient.HealthCheckAsync();

            // Up to 100 events, with no filters on the first two arguments.
            var events = await AiGatewayAdminClient.GetEventsAsync(null, null, 100);
            RecentEvents.Clear();
            // Keeps at most one event: the first whose model is not the placeholder value and
            // whose type is routed, model_sync, retry or fallback.
            foreach (var e in events
                .Where(e => e.Model != L("AI_MODEL_NOT_AVAILABLE") &&
                            e.EventType is "routed" or "model_sync" or "retry" or "fallback")
                .Take(1))
            {
                RecentEvents.Add(new AiGatewayEventItem
                {
                    EventType = e.EventType ?? string.Empty,
                    Model = e.Model ?? string.Empty,
                    ChannelId = e.ChannelId,
                    LatencyMs = e.LatencyMs,
                    CreatedAt = e.CreatedAt,
                    RequestId = e.RequestId,
                    TokenId = e.TokenId,
                    TokenName = e.TokenName,
                    ChannelName = e.ChannelName,
                    Detail = e.Detail
                });
            }

            var keys = await AiGatewayAdminClient.GetKeysAsync();

            var channels = await AiGatewayAdminClient.GetChannelsAsync();

            List<UsageStat>? todayUsageByKey = null;
            try
            {
                // The window runs from local midnight, converted to UTC, to the current UTC time.
                // Both ends are written with a literal Z suffix.
                var today = new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.Today));
                var from = today.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                var to = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                todayUsageByKey = await AiGatewayAdminClient.GetUsageAsync("day", from, to);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_USAGE_SUMMARY_DATA_FAILED")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_LOG_LABEL"));
            }

            // Consumer cards are built before the channel load so _channelProjections is ready
            // when RebuildChannelCards counts projections.
            LoadConfiguredCards(keys, events, channels, todayUsageByKey,
                UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings);

            // Reuses the channels just fetched instead of asking for them a second time.
            await LoadConfiguredChannelsAsync(channels);
        }
        catch (Exception ex)
        {
            if (ex is not AiGatewayAdminException { IsSilentForSubPage: true })
            {
                ErrorMessage = ex.Message;
            }

            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_LOAD_FAILED")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_LOG_LABEL"));
        }
        finally
        {
            IsLoading = false;
        }

        await _usageSummary.LoadAsync();
    }

    /// <summary>
    /// Splits enabled, valid tokens into client app cards (bound keys) and project key cards
    /// (unbound keys), stores the full lists and counts, refreshes the visible slices and records
    /// each card's route channel ids for projection counting.
    /// </summary>
    private void LoadConfiguredCards(
        IReadOnlyList<TokenInfo> tokens,
        IReadOnlyList<AiRouteEvent> events,
        IReadOnlyList<AiChannel> channels,
        IReadOnlyList<UsageStat>? todayUsageByKey,
        IReadOnlyDictionary<string, AiGatewayClientBinding> bindings)
    {
        // Maps each bound key id to the client kind of the first binding that names it; blank key
        // ids are skipped. Bindings {x: k1, y: k1} give k1 → x.
        var boundKeyIds = bindings
            .Where(pair => !string.IsNullOrWhiteSpace(pair.Value.KeyId))
            .GroupBy(pair => pair.Value.KeyId, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First().Key, StringComparer.Ordinal);
        // Channel ids must be unique here, because ToDictionary throws ArgumentException on a
        // duplicate key.
        var channelNames = channels.ToDictionary(channel => channel.Id, channel => channel.Name, StringComparer.Ordinal);
        // Usage rows are matched to tokens by Group, keeping the first row per group; rows with a
        // blank group are dropped.
        var usageByKey = (todayUsageByKey ?? Array.Empty<UsageStat>())
            .Where(item => !string.IsNullOrWhiteSpace(item.Group))
            .GroupBy(item => item.Group, StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);
        var clientConsumers = new List<AiGatewayConsumerItem>();
        var projectConsumers = new List<AiGatewayProjectConsumerItem>();
        var seenClients = new HashSet<string>(StringComparer.Ordinal);

        // Bound tokens come first; OrderByDescending on a bool keeps the original order within
        // each group.
        foreach (var token in tokens.Where(token => token.Enabled && token.IsValid).OrderByDescending(token => boundKeyIds.ContainsKey(token.Id)))
        {
            var clientKind = boundKeyIds.GetValueOrDefault(token.Id);
            var kind = string.IsNullOrWhiteSpace(clientKind)
                ? AiGatewayConsumerKinds.Project
                : AiGatewayConsumerKinds.ClientApp;

            // At most one client card per client kind; a later token with a kind already seen is
            // skipped.
            if (kind == AiGatewayConsumerKinds.ClientApp && !seenClients.Add(clientKind!))
            {
                continue;
            }

            // Takes the first routed or model_sync event for this token in the order the events
            // were fetched.
            var lastEvent = events.FirstOrDefault(evt => evt.TokenId == token.Id &&
                evt.EventType is AiGatewayEventTypes.Routed or AiGatewayEventTypes.ModelSync);
            var routeSelection = ResolveRouteChannelIds(token.RoutingPolicy, token.AllowedChannels);
            if (kind == AiGatewayConsumerKinds.ClientApp)
            {
                clientConsumers.Add(new AiGatewayConsumerItem
                {
                    Kind = kind,
                    ClientKind = clientKind!,
                    DisplayName = FormatClientName(clientKind!),
                    TokenId = token.Id,
                    RouteSummary = RouteSummary(token.RoutingPolicy, routeSelection, channelNames),
                    RouteChannelIds = routeSelection,
                    LastEventSummary = lastEvent is null
                        ? L("DASH")
                        : string.Join(
                            L("AI_GATEWAY_OVERVIEW_EVENT_SEPARATOR"),
                            new[]
                            {
                                LanguageManager.GetTranslatedText(AiGatewayUiSafety.EventTypeKey(lastEvent.EventType)),
                                lastEvent.ChannelName,
                                lastEvent.Model,
                                FormatDateTime(lastEvent.CreatedAt)
                            }.Where(value => !string.IsNullOrWhiteSpace(value)))
                });
            }
            else
            {
                // Request count and cost are null when the usage query failed, and 0 when it
                // worked but had no row for this key, so unknown stays distinct from zero.
                var usage = usageByKey.GetValueOrDefault(token.Id);
                projectConsumers.Add(new AiGatewayProjectConsumerItem
                {
                    DisplayName = token.Name,
                    TokenId = token.Id,
                    MaskedKeyPrefix = string.IsNullOrWhiteSpace(token.KeyPrefix)
                        ? L("DASH")
                        : token.KeyPrefix,
                    TodayRequestCount = usage?.RequestCount ?? (todayUsageByKey is null ? (long?)null : 0),
                    TodayCostUsd = usage?.TotalCost ?? (todayUsageByKey is null ? (double?)null : 0),
                    RouteChannelIds = routeSelection
                });
            }
        }

        _allClientConsumers = clientConsumers;
        _allProjectConsumers = projectConsumers;
        ClientConsumerCount = clientConsumers.Count;
        ProjectConsumerCount = projectConsumers.Count;

        // Drops the expanded state once the selected tab falls to three or fewer consumers, where
        // the toggle is hidden.
        if (!HasCollapsibleConsumerSection)
        {
            IsConsumerSectionExpanded = false;
        }

        RefreshVisibleConsumers();

        // Client routes come first, then project routes; each list counts once in
        // CountChannelProjections.
        _channelProjections.Clear();
        _channelProjections.AddRange(clientConsumers.Select(c => c.RouteChannelIds));
        _channelProjections.AddRange(projectConsumers.Select(p => p.RouteChannelIds));
    }

    /// <summary>
    /// Only the selected tab shows its full list when expanded; the other tab always gets its first
    /// three entries.
    /// </summary>
    private void RefreshVisibleConsumers()
    {
        var showAllClients = SelectedConsumerTabIndex == 0 && IsConsumerSectionExpanded;
        var showAllProjects = SelectedConsumerTabIndex == 1 && IsConsumerSectionExpanded;

        ClientConsumers = new ObservableCollection<AiGatewayConsumerItem>(
            showAllClients ? _allClientConsumers : _allClientConsumers.Take(3));
        ProjectConsumers = new ObservableCollection<AiGatewayProjectConsumerItem>(
            showAllProjects ? _allProjectConsumers : _allProjectConsumers.Take(3));
    }

    /// <summary>
    /// Builds consumer cards from data already in hand without calling the gateway. With no
    /// bindings, every valid enabled token becomes a project consumer.
    /// </summary>
    internal void ApplyLoadedData(
        IReadOnlyList<TokenInfo> tokens,
        IReadOnlyList<AiRouteEvent> events,
        IReadOnlyList<AiChannel> channels,
        IReadOnlyList<UsageStat>? todayUsageByKey,
        IReadOnlyDictionary<string, AiGatewayClientBinding>? bindings = null)
    {
        LoadConfiguredCards(
            tokens,
            events,
            channels,
            todayUsageByKey,
            bindings ?? new Dictionary<string, AiGatewayClientBinding>(StringComparer.Ordinal));
    }

    /// <summary>
    /// Precedence: the policy's channel ids, then the token's allowed channels, then a single Auto
    /// entry. A policy with an empty id list falls through to allowed channels.
    /// </summary>
    private static IReadOnlyList<string> ResolveRouteChannelIds(
        AiRoutingPolicy? policy,
        IReadOnlyList<string>? allowedChannels)
    {
        if (policy?.ChannelIds is { Count: > 0 })
        {
            return policy.ChannelIds;
        }

        if (allowedChannels is { Count: > 0 })
        {
            return allowedChannels;
        }

        return new[] { AiChannelKinds.Auto };
    }

    /// <summary>
    /// The mode defaults to Failover and picks both the prefix translation key, built by appending
    /// the mode name, and the name separator (one for Balanced, another for every other mode). Any
    /// Auto entry turns the whole list into the single smart routing label; unknown ids are shown
    /// as raw ids.
    /// </summary>
    private static string RouteSummary(
        AiRoutingPolicy? policy,
        IReadOnlyList<string> selection,
        IReadOnlyDictionary<string, string> channelNames)
    {
        var mode = policy?.Mode ?? AiGatewayRoutePlanModes.Failover;
        var names = selection.Contains(AiChannelKinds.Auto, StringComparer.Ordinal)
            ? new[] { LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_AUTO_SMART_ROUTING") }
            : selection.Select(channelId => channelNames.GetValueOrDefault(channelId, channelId));

        return LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_ROUTE_PREFIX" + mode) + " · " +
            string.Join(mode == AiGatewayRoutePlanModes.Balanced ? L("AI_GATEWAY_OVERVIEW_ORDERED_SEPARATOR") : L("AI_GATEWAY_OVERVIEW_PRIORITY_SEPARATOR"), names);
    }

    /// <summary>
    /// Falls back to the raw kind when no display name is known.
    /// </summary>
    private static string FormatClientName(string kind) =>
        AiGatewayClientKinds.DisplayName(kind) ?? kind;

    internal static string? ClientDisplayName(string? kind) =>
        AiGatewayClientKinds.DisplayName(kind);

    /// <summary>
    /// Shows parsed timestamps in local time as month/day hours:minutes; unparseable text shows the
    /// dash placeholder.
    /// </summary>
    private static string FormatDateTime(string value)
    {
        return DateTimeOffset.TryParse(value, out var date)
            ? date.ToLocalTime().ToString("MM/dd HH:mm", CultureInfo.CurrentCulture)
            : L("DASH");
    }

/// <summary>
/// Opens the request list filtered to this channel, across all retained data.
/// </summary>
[RelayCommand]
    private void ViewChannelRequests(AiGatewayChannelItem? item)
    {
        if (item is null)
        {
            return;
        }

        NavigateToRequests?.Invoke(new AiRequestNavigation
        {
            ChannelId = item.Id,
            UseAllRetainedData = true
        });
    }

    /// <summary>
    /// Same navigation, filtered to the consumer's token instead.
    /// </summary>
    [RelayCommand]
    private void ViewConsumerRequests(AiGatewayConsumerItem? item)
    {
        if (item is null)
        {
            return;
        }

        NavigateToRequests?.Invoke(new AiRequestNavigation
        {
            TokenId = item.TokenId,
            UseAllRetainedData = true
        });
    }

/// <summary>
/// Client app cards with a client kind open the client route sheet; any other card opens the
/// project key sheet for its token.
/// </summary>
[RelayCommand]
    private void ManageConsumer(AiGatewayConsumerItem? item)
    {
        if (item is null)
        {
            return;
        }

        if (item.Kind == AiGatewayConsumerKinds.ClientApp &&
            !string.IsNullOrWhiteSpace(item.ClientKind))
        {
            OpenClientRouteSheetRequested?.Invoke(item.ClientKind);
            return;
        }

        OpenProjectKeySheetRequested?.Invoke(item.TokenId);
    }

    [RelayCommand]
    private void ManageProjectConsumer(AiGatewayProjectConsumerItem? item)
    {
        if (item is null)
        {
            return;
        }

        OpenProjectKeySheetRequested?.Invoke(item.TokenId);
    }

/// <summary>
/// On the client tab this opens the route sheet for the first client with a kind, or access
/// management when there is none; any other tab opens the project key sheet with no token id.
/// </summary>
[RelayCommand]
    private void OpenSelectedConsumerSheet()
    {
        if (SelectedConsumerTabIndex == 0)
        {
            var clientKind = _allClientConsumers
                .FirstOrDefault(item => !string.IsNullOrWhiteSpace(item.ClientKind))
                ?.ClientKind;

            if (clientKind is not null)
            {
                OpenClientRouteSheetRequested?.Invoke(clientKind);
                return;
            }

            NavigateRequest?.Invoke(AiGatewaySubPage.AccessManagement);
            return;
        }

        OpenProjectKeySheetRequested?.Invoke(null);
    }

[RelayCommand]
    private void OpenEvent(AiGatewayEventItem? item)
    {
        if (item is null)
        {
            return;
        }

        OpenEventSheetRequested?.Invoke(item);
    }

/// <summary>
/// Channel entries open their own editor; every other entry goes to the subscription accounts page.
/// </summary>
[RelayCommand]
    private void EditChannel(AiGatewayChannelItem? item)
    {
        if (item is null)
        {
            return;
        }

        if (item.IsChannelEntry)
        {
            // channel 条目编辑该 channel 自身。
            OpenChannelEditorSheetRequested?.Invoke(item.Id);
            return;
        }

        NavigateRequest?.Invoke(AiGatewaySubPage.SubscriptionAccounts);
    }

    /// <summary>
    /// Confirmation is asked only before disabling; the write gate lease is checked only before
    /// enabling. After a successful update the channel data is fully reloaded. Failures set
    /// ErrorMessage unless marked silent, and are always logged with the channel id.
    /// </summary>
    [RelayCommand]
    private async Task ToggleChannelAsync(AiGatewayChannelItem? item)
    {
        if (item is null) return;

        if (item.Enabled)
        {
            var title = string.Format(LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_DISABLE_CHANNEL_TITLE_FORMAT"), item.Name);
            var yes = LanguageManager.GetTranslatedText("AI_GATEWAY_OVERVIEW_YES");
            var confirmed = await _dialogService.ShowConfirmation(title, yes, title, false);
            if (!confirmed.GetValueOrDefault())
            {
                return;
            }
        }

        ErrorMessage = null;
        try
        {
            // Computed before any await so the target state comes from the item as it was clicked.
            var enabling = !item.Enabled;
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            // The lease is captured after the runtime check and passed on to the update call, so
            // the gate evaluation and the write use the same lease.
            var lease = AiGatewayWriteGate.CaptureLease();
            if (enabling)
            {
                var block = AiGatewayWriteGate.EvaluateLease(
                    lease, false, false, item.Enabled);
                if (block != AiGatewayWriteBlockReason.None)
                {
                    ErrorMessage = AiGatewayGatePrompt.Text(block);
                    AiGatewayGatePrompt.Send(block, this);
                    return;
                }
            }

            var response = new UpdateChannelRequest { Enabled = enabling };
            var updateChannelForWrite = UpdateChannelForWrite ??
                ((channelId, request) => AiGatewayAdminClient.UpdateChannelAsync(channelId, request, lease));
            _ = await updateChannelForWrite(item.Id, response);
            // No prefetched list, so channels are fetched again and the cards reflect the new
            // enabled state.
            await LoadConfiguredChannelsAsync();
        }
        catch (Exception ex)
        {
            if (ex is not AiGatewayAdminException { IsSilentForSubPage: true })
            {
                ErrorMessage = ex.Message;
            }

            DebugLog.Log($"{L("AI_GATEWAY_OVERVIEW_TOGGLE_CHANNEL_FAILED_PREFIX")}{item.Id}{L("SEMICOLON_COLON_SPACE")}{ex.Message}", L("AI_GATEWAY_OVERVIEW_CHANNEL_LOG_LABEL"));
        }
    }

    /// <summary>
    /// Starts a refresh that is not awaited, then reuses one timer. The handler is removed before
    /// it is added, so repeated activations never attach it twice.
    /// </summary>
    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _ = RefreshAsync();
        _sparklineTimer ??= new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(20)
        };
        _sparklineTimer.Tick -= OnSparklineTimerTick;
        _sparklineTimer.Tick += OnSparklineTimerTick;
        _sparklineTimer.Start();
    }

    /// <summary>
    /// Only stops the timer; the handler stays attached for the next activation.
    /// </summary>
    public override void OnPageDeactivated()
    {
        base.OnPageDeactivated();
        _sparklineTimer?.Stop();
    }
}
