using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>The channel/key/model of the row whose timeseries is shown (a channel must be chosen).</summary>
public readonly record struct AiGatewayTimeseriesRequest(string ChannelId, string? ConsumerId, string? Model);

public enum AllowanceLoadState { Idle, Loading, Loaded, Error }

// The members the two fragments of the Statistics page (AiGatewayStatisticsViewModel.cs here and in Views/AiGateway/) call and that neither
// holds: filters (range, group, key, channel), the summary/usage/trend figures, budgets and the cost-trend hover API
// that the Usage records page uses. The `_…Loader` fields stand in for the admin client where a caller sets them.
public partial class AiGatewayStatisticsViewModel
{
    internal Func<Task<List<AiAllowance>>>? _allowancesLoader;
    internal Func<Task<List<AiBudget>>>? _budgetsLoader;
    internal Func<Task<List<TokenInfo>>>? _keysLoader;
    internal Func<Task<List<AiChannel>>>? _channelsLoader;
    internal Func<string, string, string?, string?, Task<AiChannelTimeseries>>? _rowTimeseriesLoader;
    internal Func<Task<SummaryStats>>? _summaryLoader;
    internal Func<AiSummaryQuery, Task<SummaryStats>>? _summaryQueryLoader;
    internal Func<Task<AiGatewayDiagnostics>>? _diagnosticsLoader;

    private List<AiAllowance> _allowances = new();
    private List<TokenInfo> _keys = new();
    private AiChannelTimeseries? _rowTimeseries;
    private AiGatewayTimeseriesRequest? _rowTimeseriesRequest;
    private AiChannelTimeseries? _trend;
    private bool _updatingFilterOptions;
    private bool _breakdownLoaded;
    private bool _expandingDetails;
    private string? _lastDayDrilldownKey;

    public static IReadOnlyList<string> TimeRanges { get; } = ["24h", "7d", "30d"];
    public static IReadOnlyList<string> GroupByOptions { get; } = ["model", "channel", "token", "client_kind"];

    public ObservableCollection<AiGatewayRoutingOption> ConsumerOptions { get; } = new();
    public ObservableCollection<AiGatewayRoutingOption> ChannelOptions { get; } = new();
    public ObservableCollection<UsageStatItem> UsageStats { get; } = new();
    public ObservableCollection<AiBudget> Budgets { get; } = new();
    public ObservableCollection<AiAllowance> ChannelAllowances { get; } = new();

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private string _timeRange = "24h";
    [ObservableProperty] private string _groupBy = "model";
    [ObservableProperty] private AiGatewayRoutingOption? _selectedConsumer;
    [ObservableProperty] private AiGatewayRoutingOption? _selectedChannel;
    [ObservableProperty] private string? _summaryLoadError;
    [ObservableProperty] private string? _trendLoadError;
    [ObservableProperty] private string? _breakdownLoadError;
    [ObservableProperty] private string? _budgetLoadError;
    [ObservableProperty] private string? _rowTimeseriesError;
    [ObservableProperty] private string? _trendDrilldownError;
    [ObservableProperty] private bool _isTrendDrilldownLoading;
    [ObservableProperty] private string? _trendDrilldownDay;
    [ObservableProperty] private ObservableCollection<TrendDrilldownRow> _trendDrilldownModelRows = new();
    [ObservableProperty] private ObservableCollection<TrendDrilldownRow> _trendDrilldownChannelRows = new();
    [ObservableProperty] private long _todayRequests;
    [ObservableProperty] private long _todayTokens;
    [ObservableProperty] private double _todayCost;
    [ObservableProperty] private double _avgLatencyMs;
    [ObservableProperty] private long _summaryTotalRequests;
    [ObservableProperty] private long _summarySuccessRequests;
    [ObservableProperty] private long _summaryFailedRequests;
    [ObservableProperty] private long _summaryInputTokens;
    [ObservableProperty] private long _summaryOutputTokens;
    [ObservableProperty] private long _summaryTotalTokens;
    [ObservableProperty] private double _summaryAvgTokensPerRequest;
    [ObservableProperty] private double _summaryTotalCost;
    [ObservableProperty] private long _summaryImageCount;
    [ObservableProperty] private long _summaryAudioInputUnits;
    [ObservableProperty] private long _summaryAudioOutputUnits;
    [ObservableProperty] private long _summaryEventRouted;
    [ObservableProperty] private long _summaryEventFailover;
    [ObservableProperty] private long _summaryEventFailed;
    [ObservableProperty] private long _summaryEventNoChannel;
    [ObservableProperty] private string? _integrityStatus;
    [ObservableProperty] private long? _integrityDroppedEventsTotal;
    [ObservableProperty] private AllowanceLoadState _allowanceState;
    [ObservableProperty] private bool _isBudgetVipGated;
    [ObservableProperty] private bool _budgetLoaded;
    [ObservableProperty] private bool _isBudgetManageVisible;
    [ObservableProperty] private string _budgetLimitInput = "";
    [ObservableProperty] private string _budgetPeriod = "monthly";
    [ObservableProperty] private ISeries[] _trendSeries = [];
    [ObservableProperty] private Axis[] _trendXAxes = [new Axis()];
    [ObservableProperty] private ISeries[] _costTrendSeries = [];
    [ObservableProperty] private string? _costTrendHoverText;

