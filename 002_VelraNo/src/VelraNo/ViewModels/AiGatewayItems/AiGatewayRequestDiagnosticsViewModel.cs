/*
 * Drives the AI gateway request-diagnostics page. It holds filter state, loads request rows,
 * stats, retention settings and per-token routing modes, and shows one request's detail with its
 * attempts. Server-side filters go into an AiRequestQuery. Search, cost-calculation and route-mode
 * filters run locally over loaded rows, so whenever any of them is set, every matching row is
 * fetched instead of one page. A generation counter drops results from superseded or deactivated
 * loads. A revision counter debounces refreshes triggered by search text. The
 * _isApplyingNavigationFilters flag lets a batch of filter changes end in one explicit refresh
 * instead of one per property handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayRequestDiagnosticsViewModel : ViewModelBase
    {
        /// <summary>
        /// Preset indices as read by GetTimeRange: 0 = last hour, 1 = last day, 2 = last 7 days, 3
        /// = all retained data (no bounds). Any other non-custom index also falls back to one day.
        /// </summary>
        internal const int DefaultTimeRangeIndex = 1;
        /// <summary>
        /// Only ApplyNavigation or code running under refresh suppression can leave this index set.
        /// If the user picks it directly, OnTimeRangeIndexChanged snaps back to the last preset.
        /// </summary>
        internal const int CustomTimeRangeIndex = 4;

        private readonly DialogService _dialogService = new DialogService();
        private readonly ObservableCollection<AiRequestDiagnosticItemViewModel> _requests = new();
        private readonly ObservableCollection<AiRequestDiagnosticItemViewModel> _visibleRequests = new();
        private readonly ObservableCollection<AiRequestAttemptItemViewModel> _attempts = new();
        /// <summary>
        /// Cursor for the next server page. It is null while a load runs, when local filters forced
        /// a full fetch, or when the server reports no further page; CanLoadMore reads it.
        /// </summary>
        private string? _nextCursor;
        /// <summary>
        /// Explicit bounds from navigation. When either is non-blank, GetTimeRange uses them and
        /// ignores TimeRangeIndex.
        /// </summary>
        private string? _customStart;
        private string? _customEnd;
        /// <summary>
        /// Refreshes from activation, navigation and search debouncing only start while this is
        /// true.
        /// </summary>
        private bool _isPageActive;
        /// <summary>
        /// Each RefreshAsync takes the next value, and deactivation bumps it too. A load whose
        /// value no longer matches on completion discards its results and leaves IsLoading to the
        /// newer load.
        /// </summary>
        private long _activeLoadGeneration;
        /// <summary>
        /// Bumped on every search or local-filter change. A delayed refresh only runs if no later
        /// change has bumped it again.
        /// </summary>
        private long _searchRevision;
        /// <summary>
        /// While true, filter change handlers update notifications but start no refresh. Callers
        /// that set it restore or reset it themselves.
        /// </summary>
        private bool _isApplyingNavigationFilters;
        /// <summary>
        /// Last preset index other than the custom one, so the selector can be put back after a
        /// custom range is dropped.
        /// </summary>
        private int _lastConcreteTimeRange = DefaultTimeRangeIndex;
        // Routing mode of each token, keyed by token id.
        private Dictionary<string, string> _requestRoutingModes = new(StringComparer.Ordinal);

        [ObservableProperty] private bool _isLoading;
        [ObservableProperty] private bool _isLoadingMore;
        [ObservableProperty] private string _tokenIdFilter = string.Empty;
        [ObservableProperty] private string _clientKindFilter = string.Empty;
        [ObservableProperty] private string _channelIdFilter = string.Empty;
        [ObservableProperty] private string _modelFilter = string.Empty;
        [ObservableProperty] private string _searchText = string.Empty;
        /// <summary>
        /// Starts equal to DefaultTimeRangeIndex, the one-day window.
        /// </summary>
        [ObservableProperty] private int _timeRangeIndex = 1;
        /// <summary>
        /// Index into ApiStatusFilter. 0 means no status filter.
        /// </summary>
        [ObservableProperty] private int _statusFilterIndex;
        [ObservableProperty] private int _errorFilterIndex;
        /// <summary>
        /// 0 = any, 1 = only requests rescued by fallback, 2 = only requests not rescued;
        /// BuildQuery maps it to the nullable Fallback flag.
        /// </summary>
        [ObservableProperty] private int _fallbackFilterIndex;
        [ObservableProperty] private int _requestTypeFilterIndex;
        // Cost-calculation and route-mode filters are applied client-side. 0 = All.
        [ObservableProperty] private int _costCalculationFilterIndex;
        [ObservableProperty] private int _routeModeFilterIndex;
        /// <summary>
        /// Edited in whole days. The step commands keep it within 1..90, and SaveRetentionAsync
        /// clamps it again before sending.
        /// </summary>
        [ObservableProperty] private decimal _retentionDays = 7;
        /// <summary>
        /// These totals come from the stats endpoint with the server-side filters only. They ignore
        /// local filters and how many pages are loaded.
        /// </summary>
        [ObservableProperty] private long _totalRequests;
        [ObservableProperty] private long _succeededRequests;
        [ObservableProperty] private long _failedRequests;
        [ObservableProperty] private long _rescuedByFallback;
        [ObservableProperty] private string? _actionMessage;
        /// <summary>
        /// Tri-state outcome of the last suggested action: true, false, or null when no message is
        /// shown.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActionMessageBrush))]
        private bool? _actionSucceeded;
        [ObservableProperty] private string? _errorMessage;
        [ObservableProperty] private string? _statusMessage;
        [ObservableProperty] private bool _isShowingDetail;
        [ObservableProperty] private bool _showAdvancedFilters;
        [ObservableProperty] private AiRequestDiagnosticItemViewModel? _selectedRequest;

        /// <summary>
        /// Receives navigable suggested actions other than "test_channel". When unset, those
        /// actions do nothing.
        /// </summary>
        public Action<AiRequestSuggestedAction>? NavigateSuggestedAction { get; set; }

        /// <summary>Injectable operations keep the state test browserless and server-free.</summary>
        internal Func<string, Task<TestChannelResult>>? TestSavedChannelOperation { get; set; }
        /// <summary>
        /// When set, filter handlers call it instead of ApplyFiltersAsync, so they neither clear
        /// the custom time range nor start a real load.
        /// </summary>
        internal Func<Task>? RefreshOperation { get; set; }
        /// <summary>
        /// Replaces the admin client's request listing for both single pages and full fetches.
        /// </summary>
        internal Func<AiRequestQuery, Task<AiRequestListResponse>>? GetRequestsOperation { get; set; }
        internal Func<Task<List<TokenInfo>>>? GetKeysOperation { get; set; }

        public ObservableCollection<AiRequestDiagnosticItemViewModel> Requests => _requests;
        public ObservableCollection<AiRequestDiagnosticItemViewModel> VisibleRequests => _visibleRequests;
        public ObservableCollection<AiRequestAttemptItemViewModel> Attempts => _attempts;

        /// <summary>
        /// Green for success, red for failure, neutral grey while ActionSucceeded is null.
        /// </summary>
        public IBrush ActionMessageBrush =>
            Brush.Parse(ActionSucceeded == true
                ? "#28A745"
                : ActionSucceeded == false
                    ? "#DC3545"
                    : "#8C8C8C");

        public bool HasActionMessage => !string.IsNullOrWhiteSpace(ActionMessage);

        private void ClearActionMessage()
        {
            ActionMessage = null;
            ActionSucceeded = null;
        }

        public bool HasRequests => _requests.Count > 0;
        /// <summary>
        /// Based on the locally filtered rows, so loaded rows that are all hidden by search still
        /// count as empty.
        /// </summary>
        public bool IsEmpty => !IsLoading && _visibleRequests.Count == 0;
        /// <summary>
        /// Paging is blocked during any load and whenever local filters forced a full fetch,
        /// because _nextCursor is null then.
        /// </summary>
        public bool CanLoadMore => !IsLoading && !IsLoadingMore && !string.IsNullOrWhiteSpace(_nextCursor);
        /// <summary>
        /// Stricter than HasSuggestedActionExplanation: an action can be known and explained yet
        /// not navigable, so the button hides while the text stays.
        /// </summary>
        public bool HasSuggestedAction =>
            SelectedRequest is not null &&
            AiGatewayUiSafety.IsNavigableDiagnosticAction(SelectedRequest.Request.EffectiveSuggestedAction.Action);
        public bool HasSuggestedActionExplanation =>
            SelectedRequest is not null &&
            AiGatewayUiSafety.IsKnownDiagnosticAction(SelectedRequest.Request.EffectiveSuggestedAction.Action);
        public string SuggestedActionText => LanguageManager.GetTranslatedText(
            AiGatewayUiSafety.DiagnosticSuggestedActionKey(
                SelectedRequest?.Request.EffectiveSuggestedAction.Action));

        /// <summary>
        /// Combines the status and fallback filters into one outcome selector: 0 = all, 1 =
        /// succeeded without fallback, 2 = succeeded after switching channel, 3 = failed.
        /// </summary>
        public int RequestOutcomeFilterIndex
        {
            // Example: status 2 with fallback 1 gives 2. Status 2 with fallback 0 or 2 gives 1.
            // Status 1, 4 or 5 reads as 0, the "all" outcome.
            get => (StatusFilterIndex, FallbackFilterIndex) switch
            {
                (2, 1) => 2,
                (2, _) => 1,
                (3, _) => 3,
                _ => 0,
            };
            set
            {
                // Reverse mapping: 1 → (2, 2), 2 → (2, 1), 3 → (3, 0). Anything else clears both
                // filters.
                var (status, fallback) = value switch
                {
                    1 => (2, 2),
                    2 => (2, 1),
                    3 => (3, 0),
                    _ => (0, 0),
                };
                // Writing the current value is a no-op, so re-selecting the same radio button does
                // not reload.
                if (StatusFilterIndex == status && FallbackFilterIndex == fallback)
                {
                    return;
                }

                // Setting StatusFilterIndex would refresh on its own. Suppression lets both
                // indices change first so only one load runs. The previous value is restored so an
                // outer batch stays suppressed.
                bool previousRefreshSuppression = _isApplyingNavigationFilters;
                _isApplyingNavigationFilters = true;
                StatusFilterIndex = status;
                FallbackFilterIndex = fallback;
                _isApplyingNavigationFilters = previousRefreshSuppression;
                // Notifications are raised here, after both indices hold their new values, so
                // bindings never see a mixed pair.
                OnPropertyChanged(nameof(RequestOutcomeFilterIndex));
                NotifyOutcomeProperties();
                // If an enclosing batch is still suppressing, that caller is responsible for the
                // refresh.
                if (!_isApplyingNavigationFilters)
                {
                    if (RefreshOperation is { } refresh)
                    {
                        _ = refresh();
                    }
                    else
                    {
                        _ = ApplyFiltersAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Radio-button adapters. Writing false is ignored, so a button being unchecked as another
        /// is checked does not reset the filter.
        /// </summary>
        public bool StatusAll { get => StatusFilterIndex == 0; set { if (value) StatusFilterIndex = 0; } }
        public bool StatusRunning { get => StatusFilterIndex == 1; set { if (value) StatusFilterIndex = 1; } }
        public bool StatusSucceeded { get => StatusFilterIndex == 2; set { if (value) StatusFilterIndex = 2; } }
        public bool StatusFailed { get => StatusFilterIndex == 3; set { if (value) StatusFilterIndex = 3; } }
        public bool OutcomeAll { get => RequestOutcomeFilterIndex == 0; set { if (value) RequestOutcomeFilterIndex = 0; } }
        public bool OutcomeSucceeded { get => RequestOutcomeFilterIndex == 1; set { if (value) RequestOutcomeFilterIndex = 1; } }
        public bool OutcomeSwitched { get => RequestOutcomeFilterIndex == 2; set { if (value) RequestOutcomeFilterIndex = 2; } }
        public bool OutcomeFailed { get => RequestOutcomeFilterIndex == 3; set { if (value) RequestOutcomeFilterIndex = 3; } }

        /// <summary>
        /// The counts depend on the visible rows rather than the filter indices, but are
        /// re-announced here so outcome-related bindings update together.
        /// </summary>
        private void NotifyOutcomeProperties()
        {
            OnPropertyChanged(nameof(OutcomeAll));
            OnPropertyChanged(nameof(OutcomeSucceeded));
            OnPropertyChanged(nameof(OutcomeSwitched));
            OnPropertyChanged(nameof(OutcomeFailed));
            OnPropertyChanged(nameof(CompletedCount));
            OnPropertyChanged(nameof(SwitchedCount));
            OnPropertyChanged(nameof(IncompleteCount));
            OnPropertyChanged(nameof(VisibleCount));
        }

        /// <summary>
        /// Counts visible succeeded rows not rescued by fallback; the status check ignores case. A
        /// rescued row is counted only in SwitchedCount, whatever its status.
        /// </summary>
        public int CompletedCount => _visibleRequests.Count(item => item.Request.RescuedByFallback != true
            && string.Equals(item.Request.Status, "succeeded", StringComparison.OrdinalIgnoreCase));
        public int SwitchedCount => _visibleRequests.Count(item => item.Request.RescuedByFallback == true);
        public int IncompleteCount => _visibleRequests.Count(item => string.Equals(item.Request.Status, "failed", StringComparison.OrdinalIgnoreCase));
        public int VisibleCount => _visibleRequests.Count;
        public int LoadedTotal => _requests.Count;

        /// <summary>
        /// Format strings come from the translation table. The first argument is the visible count;
        /// the footer also receives the loaded count.
        /// </summary>
        public string ResultCountDisplay => string.Format(
            CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("diagnostics.results.condition-count"),
            VisibleCount);

        public string ResultFooterDisplay => string.Format(
            CultureInfo.CurrentCulture,
            LanguageManager.GetTranslatedText("diagnostics.results.condition-count-loaded"),
            VisibleCount,
            LoadedTotal);

        /// <summary>
        /// Restore the last preset index without triggering a refresh.
        /// </summary>
        private void RestoreConcreteTimeRangeIndex()
        {
            // With suppression set, OnTimeRangeIndexChanged only records the preset and returns,
            // so restoring the index neither refreshes nor re-enters this method.
            bool previousRefreshSuppression = _isApplyingNavigationFilters;
            _isApplyingNavigationFilters = true;
            TimeRangeIndex = _lastConcreteTimeRange;
            _isApplyingNavigationFilters = previousRefreshSuppression;
        }

        /// <summary>Pause diagnostics when its page is inactive.</summary>
        internal void SetPageActive(bool isActive)
        {
            // Repeated calls with the same state do nothing, so a double activation does not start
            // two loads.
            if (_isPageActive == isActive)
            {
                return;
            }

            _isPageActive = isActive;
            if (isActive)
            {
                _ = RefreshAsync();
                return;
            }

            // Bumping the generation makes any in-flight load discard its results. IsLoading is
            // cleared here because that stale load will no longer clear it.
            _activeLoadGeneration++;
            IsLoading = false;
        }

        public override void OnPageActivated()
        {
            // Activation runs after the base class, and deactivation before it, so the diagnostics
            // state always sits inside the base page lifecycle.
            base.OnPageActivated();
            SetPageActive(true);
        }

        public override void OnPageDeactivated()
        {
            SetPageActive(false);
            base.OnPageDeactivated();
        }

        /// <summary>
        /// Pre-populate the filters before activation, so diagnostics open already scoped to
        /// what the user was viewing rather than loading everything first.
        /// </summary>
        public void ApplyNavigation(AiRequestNavigation navigation)
        {
            // All filter setters run under suppression, so this batch triggers at most the single
            // refresh at the end.
            ArgumentNullException.ThrowIfNull(navigation);
            _isApplyingNavigationFilters = true;
            TokenIdFilter = navigation.TokenId ?? string.Empty;
            // ClientKind is used only when no token is given. Example: TokenId "t1" with
            // ClientKind "cli" leaves ClientKindFilter empty.
            ClientKindFilter = string.IsNullOrWhiteSpace(TokenIdFilter) ? navigation.ClientKind ?? string.Empty : string.Empty;
            ChannelIdFilter = navigation.ChannelId ?? string.Empty;
            ModelFilter = navigation.Model ?? string.Empty;
            StatusFilterIndex = StatusFilterIndexFromApiValue(navigation.Status);
            ErrorFilterIndex = ErrorFilterIndexFromApiValue(navigation.ErrorCategory);
            // true → 1 (rescued only), false → 2 (not rescued), null → 0 (any).
            FallbackFilterIndex = navigation.Fallback switch { true => 1, false => 2, null => 0 };
            RequestTypeFilterIndex = RequestTypeFilterIndexFromApiValue(navigation.RequestType);
            _customStart = navigation.Start;
            _customEnd = navigation.End;
            // Any navigated bound selects the custom index. Under suppression the time handler
            // neither clears those bounds nor snaps the index back.
            TimeRangeIndex = HasConcreteTimeRange ? CustomTimeRangeIndex : navigation.UseAllRetainedData ? 3 : DefaultTimeRangeIndex;
            // Reset to false rather than restored, so this method always ends a batch.
            _isApplyingNavigationFilters = false;
            IsShowingDetail = false;
            // An inactive page gets no load here; the next activation's refresh picks up these
            // filters.
            if (_isPageActive)
            {
                _ = RefreshAsync();
            }
        }

        [RelayCommand]
        private async Task RefreshAsync()
        {
            // Claims this load's generation before any await, so a later call supersedes it.
            long generation = ++_activeLoadGeneration;
            IsLoading = true;
            ErrorMessage = null;
            StatusMessage = null;
            // Clearing the cursor first disables Load more until this load supplies a fresh one.
            _nextCursor = null;
            try
            {
                AiRequestQuery query = BuildQuery();
                // Local filters need every retained row, so the whole result is fetched and
                // server-side pagination is not offered.
                bool hasLocalFilters = !string.IsNullOrWhiteSpace(SearchText)
                    || CostCalculationFilterIndex != 0
                    || RouteModeFilterIndex != 0;
                Task<AiRequestListResponse> requestsTask = hasLocalFilters
                    ? FetchAllRequestsAsync(query.CopyWithoutCursor())
                    : FetchRequestsAsync(query);
                // Stats ignore the cursor and the local filters, so the totals describe the whole
                // server-side result set.
                Task<AiRequestStats> statsTask = AiGatewayAdminClient.GetRequestStatsAsync(query.CopyWithoutCursor());
                Task<AiRequestRetentionSettings> retentionTask = AiGatewayAdminClient.GetRequestRetentionAsync();
                // LoadRoutingModesAsync catches its own errors, so a failed token lookup cannot
                // fail WhenAll. Rows are built only after it finishes, so they use the fresh map.
                Task routingModesTask = LoadRoutingModesAsync();
                // If requests, stats or retention fail, WhenAll throws and the existing rows
                // remain untouched.
                await Task.WhenAll(requestsTask, statsTask, retentionTask, routingModesTask);
                if (generation != _activeLoadGeneration)
                {
                    return;
                }

                // The list is replaced as a whole, not merged, because the filters may have
                // changed since the last load.
                _requests.Clear();
                foreach (AiRequestDiagnostic request in requestsTask.Result.Items)
                {
                    _requests.Add(CreateItem(request));
                }

                RebuildVisibleRequests();
                // A full fetch leaves nothing to page through. Otherwise the server's cursor
                // enables Load more.
                _nextCursor = hasLocalFilters ? null : requestsTask.Result.NextCursor;
                ApplyTotals(statsTask.Result);
                RetentionDays = retentionTask.Result.RetentionDays;
                NotifyResultMetrics();
            }
            catch (Exception exception)
            {
                // Errors from a superseded load are dropped so they cannot overwrite the newer
                // load's state.
                if (generation != _activeLoadGeneration)
                {
                    return;
                }
                // Errors flagged silent for sub-pages show no message but are still logged below.
                if (exception is not AiGatewayAdminException { IsSilentForSubPage: true })
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(exception));
                }

                DebugLog.Log(
                    "[AI 网关请求诊断] 加载失败:" + exception.GetType().Name,
                    nameof(RefreshAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
            finally
            {
                // Only the current load clears IsLoading; a superseded one leaves the flag to the
                // load that replaced it.
                if (generation == _activeLoadGeneration)
                {
                    IsLoading = false;
                    NotifyResultMetrics();
                }
            }
        }

        [RelayCommand]
        private async Task LoadMoreAsync()
        {
            if (!CanLoadMore)
            {
                return;
            }

            IsLoadingMore = true;
            try
            {
                // The next page uses the current filters with the saved cursor and the default
                // limit of 50.
                AiRequestListResponse page = await FetchRequestsAsync(BuildQuery(_nextCursor));
                // HashSet.Add returns false for an id already present, so duplicates are skipped,
                // whether they were already loaded or repeated within this page.
                HashSet<string> existing = _requests.Select(item => item.RequestId).ToHashSet(StringComparer.Ordinal);
                foreach (AiRequestDiagnostic request in page.Items.Where(request => existing.Add(request.RequestId)))
                {
                    _requests.Add(CreateItem(request));
                }

                RebuildVisibleRequests();
                // The cursor advances only after a successful page. On failure it stays put, so
                // Load more can retry the same page.
                _nextCursor = page.NextCursor;
            }
            catch (Exception exception)
            {
                if (exception is not AiGatewayAdminException { IsSilentForSubPage: true })
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(exception));
                }

                DebugLog.Log(
                    "[AI 网关请求诊断] 加载更多失败:" + exception.GetType().Name,
                    nameof(LoadMoreAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
            finally
            {
                IsLoadingMore = false;
                NotifyResultMetrics();
            }
        }

        /// <summary>
        /// Drops navigated bounds. If the selector showed the custom index, the last preset is
        /// restored without starting a load.
        /// </summary>
        internal void ClearCustomTimeRange()
        {
            _customStart = null;
            _customEnd = null;
            if (TimeRangeIndex == CustomTimeRangeIndex)
            {
                RestoreConcreteTimeRangeIndex();
            }
        }

        /// <summary>
        /// Applying filters from the UI always falls back to a preset window, discarding any range
        /// that came from navigation.
        /// </summary>
        [RelayCommand]
        private Task ApplyFiltersAsync()
        {
            ClearCustomTimeRange();
            IsShowingDetail = false;
            return RefreshAsync();
        }

        [RelayCommand]
        private Task ResetFiltersAsync()
        {
            // Suppression covers every setter. The search change still bumps _searchRevision,
            // which cancels any pending debounced refresh, so only the refresh at the end runs.
            _isApplyingNavigationFilters = true;
            ClientKindFilter = string.Empty;
            TokenIdFilter = string.Empty;
            ChannelIdFilter = string.Empty;
            ModelFilter = string.Empty;
            SearchText = string.Empty;
            TimeRangeIndex = DefaultTimeRangeIndex;
            StatusFilterIndex = 0;
            ErrorFilterIndex = 0;
            FallbackFilterIndex = 0;
            RequestTypeFilterIndex = 0;
            CostCalculationFilterIndex = 0;
            RouteModeFilterIndex = 0;
            _isApplyingNavigationFilters = false;
            // Cleared after TimeRangeIndex was set under suppression, so the custom bounds never
            // reach the time handler.
            _customStart = null;
            _customEnd = null;

            IsShowingDetail = false;
            return RefreshAsync();
        }

        [RelayCommand]
        private void ToggleAdvancedFilters()
        {
            ShowAdvancedFilters = !ShowAdvancedFilters;
        }

        [RelayCommand]
        private async Task ExportRequestsAsync()
        {
            try
            {
                // Export needs a desktop main window for the file picker. Without one it returns
                // quietly.
                Visual? visual = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: not null } desktop
                    ? desktop.MainWindow
                    : null;
                TopLevel? topLevel = visual is null ? null : TopLevel.GetTopLevel(visual);
                if (topLevel is null)
                {
                    return;
                }

                IStorageFile? file = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = LanguageManager.GetTranslatedText("diagnostics.export"),
                    SuggestedFileName = "velrano_ai_requests.csv",
                    DefaultExtension = "csv",
                    FileTypeChoices = [new FilePickerFileType("CSV") { Patterns = ["*.csv"] }],
                });
                // A cancelled picker returns null and nothing is fetched.
                if (file is null)
                {
                    return;
                }

                // Export fetches every row for the current server-side filters and then applies
                // the local filters. It does not depend on how many pages are loaded on screen.
                AiRequestListResponse response = await FetchAllRequestsAsync(BuildQuery().CopyWithoutCursor());
                List<AiRequestDiagnosticItemViewModel> items = ApplyLocalFilters(response.Items.Select(CreateItem)).ToList();

                // The last column is "true" or "false" only when a cost exists, and "unavailable"
                // when it does not.
                StringBuilder builder = new("requestId,startedAt,clientKind,model,channel,status,latencyMs,costUsd,costEstimated\n");
                foreach (AiRequestDiagnosticItemViewModel item in items)
                {
                    AiRequestDiagnostic request = item.Request;
                    // Numbers use the invariant culture. Cost keeps at most six decimals, for
                    // example 0.0012345678 → "0.001235".
                    builder
                        .Append(CsvCell(request.RequestId)).Append(',')
                        .Append(CsvCell(request.StartedAt)).Append(',')
                        .Append(CsvCell(item.ClientDisplay)).Append(',')
                        .Append(CsvCell(item.ModelDisplay)).Append(',')
                        .Append(CsvCell(item.ChannelDisplay)).Append(',')
                        .Append(CsvCell(request.Status)).Append(',')
                        .Append((request.LatencyMs?.ToString(CultureInfo.InvariantCulture) ?? string.Empty)).Append(',')
                        .Append((request.CostUsd?.ToString("0.######", CultureInfo.InvariantCulture) ?? string.Empty)).Append(',')
                        .Append(request.CostUsd.HasValue ? request.IsEstimated ? "true" : "false" : "unavailable")
                        .Append('\n');
                }

                await using Stream stream = await file.OpenWriteAsync();
                // Encoding.UTF8.GetBytes emits no byte-order mark, so the file starts directly
                // with the header row.
                byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
                await stream.WriteAsync(bytes);
                StatusMessage = string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("diagnostics.export-success"), items.Count);
            }
            catch (Exception exception)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("diagnostics.export-failed");
                DebugLog.Log(
                    "[AI 网关请求诊断] 导出失败:" + exception.GetType().Name,
                    nameof(ExportRequestsAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
        }

        /// <summary>
        /// Re-filters the loaded rows without any server call, then re-announces every count and
        /// display that depends on the visible set.
        /// </summary>
        private void RebuildVisibleRequests()
        {
            IEnumerable<AiRequestDiagnosticItemViewModel> visible = ApplyLocalFilters(_requests);
            _visibleRequests.Clear();
            foreach (AiRequestDiagnosticItemViewModel item in visible)
            {
                _visibleRequests.Add(item);
            }

            NotifyResultMetrics();
            OnPropertyChanged(nameof(CompletedCount));
            OnPropertyChanged(nameof(SwitchedCount));
            OnPropertyChanged(nameof(IncompleteCount));
            OnPropertyChanged(nameof(ResultCountDisplay));
            OnPropertyChanged(nameof(ResultFooterDisplay));
            OnPropertyChanged(nameof(VisibleCount));
            OnPropertyChanged(nameof(LoadedTotal));
        }

        /// <summary>
        /// Returns a lazy sequence, so filter values are read when it is enumerated. Callers
        /// enumerate it at once.
        /// </summary>
        private IEnumerable<AiRequestDiagnosticItemViewModel> ApplyLocalFilters(IEnumerable<AiRequestDiagnosticItemViewModel> items)
        {
            // Trimmed search matches id, client, model or channel case-insensitively; an empty
            // search matches every row.
            string search = SearchText.Trim();
            return items.Where(item =>
            {
                bool matches = search.Length == 0
                    || item.RequestId.Contains(search, StringComparison.CurrentCultureIgnoreCase)
                    || item.ClientDisplay.Contains(search, StringComparison.CurrentCultureIgnoreCase)
                    || item.ModelDisplay.Contains(search, StringComparison.CurrentCultureIgnoreCase)
                    || item.ChannelDisplay.Contains(search, StringComparison.CurrentCultureIgnoreCase);
                if (matches)
                {
                    // 1 = exact known cost, 2 = estimated cost, 3 = no cost; other indices keep
                    // the row.
                    matches = CostCalculationFilterIndex switch
                    {
                        1 => item.HasKnownCost && !item.IsEstimatedCost,
                        2 => item.IsEstimatedCost,
                        3 => !item.HasKnownCost,
                        _ => true,
                    };
                }

                if (matches)
                {
                    // Indices 1–3 compare the raw route mode exactly. Index 4 goes through
                    // NormalizeRouteMode before comparing with "custom".
                    matches = RouteModeFilterIndex switch
                    {
                        1 => item.RouteMode == "auto",
                        2 => item.RouteMode == "manual",
                        3 => item.RouteMode == "fallback",
                        4 => AiRequestDiagnosticItemViewModel.NormalizeRouteMode(item.RouteMode) == "custom",
                        _ => true,
                    };
                }

                return matches;
            });
        }

        internal async Task LoadRoutingModesAsync()
        {
            try
            {
                // Uses the injected key loader when set, otherwise the admin client.
                List<TokenInfo> keys = await (GetKeysOperation ?? AiGatewayAdminClient.GetKeysAsync)();
                Dictionary<string, string> routingModes = new(StringComparer.Ordinal);
                foreach (TokenInfo key in keys)
                {
                    string? mode = key.RoutingPolicy?.Mode;
                    // Keys with a blank id or blank mode are skipped. A repeated id keeps the last
                    // mode seen.
                    if (!string.IsNullOrWhiteSpace(key.Id) && !string.IsNullOrWhiteSpace(mode))
                    {
                        routingModes[key.Id] = mode;
                    }
                }

                // The map is swapped only after a full build. On failure the catch below leaves
                // the previous map in place.
                _requestRoutingModes = routingModes;
            }
            catch (Exception exception)
            {
                DebugLog.Log(
                    "[AI 网关请求诊断] Token 解析失败:" + exception.GetType().Name,
                    nameof(LoadRoutingModesAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
        }

        internal AiRequestDiagnosticItemViewModel CreateItem(AiRequestDiagnostic request)
        {
            string? routingMode;
            // Rows without a token id, or with a token not in the current map, get a null routing
            // mode.
            if (request.TokenId is { Length: > 0 } tokenId && _requestRoutingModes.TryGetValue(tokenId, out string? mode))
            {
                routingMode = mode;
            }
            else
            {
                routingMode = null;
            }
            return new AiRequestDiagnosticItemViewModel(request, routingMode);
        }

        private Task<AiRequestListResponse> FetchRequestsAsync(AiRequestQuery query)
            => (GetRequestsOperation ?? AiGatewayAdminClient.GetRequestsAsync)(query);

        /// <summary>
        /// Fetch every requested row, following the cursor until it ends or repeats.
        /// </summary>
        internal async Task<AiRequestListResponse> FetchAllRequestsAsync(AiRequestQuery exportQuery)
        {
            // Follows cursors in pages of 100 until the cursor is blank or repeats. Example:
            // cursors "a", "b", "a" stop after the third page, whose items are still added. The
            // merged NextCursor is left unset.
            AiRequestListResponse merged = new();
            HashSet<string> cursorsSeen = new(StringComparer.Ordinal);
            string? cursor = null;
            while (true)
            {
                AiRequestQuery query = exportQuery.CopyWithoutCursor();
                query.Cursor = cursor;
                query.Limit = 100;

                AiRequestListResponse page = await FetchRequestsAsync(query);
                merged.Items.AddRange(page.Items);
                cursor = page.NextCursor;
                if (string.IsNullOrWhiteSpace(cursor) || !cursorsSeen.Add(cursor))
                {
                    break;
                }
            }

            return merged;
        }

        /// <summary>
        /// The revision is bumped even when no refresh is scheduled, so suppressed changes still
        /// cancel earlier pending timers.
        /// </summary>
        private void ScheduleSearchRefresh()
        {
            long revision = ++_searchRevision;
            if (!_isPageActive || _isApplyingNavigationFilters)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                // 250 ms debounce. Typing "a" then "b" quickly gives revisions 1 and 2; the first
                // timer sees 2 ≠ 1 and skips, so only one refresh runs.
                await Task.Delay(250);
                // The check and the refresh run on the UI thread, where the revision and the bound
                // collections are changed.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    if (revision == _searchRevision)
                    {
                        await RefreshAsync();
                    }
                });
            });
        }

        /// <summary>
        /// Quotes a cell only when it contains a comma, quote or line break, doubling inner quotes.
        /// Example: a"b,c → "a""b,c". Null becomes an empty cell.
        /// </summary>
        private static string CsvCell(string? value)
        {
            value ??= string.Empty;
            if (value.IndexOfAny([',', '"', '\r', '\n']) >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }

            return value;
        }

        [RelayCommand]
        private async Task OpenRequestAsync(AiRequestDiagnosticItemViewModel? item)
        {
            // IsLoading doubles as a busy flag, so a detail request is ignored while any load
            // runs.
            if (item is null || IsLoading)
            {
                return;
            }

            IsLoading = true;
            ErrorMessage = null;
            ClearActionMessage();
            try
            {
                AiRequestDetailResponse detail = await AiGatewayAdminClient.GetRequestDetailAsync(item.RequestId);
                // The detail row is rebuilt with CreateItem so its routing mode comes from the
                // current token map.
                SelectedRequest = CreateItem(detail.Request);
                Attempts.Clear();
                // Attempts are shown in ascending AttemptIndex order, whatever order the server
                // returns them in.
                foreach (AiRequestAttempt attempt in detail.Attempts.OrderBy(attempt => attempt.AttemptIndex))
                {
                    Attempts.Add(new AiRequestAttemptItemViewModel(attempt, false));
                }

                // The detail view opens only after a successful fetch; on error the list stays
                // visible.
                IsShowingDetail = true;
            }
            catch (Exception exception)
            {
                if (exception is not AiGatewayAdminException { IsSilentForSubPage: true })
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(exception));
                }

                DebugLog.Log(
                    "[AI 网关请求诊断] 加载详情失败:" + exception.GetType().Name,
                    nameof(OpenRequestAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
            finally
            {
                IsLoading = false;
            }
        }

        [RelayCommand]
        private void CloseDetail()
        {
            // Clears selection, attempts and any action message, so reopening starts from a clean
            // state.
            IsShowingDetail = false;
            SelectedRequest = null;
            Attempts.Clear();
            ClearActionMessage();
        }

        internal static string TestSucceededMessageKey(bool success) => success
            ? "diagnostics.error-fallback.direct-success"
            : "diagnostics.error-fallback.failed";

        /// <summary>
        /// Tests the channel named by the action's TargetId and reports the result as an action
        /// message. A blank target does nothing and shows no message.
        /// </summary>
        internal async Task TestChannelAsync(AiRequestSuggestedAction action)
        {
            ArgumentNullException.ThrowIfNull(action);
            string? channelId = action.TargetId;
            if (string.IsNullOrWhiteSpace(channelId))
            {
                return;
            }

            // Without an injected operation, the admin client is called with a freshly captured
            // write lease.
            Func<string, Task<TestChannelResult>> testChannel = TestSavedChannelOperation
                ?? (id => AiGatewayAdminClient.TestSavedChannelAsync(id, AiGatewayWriteGate.CaptureLease()));
            bool succeeded;
            try
            {
                TestChannelResult result = await testChannel(channelId);
                succeeded = result.Success;
            }
            catch (Exception exception)
            {
                DebugLog.Log("[AI 网关请求诊断] 测试渠道异常:" + exception.GetType().Name, nameof(TestChannelAsync), "REQUEST_DIAGNOSTICS", []);
                succeeded = false;
            }

            ActionMessage = LanguageManager.GetTranslatedText(TestSucceededMessageKey(succeeded));
            ActionSucceeded = succeeded;
        }

        [RelayCommand]
        private async Task RunSuggestedActionAsync()
        {
            // Non-navigable actions are ignored even if the button could somehow be invoked.
            AiRequestSuggestedAction? action = SelectedRequest?.Request.EffectiveSuggestedAction;
            if (action is null || !AiGatewayUiSafety.IsNavigableDiagnosticAction(action.Action))
            {
                return;
            }

            if (action.Action == "test_channel")
            {
                await TestChannelAsync(action);
                return;
            }

            NavigateSuggestedAction?.Invoke(action);
        }

        [RelayCommand]
        private async Task SaveRetentionAsync()
        {
            // The cast truncates and the result is then clamped. Example: 7.9 → 7, 0 → 1, 120 →
            // 90. The value returned by the server then replaces the local one.
            int days = Math.Clamp((int)RetentionDays, 1, 90);
            try
            {
                AiRequestRetentionSettings result = await AiGatewayAdminClient.UpdateRequestRetentionAsync(
                    days, AiGatewayWriteGate.CaptureLease());
                RetentionDays = result.RetentionDays;
                StatusMessage = LanguageManager.GetTranslatedText("diagnostics.retention-saved");
            }
            catch (Exception exception)
            {
                // Unlike loads, save errors always show a message, with no silent-for-sub-page
                // check.
                ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(exception));
                DebugLog.Log(
                    "[AI 网关请求诊断] 保存保留期失败:" + exception.GetType().Name,
                    nameof(SaveRetentionAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
        }

        [RelayCommand]
        private void DecreaseRetentionDays() => RetentionDays = Math.Max(1, RetentionDays - 1);

        [RelayCommand]
        private void IncreaseRetentionDays() => RetentionDays = Math.Min(90, RetentionDays + 1);

        [RelayCommand]
        private async Task CleanupAsync()
        {
            // Only an explicit confirmation proceeds; a dismissed dialog (null) cancels the
            // cleanup like a refusal.
            bool? confirmed = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText("common.confirm"),
                LanguageManager.GetTranslatedText("diagnostics.cleanup-confirm"),
                LanguageManager.GetTranslatedText("common.delete"),
                true);
            if (confirmed != true)
            {
                return;
            }

            try
            {
                AiRequestCleanupResult result = await AiGatewayAdminClient.CleanupRequestsAsync();
                // RefreshAsync clears StatusMessage and catches its own errors, so the cleanup
                // summary is set after it and still appears.
                await RefreshAsync();
                StatusMessage = string.Format(
                    CultureInfo.CurrentCulture,
                    LanguageManager.GetTranslatedText("diagnostics.cleanup-success"),
                    result.DeletedRequests,
                    result.DeletedAttempts);
            }
            catch (Exception exception)
            {
                ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(exception));
                DebugLog.Log(
                    "[AI 网关请求诊断] 保留期清理失败:" + exception.GetType().Name,
                    nameof(CleanupAsync),
                    "REQUEST_DIAGNOSTICS",
                    []);
            }
        }

        /// <summary>
        /// The query for the currently selected filter state.
        /// </summary>
        internal AiRequestQuery BuildQuery(string? cursor = null)
        {
            (string? start, string? end) = GetTimeRange();
            // Page size 50 for on-screen paging; FetchAllRequestsAsync overrides the limit to 100.
            // Blank text filters become null, so they are left out of the query.
            return new AiRequestQuery
            {
                Cursor = cursor,
                Limit = 50,
                Start = start,
                End = end,
                TokenId = NormalizedFilterValue(TokenIdFilter),
                ClientKind = NormalizedFilterValue(ClientKindFilter),
                ChannelId = NormalizedFilterValue(ChannelIdFilter),
                Model = NormalizedFilterValue(ModelFilter),
                Status = ApiStatusFilter(StatusFilterIndex),
                ErrorCategory = ApiErrorFilter(ErrorFilterIndex),
                Fallback = FallbackFilterIndex switch { 1 => true, 2 => false, _ => null },
                RequestType = ApiRequestTypeFilter(RequestTypeFilterIndex),
            };
        }

        /// <summary>
        /// True when either navigated bound is set, even if the other is missing.
        /// </summary>
        private bool HasConcreteTimeRange => !string.IsNullOrWhiteSpace(_customStart) || !string.IsNullOrWhiteSpace(_customEnd);

        /// <summary>
        /// Navigated bounds take priority. Index 3 leaves both bounds null. Presets are computed
        /// from UtcNow when the query is built, as round-trip "O" strings.
        /// </summary>
        private (string? Start, string? End) GetTimeRange()
        {
            if (HasConcreteTimeRange)
            {
                return (_customStart, _customEnd);
            }

            if (TimeRangeIndex == 3)
            {
                return (null, null);
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            // Example: at 12:00Z, index 0 gives 11:00Z to 12:00Z. Unlisted indices get the one-day
            // window.
            DateTimeOffset start = TimeRangeIndex switch
            {
                0 => now.AddHours(-1),
                2 => now.AddDays(-7),
                _ => now.AddDays(-1),
            };
            return (start.ToString("O", CultureInfo.InvariantCulture), now.ToString("O", CultureInfo.InvariantCulture));
        }

        private void ApplyTotals(AiRequestStats stats)
        {
            TotalRequests = stats.TotalRequests;
            SucceededRequests = stats.SucceededRequests;
            FailedRequests = stats.FailedRequests;
            RescuedByFallback = stats.RescuedByFallback;
        }

        private void NotifyResultMetrics()
        {
            // Each of these depends on collections or the cursor rather than a generated property,
            // so each must be raised by hand.
            OnPropertyChanged(nameof(HasRequests));
            OnPropertyChanged(nameof(IsEmpty));
            OnPropertyChanged(nameof(CanLoadMore));
        }

        private static string? NormalizedFilterValue(string? value)
            => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// Index tables for the API. Each pair with its FromApiValue inverse must list the same
        /// entries, and unknown inputs map to "no filter" (null or 0).
        /// </summary>
        internal static string? ApiStatusFilter(int index) => index switch
        {
            1 => "running",
            2 => "succeeded",
            3 => "failed",
            4 => "cancelled",
            5 => "pending",
            _ => null,
        };

        /// <summary>
        /// Statuses 4 and 5 have no radio adapters and make RequestOutcomeFilterIndex read 0.
        /// </summary>
        internal static int StatusFilterIndexFromApiValue(string? value) => value switch
        {
            "running" => 1,
            "succeeded" => 2,
            "failed" => 3,
            "cancelled" => 4,
            "pending" => 5,
            _ => 0,
        };

        internal static string? ApiErrorFilter(int index) => index switch
        {
            1 => "auth",
            2 => "permission",
            3 => "not_found",
            4 => "rate_limited",
            5 => "connection",
            6 => "timeout",
            7 => "provider",
            8 => "upstream",
            9 => "quota",
            10 => "budget",
            11 => "no_channel",
            12 => "client",
            13 => "cancelled",
            14 => "unavailable",
            _ => null,
        };

        internal static int ErrorFilterIndexFromApiValue(string? value) => value switch
        {
            "auth" => 1,
            "permission" => 2,
            "not_found" => 3,
            "rate_limited" => 4,
            "connection" => 5,
            "timeout" => 6,
            "provider" => 7,
            "upstream" => 8,
            "quota" => 9,
            "budget" => 10,
            "no_channel" => 11,
            "client" => 12,
            "cancelled" => 13,
            "unavailable" => 14,
            _ => 0,
        };

        internal static string? ApiRequestTypeFilter(int index) => index switch
        {
            1 => "chat_completions",
            2 => "responses",
            3 => "messages",
            4 => "embeddings",
            5 => "images",
            6 => "audio",
            _ => null,
        };

        internal static int RequestTypeFilterIndexFromApiValue(string? value) => value switch
        {
            "chat_completions" => 1,
            "responses" => 2,
            "messages" => 3,
            "embeddings" => 4,
            "images" => 5,
            "audio" => 6,
            _ => 0,
        };

        /// <summary>
        /// The suggested-action properties are computed from SelectedRequest, so they are
        /// re-announced whenever it changes.
        /// </summary>
        partial void OnSelectedRequestChanged(AiRequestDiagnosticItemViewModel? value)
        {
            OnPropertyChanged(nameof(HasSuggestedAction));
            OnPropertyChanged(nameof(HasSuggestedActionExplanation));
            OnPropertyChanged(nameof(SuggestedActionText));
        }

        /// <summary>
        /// Updates the visible rows at once from loaded data, then schedules the debounced server
        /// refresh, which fetches all rows while a search is active.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            RebuildVisibleRequests();
            ScheduleSearchRefresh();
        }

        /// <summary>
        /// The preset is recorded before the suppression check, so batch changes still update
        /// _lastConcreteTimeRange.
        /// </summary>
        partial void OnTimeRangeIndexChanged(int value)
        {
            if (value != CustomTimeRangeIndex)
            {
                _lastConcreteTimeRange = value;
            }

            if (_isApplyingNavigationFilters)
            {
                return;
            }

            // The custom index cannot be chosen directly; only navigated bounds give it meaning.
            if (value == CustomTimeRangeIndex)
            {
                RestoreConcreteTimeRangeIndex();
                return;
            }

            // A new preset discards navigated bounds before reloading.
            ClearCustomTimeRange();
            if (RefreshOperation is { } refresh)
            {
                _ = refresh();
            }
            else
            {
                _ = ApplyFiltersAsync();
            }
        }

        /// <summary>
        /// Raises the adapter and outcome notifications, then reloads unless a batch is suppressing
        /// refreshes.
        /// </summary>
        partial void OnStatusFilterIndexChanged(int value)
        {
            OnPropertyChanged(nameof(StatusAll));
            OnPropertyChanged(nameof(StatusRunning));
            OnPropertyChanged(nameof(StatusSucceeded));
            OnPropertyChanged(nameof(StatusFailed));
            OnPropertyChanged(nameof(RequestOutcomeFilterIndex));
            NotifyOutcomeProperties();
            if (!_isApplyingNavigationFilters)
            {
                if (RefreshOperation is { } refresh)
                {
                    _ = refresh();
                }
                else
                {
                    _ = ApplyFiltersAsync();
                }
            }
        }

        /// <summary>
        /// Only re-announces the combined outcome index. Changing the fallback index alone starts
        /// no load.
        /// </summary>
        partial void OnFallbackFilterIndexChanged(int value)
        {
            OnPropertyChanged(nameof(RequestOutcomeFilterIndex));
        }

        /// <summary>
        /// Filtering locally shows the result at once. The debounced refresh then refetches, so
        /// switching a local filter on loads every row rather than one page.
        /// </summary>
        partial void OnCostCalculationFilterIndexChanged(int value)
        {
            RebuildVisibleRequests();
            ScheduleSearchRefresh();
        }

        partial void OnRouteModeFilterIndexChanged(int value)
        {
            RebuildVisibleRequests();
            ScheduleSearchRefresh();
        }

        /// <summary>
        /// HasActionMessage is derived from ActionMessage, so it is re-announced whenever that text
        /// changes.
        /// </summary>
        partial void OnActionMessageChanged(string? value)
        {
            OnPropertyChanged(nameof(HasActionMessage));
        }
    }
}
