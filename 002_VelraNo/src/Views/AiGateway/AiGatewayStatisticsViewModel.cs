/*
 * Loads the AI gateway statistics screen's data: allowances, usage grouped by the current GroupBy,
 * budgets, consumer and channel filter options, a per-row timeseries and a summary. Each loader
 * calls an injected delegate field when it is set and otherwise the matching AiGatewayAdminClient
 * call. Results land in view-model properties and observable collections, followed by explicit
 * change notifications. The allowance load fetches the row timeseries and then starts the summary
 * load, so those three run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayStatisticsViewModel : ViewModelBase
{
    private async Task LoadAllowancesAsync()
    {
        // The state moves to Loading before the await, then to Loaded or Error, so it reflects the
        // outcome of the most recent call.
        AllowanceState = AllowanceLoadState.Loading;
        try
        {
            List<AiAllowance> list = await (_allowancesLoader ?? AiGatewayAdminClient.GetAllowancesAsync)();
            _allowances = list;
            // _allowances is assigned and the row timeseries fetched before ShowChannelAllowances
            // runs, so both are in place when it builds the list.
            await LoadRowTimeseriesAsync();
            ShowChannelAllowances();
            AllowanceState = AllowanceLoadState.Loaded;
        }
        catch (System.Exception ex)
        {
            // On any failure the allowance data is emptied rather than left stale. The
            // notifications and the summary load after the try/catch run on both paths.
            _allowances = new List<AiAllowance>();
            ChannelAllowances.Clear();
            AllowanceState = AllowanceLoadState.Error;
            DebugLog.Log(daa.eqy.DaY() + ex.GetType().Name, daa.eqy.cyI(), daa.eqy.DaS());
        }

        OnPropertyChanged(daa.eqy.wh());
        OnPropertyChanged(daa.eqy.CYk());
        OnPropertyChanged(daa.eqy.CIK());
        OnPropertyChanged(daa.eqy.CIP());
        LoadSummaryAsync();
    }

    private async Task LoadUsageStatsAsync()
    {
        List<UsageStat> stats = await QueryUsageByGroupAsync(GroupBy);
        // GroupBy is read again after the query completes, so each row is tagged with the grouping
        // current at that moment.
        string groupBy = GroupBy;
        UsageStats.Clear();
        foreach (var item in stats)
        {
            UsageStats.Add(new UsageStatItem(item, groupBy));
        }
        OnPropertyChanged(daa.eqy.CYO());
        OnPropertyChanged(daa.eqy.CIT());
        // The today totals are plain sums over every returned group. An empty result gives zero
        // for each.
        TodayRequests = stats.Sum((UsageStat s) => s.Requests);
        TodayTokens = stats.Sum((UsageStat s) => s.Tokens);
        TodayCost = stats.Sum((UsageStat s) => s.CostUsd);
        long totalLatencyRequests = stats.Sum((UsageStat s) => s.LatencyRequests);
        // Latency is a request-weighted mean. For example, groups of 100 ms over 3 requests and
        // 200 ms over 1 give (300 + 200) / 4 = 125 ms. A null average counts as 0 but its requests
        // still count in the divisor, and a zero total yields 0.0.
        AvgLatencyMs = ((totalLatencyRequests > 0) ? (stats.Sum((UsageStat s) => (s.AvgLatencyMs ?? 0.0) * (double)s.LatencyRequests) / (double)totalLatencyRequests) : 0.0);
        OnPropertyChanged(nameof(UsageStats));
    }

    private async Task LoadBreakdownAsync()
    {
        try
        {
            // LoadUsageStatsAsync has no handler of its own, so its query failures surface here.
            // _breakdownLoaded is only set on success; a failure leaves its earlier value.
            await LoadUsageStatsAsync();
            BreakdownLoadError = null;
            _breakdownLoaded = true;
        }
        catch (System.Exception value)
        {
            BreakdownLoadError = BuildErrorText(value);
            DebugLog.Log(daa.eqy.Day() + value.GetType().Name, daa.eqy.DaZ(), daa.eqy.DaS());
        }
        finally
        {
            OnPropertyChanged(daa.eqy.CIt());
        }
    }

    private async Task LoadBudgetsAsync()
    {
        try
        {
            List<AiBudget> budgets = await (_budgetsLoader ?? AiGatewayAdminClient.GetBudgetsAsync)();
            Budgets.Clear();
            foreach (var budget in budgets)
            {
                Budgets.Add(budget);
            }
            IsBudgetVipGated = false;
            BudgetLoadError = null;
            BudgetLoaded = true;
        }
        catch (AiGatewayAdminException ex) when (ex.Kind == AiGatewayAdminErrorKind.VipRequired || ex.Kind == AiGatewayAdminErrorKind.FeatureRequiresUpgrade)
        {
            Budgets.Clear();
            IsBudgetVipGated = true;
            BudgetLoadError = null;
            BudgetLoaded = true;
        }
        catch (System.Exception value)
        {
            // Any other failure keeps the existing Budgets contents and leaves BudgetLoaded
            // unchanged, setting only the translated error text.
            IsBudgetVipGated = false;
            BudgetLoadError = LanguageManager.GetTranslatedText(VelraNo.Helpers.AiGatewayUiSafety.AdminErrorKey(value));
            DebugLog.Log(daa.eqy.Daz() + value.Message, daa.eqy.DBA(), daa.eqy.DaS());
        }
        finally
        {
            OnPropertyChanged(daa.eqy.iO());
            OnPropertyChanged(daa.eqy.io());
        }
    }

    private async Task LoadRoutingOptionsAsync()
    {
        // The two lists start empty, so a failed fetch simply yields no options of that kind. The
        // keys and channels fetches are independent, and one failing does not stop the other.
        List<AiGatewayRoutingOption> consumerOptions = new List<AiGatewayRoutingOption>();
        List<AiGatewayRoutingOption> channelOptions = new List<AiGatewayRoutingOption>();
        try
        {
            List<TokenInfo> tokens = await (_keysLoader ?? AiGatewayAdminClient.GetKeysAsync)();
            _keys = tokens;
            // Tokens are filtered by StatisticsItemHeaderMatchesPlatform and sorted by title
            // ignoring case. Each option value is "token:" plus the id, with a null id becoming an
            // empty string.
            consumerOptions.AddRange(tokens
                .Where((TokenInfo token) => StatisticsItemHeaderMatchesPlatform(token))
                .OrderBy((TokenInfo token) => token.Title, StringComparer.CurrentCultureIgnoreCase)
                .Select((TokenInfo token) => new AiGatewayRoutingOption($"token:{VelraNo.Helpers.AiGatewayUiSafety.SafeUiMessage(token.Id ?? "")}", VelraNo.Helpers.AiGatewayUiSafety.SafeUiMessage(token.Title))));
        }
        catch (System.Exception ex)
        {
            DebugLog.Log(daa.eqy.DBa() + ex.GetType().Name, daa.eqy.DBB(), daa.eqy.DaS());
        }
        try
        {
            List<AiChannel> channels = await (_channelsLoader ?? AiGatewayAdminClient.GetChannelsAsync)();
            channelOptions.AddRange(channels.OrderBy((AiChannel channel) => channel.Name, StringComparer.CurrentCultureIgnoreCase).Select((AiChannel channel) => new AiGatewayRoutingOption($"channel:{VelraNo.Helpers.AiGatewayUiSafety.SafeUiMessage(channel.Id ?? "")}", VelraNo.Helpers.AiGatewayUiSafety.SafeUiMessage(channel.Name))));
        }
        catch (System.Exception ex2)
        {
            DebugLog.Log(daa.eqy.DBb() + ex2.GetType().Name, daa.eqy.DBB(), daa.eqy.DaS());
        }
        // The flag is true only while both selections are reassigned. The finally resets it even
        // if PreserveOption throws.
        _updatingFilterOptions = true;
        try
        {
            // PreserveOption receives the option collection, a translated label, the newly built
            // list and the previous selection's value, which is null when nothing was selected.
            SelectedConsumer = PreserveOption(ConsumerOptions, LanguageManager.GetTranslatedText(daa.eqy.DBC()), consumerOptions, SelectedConsumer?.Value);
            SelectedChannel = PreserveOption(ChannelOptions, LanguageManager.GetTranslatedText(daa.eqy.DBc()), channelOptions, SelectedChannel?.Value);
        }
        finally
        {
            _updatingFilterOptions = false;
        }
    }

    private async Task LoadRowTimeseriesAsync()
    {
        AiGatewayTimeseriesRequest? aiGatewayTimeseriesRequest = CurrentRowTimeseriesRequest();
        // With no request to make, the cached series, its request key and the error are all
        // cleared.
        if (!aiGatewayTimeseriesRequest.HasValue)
        {
            _rowTimeseries = null;
            _rowTimeseriesRequest = null;
            RowTimeseriesError = null;
            return;
        }

        AiGatewayTimeseriesRequest request = aiGatewayTimeseriesRequest.GetValueOrDefault();
        // The last successful request acts as a cache key. An equal request returns without
        // fetching, keeping the existing series and error state.
        if (_rowTimeseriesRequest.HasValue && _rowTimeseriesRequest.GetValueOrDefault() == request)
        {
            return;
        }

        try
        {
            // The request's channel, consumer and model are passed together with the current
            // TimeRange.
            _rowTimeseries = await (_rowTimeseriesLoader ?? FetchRowTimeseriesAsync)(request.ChannelId, TimeRange, request.ConsumerId, request.Model);
            _rowTimeseriesRequest = request;
            RowTimeseriesError = null;
        }
        catch (System.Exception value)
        {
            // Clearing the cached request on failure means the next call with the same request
            // fetches again.
            _rowTimeseries = null;
            _rowTimeseriesRequest = null;
            RowTimeseriesError = BuildErrorText(value);
            DebugLog.Log(daa.eqy.DBD() + value.GetType().Name, daa.eqy.DBd(), daa.eqy.DaS());
        }
    }

    private async Task LoadSummaryAsync()
    {
        SummaryStats summaryStats;
        // A set _summaryLoader takes precedence and is called without a query. Otherwise
        // BuildSummaryQuery output goes to the query loader or GetSummaryAsync.
        if (_summaryLoader != null)
        {
            summaryStats = await _summaryLoader();
        }
        else
        {
            summaryStats = await (_summaryQueryLoader ?? AiGatewayAdminClient.GetSummaryAsync)(BuildSummaryQuery());
        }
        SummaryTotalRequests = summaryStats.TotalRequests;
        SummarySuccessRequests = summaryStats.SuccessRequests;
        SummaryFailedRequests = summaryStats.FailedRequests;
        SummaryInputTokens = summaryStats.InputTokens;
        SummaryOutputTokens = summaryStats.OutputTokens;
        SummaryTotalTokens = summaryStats.TotalTokens;
        SummaryAvgTokensPerRequest = summaryStats.AvgTokensPerRequest;
        SummaryTotalCost = summaryStats.TotalCostUsd;
        SummaryImageCount = summaryStats.ImageCount;
        SummaryAudioInputUnits = summaryStats.AudioInputUnits;
        SummaryAudioOutputUnits = summaryStats.AudioOutputUnits;
        OnPropertyChanged(daa.eqy.CIM());
        OnPropertyChanged(daa.eqy.CYn());
        OnPropertyChanged(daa.eqy.DBE());
        OnPropertyChanged(daa.eqy.DBe());
        // The event-type counts are assigned after the notifications above, so they depend on
        // their own property setters for updates.
        SummaryEventRouted = summaryStats.ByEventType.Routed;
        SummaryEventFailover = summaryStats.ByEventType.Failover;
        SummaryEventFailed = summaryStats.ByEventType.Failed;
        SummaryEventNoChannel = summaryStats.ByEventType.NoChannel;
    }
}
