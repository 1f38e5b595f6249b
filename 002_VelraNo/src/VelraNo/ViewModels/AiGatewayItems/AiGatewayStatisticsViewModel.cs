/*
 * Refreshes the AI gateway statistics page section by section. A full refresh reloads the filter
 * options and views, loads the summary, then loads trend, recent, logs and consumer cost in
 * parallel, then integrity and budget. The summary, trend, day drilldown and integrity loaders
 * catch their own exceptions, so a failed query there does not stop the remaining steps. The day
 * drilldown discards any results that arrive after the selected day has changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayStatisticsViewModel : ViewModelBase
    {
        [RelayCommand]
        private async Task RefreshAsync()
        {
            IsLoading = true;
            ErrorMessage = null;
            await RefreshAvailableFiltersAsync();
            // Views are rebuilt after the filter options reload, so they reflect the current
            // choices before any data query starts.
            RefreshViews();
            _expandingDetails = false;
            await RefreshSummaryAsync();
            // Task.WhenAll waits for all four loads before the integrity and budget steps run.
            await Task.WhenAll(RefreshTrendAsync(), RefreshRecentAsync(), RefreshLogsAsync(), RefreshConsumerCostAsync());
            await RefreshIntegritySummaryAsync();
            await RefreshBudgetAsync();
            // The loading flag is cleared before the daily-usage request is awaited, so that
            // request does not hold the page in its loading state.
            IsLoading = false;
            await DailyUsageRefreshRequested();
        }

        /// <summary>
        /// A lighter refresh for page changes: it skips the filter reload, the consumer cost, the
        /// loading flag and the daily-usage request.
        /// </summary>
        private async Task RefreshCurrentPageAsync()
        {
            RefreshViews();
            await RefreshSummaryAsync();
            await Task.WhenAll(RefreshTrendAsync(), RefreshRecentAsync(), RefreshLogsAsync());
            await RefreshIntegritySummaryAsync();
            await RefreshBudgetAsync();
        }

        private async Task RefreshViewDataAsync()
        {
            await RefreshActiveViewDataAsync();
            UpdateViewState();
        }

        private async Task RefreshSummaryAsync()
        {
            try
            {
                await LoadSummaryAsync();
                // The error is cleared only after a successful load, so a failure keeps its
                // message until a later success.
                SummaryLoadError = null;
            }
            catch (Exception ex)
            {
                SummaryLoadError = BuildErrorText(ex);
                DebugLog.Log($"[AI-Statistics] summary failed: {ex.GetType().Name}");
            }
        }

        private async Task RefreshTrendAsync()
        {
            try
            {
                // Trend data is always requested at day granularity here.
                var stats = await LoadTrendStatsAsync("day");
                ApplyTrend(stats);
                TrendLoadError = null;
            }
            catch (Exception ex)
            {
                TrendLoadError = BuildErrorText(ex);
                DebugLog.Log($"[AI-Statistics] trend failed: {ex.GetType().Name}");
            }
        }

        private async Task RefreshDayDrilldownAsync(string? requestedDay, bool force)
        {
            // The key is set only on success and cleared on failure, so a failed day is queried
            // again even without force.
            if (!force && _lastDayDrilldownKey == requestedDay)
                return;

            var selectedConsumer = NormalizeFilterValue(SelectedConsumer);
            var selectedChannel = NormalizeFilterValue(SelectedChannel);
            IsTrendDrilldownLoading = true;
            try
            {
                var modelLogData = AiUsageQuery.DayDrilldown(requestedDay, "model", selectedConsumer, selectedChannel);
                var channelLogData = AiUsageQuery.DayDrilldown(requestedDay, "channel", selectedConsumer, selectedChannel);

                var modelTask = QueryUsageStatsAsync(modelLogData);
                var channelTask = QueryUsageStatsAsync(channelLogData);
                await Task.WhenAll(modelTask, channelTask);

                // Guards against stale results: if the user picks day A and then day B while A's
                // queries are running, A's late results are dropped here.
                if (TrendDrilldownDay != requestedDay) return;

                List<UsageStat> modelLogs = await modelTask;
                TrendDrilldownModelRows = new ObservableCollection<TrendDrilldownRow>(TrendDrilldownRow.Fold(modelLogs, "model", null));
                List<UsageStat> channelLogs = await channelTask;
                // Channel rows are folded against the normalized selected model, while model rows
                // get no such value.
                TrendDrilldownChannelRows = new ObservableCollection<TrendDrilldownRow>(TrendDrilldownRow.Fold(channelLogs, "channel", GetNormalizedSelectedModel()));

                TrendDrilldownError = null;
                _lastDayDrilldownKey = requestedDay;
            }
            catch (Exception ex)
            {
                if (TrendDrilldownDay != requestedDay) return;
                TrendDrilldownModelRows = new ObservableCollection<TrendDrilldownRow>();
                TrendDrilldownChannelRows = new ObservableCollection<TrendDrilldownRow>();
                TrendDrilldownError = BuildErrorText(ex);
                _lastDayDrilldownKey = null;
                DebugLog.Log($"[AI-Statistics] day drilldown failed day={requestedDay}: {ex.GetType().Name}");
            }
            finally
            {
                // A stale request leaves the flag alone, so it cannot hide the loading state of a
                // newer day's request.
                if (TrendDrilldownDay == requestedDay)
                    IsTrendDrilldownLoading = false;
            }
        }

        private async Task RefreshIntegritySummaryAsync()
        {
            try
            {
                // An injected loader, when set, takes precedence over the admin client call.
                Func<Task<AiGatewayDiagnostics>> loader = _diagnosticsLoader ?? AiGatewayAdminClient.GetDiagnosticsAsync;
                var diagnostics = await loader();
                IntegrityStatus = diagnostics.UsageIntegrity?.Status;
                IntegrityDroppedEventsTotal = diagnostics.UsageIntegrity?.DroppedEventsTotal;
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the previous integrity values stay on screen.
                DebugLog.Log($"[AI-Statistics] integrity summary failed: {ex.GetType().Name}");
            }
        }
    }
}