    public LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint LegendTextPaint { get; } = new(SkiaSharp.SKColors.Gray);
    public static IReadOnlyList<string> BudgetPeriods { get; } = ["daily", "weekly", "monthly"];
    public bool HasBudgets => Budgets.Count > 0;
    public string SummaryTotalCostDisplay => SummaryTotalCost.ToString("$0.0000", CultureInfo.InvariantCulture);
    public int CostTrendBucketCount => _trend?.Buckets.Count ?? 0;

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _ = RefreshAsync();
    }

    partial void OnTimeRangeChanged(string value) => ReloadForFilters();
    partial void OnGroupByChanged(string value) => ReloadForFilters();
    partial void OnSelectedConsumerChanged(AiGatewayRoutingOption? value) => ReloadForFilters();
    partial void OnSelectedChannelChanged(AiGatewayRoutingOption? value) => ReloadForFilters();
    partial void OnSummaryTotalCostChanged(double value) => OnPropertyChanged(nameof(SummaryTotalCostDisplay));

    private void ReloadForFilters()
    {
        if (!_updatingFilterOptions && !IsLoading)
        {
            _ = RefreshCurrentPageAsync();
        }
    }

    private Task RefreshAvailableFiltersAsync() => LoadRoutingOptionsAsync();
    private Task RefreshRecentAsync() => LoadUsageStatsAsync();
    private Task RefreshLogsAsync() => LoadBreakdownAsync();
    private Task RefreshConsumerCostAsync() => LoadRowTimeseriesAsync();
    private Task RefreshBudgetAsync() => LoadBudgetsAsync();
    private Task RefreshActiveViewDataAsync() => RefreshCurrentPageAsync();
    private Task DailyUsageRefreshRequested() => LoadAllowancesAsync();

    private void RefreshViews()
    {
        _lastDayDrilldownKey = null;
        _rowTimeseriesRequest = null;
    }

    private void UpdateViewState() => OnPropertyChanged(nameof(HasBudgets));

    private static string BuildErrorText(Exception ex) => ex is AiGatewayAdminException admin
        ? LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(admin))
        : AiGatewayUiSafety.SafeUiMessage(ex.Message);

    private static string? NormalizeFilterValue(AiGatewayRoutingOption? option)
        => string.IsNullOrEmpty(option?.Value) ? null : option.Value;

    private static string? IdOf(AiGatewayRoutingOption? option, string prefix)
        => NormalizeFilterValue(option) is { } v && v.StartsWith(prefix) ? v[prefix.Length..] : null;

    /// <summary>Channel id → name, for the day drilldown's channel rows.</summary>
    private IReadOnlyDictionary<string, string>? GetNormalizedSelectedModel()
        => ChannelOptions.Where(o => o.Value.StartsWith("channel:")).ToDictionary(o => o.Value[8..], o => o.DisplayName);

    private bool StatisticsItemHeaderMatchesPlatform(TokenInfo token) => token.Enabled;

    private static AiGatewayRoutingOption? PreserveOption(ObservableCollection<AiGatewayRoutingOption> target, string allLabel,
        List<AiGatewayRoutingOption> options, string? selected)
    {
        target.Clear();
        target.Add(new AiGatewayRoutingOption("", allLabel));
        foreach (var option in options)
        {
            target.Add(option);
        }
        return target.FirstOrDefault(o => o.Value == (selected ?? "")) ?? target[0];
    }

    private string? RangeStart() => DateTime.UtcNow.Subtract(TimeRange switch
    {
        "7d" => TimeSpan.FromDays(7),
        "30d" => TimeSpan.FromDays(30),
        _ => TimeSpan.FromHours(24),
    }).ToString("O");

    private AiSummaryQuery BuildSummaryQuery() => new()
    {
        Start = RangeStart(),
        TokenId = IdOf(SelectedConsumer, "token:"),
        ChannelId = IdOf(SelectedChannel, "channel:"),
    };

    private Task<List<UsageStat>> QueryUsageStatsAsync(AiUsageQuery query) => AiGatewayAdminClient.GetUsageAsync(query);

    private Task<List<UsageStat>> QueryUsageByGroupAsync(string groupBy) => QueryUsageStatsAsync(new AiUsageQuery
    {
        GroupBy = groupBy,
        Start = RangeStart(),
        TokenId = IdOf(SelectedConsumer, "token:"),
        ChannelId = IdOf(SelectedChannel, "channel:"),
    });

    private AiGatewayTimeseriesRequest? CurrentRowTimeseriesRequest() => IdOf(SelectedChannel, "channel:") is { } channelId
        ? new AiGatewayTimeseriesRequest(channelId, IdOf(SelectedConsumer, "token:"), null)
        : null;

    private static Task<AiChannelTimeseries> FetchRowTimeseriesAsync(string channelId, string range, string? consumerId, string? model)
        => AiGatewayAdminClient.GetChannelTimeseriesAsync(channelId, range, AiGatewayAdminClient.LocalUtcOffsetMinutes(), consumerId, model);

    private Task<AiChannelTimeseries> LoadTrendStatsAsync(string bucket)
        => AiGatewayAdminClient.GetUsageTimeseriesAsync(TimeRange, AiGatewayAdminClient.LocalUtcOffsetMinutes(),
            GroupBy, IdOf(SelectedChannel, "channel:"));

    /// <summary>The allowances of the chosen channel (all when none is chosen).</summary>
    private void ShowChannelAllowances()
    {
        ChannelAllowances.Clear();
        var channelId = IdOf(SelectedChannel, "channel:");
        foreach (var allowance in _allowances.Where(x => channelId is null || x.ResourceId == channelId))
        {
            ChannelAllowances.Add(allowance);
        }
    }

    /// <summary>One stacked column series per group (requests per bucket), labelled by the buckets' local times.</summary>
    private void ApplyTrend(AiChannelTimeseries stats)
    {
        _trend = stats;
        var labels = stats.Buckets.Select(b => DateTime.TryParse(b.Start, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at)
            ? at.ToLocalTime().ToString(stats.Bucket == "day" ? "MM-dd" : "HH:mm", CultureInfo.InvariantCulture) : b.Start).ToArray();
        TrendSeries = stats.Series.Select(s => (ISeries)new StackedColumnSeries<double>
        {
            Name = s.Name ?? s.Model,
            Values = stats.Buckets.Select(b => (double)(b.Segments.FirstOrDefault(x => x.Model == s.Model)?.RequestCount ?? 0)).ToArray(),
        }).ToArray();
        TrendXAxes = [new Axis { Labels = labels, LabelsRotation = 0, TextSize = 11 }];
        CostTrendSeries = [new ColumnSeries<double> { Name = "USD", Values = stats.Buckets.Select(b => b.TotalCost).ToArray() }];
        OnPropertyChanged(nameof(CostTrendBucketCount));
    }

    public string? CostTrendDayAt(int index)
        => _trend is { } t && index >= 0 && index < t.Buckets.Count
           && DateTime.TryParse(t.Buckets[index].Start, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at)
            ? at.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            : null;

    public void SelectCostTrendDay(string day)
    {
        TrendDrilldownDay = day;
        _ = RefreshDayDrilldownAsync(day, false);
    }

    public bool SetCostTrendPointerHover(int index, double value, double x, double y, double width, double height)
    {
        if (_trend is not { } t || index < 0 || index >= t.Buckets.Count)
        {
            return false;
        }
        var bucket = t.Buckets[index];
        var text = string.Format(CultureInfo.InvariantCulture, "{0}: {1} · {2:N0} tokens · ${3:0.0000}",
            CostTrendDayAt(index), bucket.RequestCount, bucket.TotalTokens, bucket.TotalCost);
        if (text == CostTrendHoverText)
        {
            return false;
        }
        CostTrendHoverText = text;
        return true;
    }

    public bool ClearCostTrendPointerHover()
    {
        if (CostTrendHoverText is null)
        {
            return false;
        }
        CostTrendHoverText = null;
        return true;
    }

    public bool SetUsageRowPointerHover(UsageStatItem item, int index, double value, double x, double y, double width, double height)
    {
        item.HoverBubbleRows = [new AiGatewayOverviewHoverRow { Text = string.Format(CultureInfo.CurrentCulture, "{0:0.##}", value) }];
        item.HoverBubbleLeft = x;
        item.HoverBubbleTop = y;
        item.IsHoverBubbleVisible = true;
        return true;
    }

    /// <summary>Sets the budget (a new one, or the first one's new limit/period) through the write gate.</summary>
    [RelayCommand]
    private async Task SaveBudgetAsync()
    {
        if (!double.TryParse(BudgetLimitInput, NumberStyles.Float, CultureInfo.InvariantCulture, out var limit) || limit <= 0)
        {
            BudgetLoadError = LanguageManager.GetTranslatedText("AI_GATEWAY_BUDGET_LIMIT_INVALID");
            return;
        }
        var lease = AiGatewayWriteGate.CaptureLease();
        var reason = AiGatewayWriteGate.EvaluateLease(lease);
        if (reason != AiGatewayWriteBlockReason.None)
        {
            BudgetLoadError = AiGatewayGatePrompt.Text(reason);
            return;
        }
        try
        {
            if (Budgets.FirstOrDefault() is { } budget)
            {
                await AiGatewayAdminClient.UpdateBudgetAsync(budget.Id, new UpdateBudgetRequest { BudgetLimitUsd = limit, Period = BudgetPeriod }, lease);
            }
            else
            {
                await AiGatewayAdminClient.CreateBudgetAsync(new CreateBudgetRequest
                {
                    Name = LanguageManager.GetTranslatedText("AI_GATEWAY_BUDGET_NAME"), BudgetLimitUsd = limit, Period = BudgetPeriod,
                }, lease);
            }
        }
        catch (Exception ex)
        {
            BudgetLoadError = BuildErrorText(ex);
            DebugLog.Log($"[AI-Statistics] budget save failed: {ex.GetType().Name}");
            return;
        }
        await LoadBudgetsAsync();
        UpdateViewState();
    }

    /// <summary>Clears a budget: the proxy no longer holds requests to it.</summary>
    [RelayCommand]
    private async Task DeleteBudgetAsync(AiBudget? budget)
    {
        if (budget is null)
        {
            return;
        }
        try
        {
            await AiGatewayAdminClient.DeleteBudgetAsync(budget.Id);
        }
        catch (Exception ex)
        {
            BudgetLoadError = BuildErrorText(ex);
            return;
        }
        await LoadBudgetsAsync();
        UpdateViewState();
    }
}
