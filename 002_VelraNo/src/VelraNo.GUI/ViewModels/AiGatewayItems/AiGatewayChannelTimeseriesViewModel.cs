/*
 * Fetches one channel's usage time series for a selected range and turns it into stacked column
 * series, axes, legend entries, totals and a hover bubble for a chart view. LoadAsync drives each
 * fetch: it bumps a token, enters Loading, awaits the replaceable loader delegate, and drops the
 * result if a newer load has started. Otherwise ApplySnapshot rebuilds all chart state and picks
 * Ready, EmptyRange or NoData, while an exception enters Failed with a translated message.
 * ApplySnapshot also caches the bucket labels and per-entity values, which NearestEntityAt,
 * SetPointerHover and RebuildHoverBubble read later to place the bubble and highlight a slot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views.AiGatewayItems;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using SkiaSharp;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Drives the channel-detail usage time-series chart: loads the registry,
/// projects the per-bucket × per-model matrix into stacked column series
/// (one per model slot, plus the server's final "Other" tail), and exposes
/// the legend totals the caption row renders under the plot.
/// </summary>
public partial class AiGatewayChannelTimeseriesViewModel : ObservableObject
{
    /// <summary>
    /// Range keys go to the loader unchanged as the requested range. They are also compared with
    /// Range for the IsRange flags, and Range30d is compared with the snapshot's bucket string in
    /// BuildCategoryAxis.
    /// </summary>
    public const string Range24h = "24h";
    public const string Range7d = "7d";
    public const string Range30d = "30d";

    /// <summary>
    /// Initial Range. It equals Range7d, so IsRange7d is true before any load.
    /// </summary>
    public const string DefaultRange = "7d";

    /// <summary>
    /// With 30 buckets the step is ceil(30 / 8) = 4, so indexes 0, 4, … 28 get labels, which is
    /// eight visible ticks.
    /// </summary>
    private const int TargetTickLabels = 8;

    /// <summary>
    /// Used by ChartOpacity only while a load runs over an already rendered chart.
    /// </summary>
    private const double LoadingChartOpacity = 0.55;

    /// <summary>
    /// Takes the channel id, the range key and the local UTC offset in minutes. It is not readonly
    /// so LoadClient can replace it, and any later load uses the replacement.
    /// </summary>
    private Func<string, string, int, Task<AiChannelTimeseries>>
        _loadClient;
    private readonly string _channelId;

    /// <summary>
    /// Every state-derived display property is listed here, so the view re-reads them all on any
    /// state change. ChartOpacity and ShowLoadingPlaceholder also depend on HasRenderedData, so
    /// LoadAsync raises those two by hand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLoading))]
    [NotifyPropertyChangedFor(nameof(IsFailed))]
    [NotifyPropertyChangedFor(nameof(ShowChart))]
    [NotifyPropertyChangedFor(nameof(ShowLoadingPlaceholder))]
    [NotifyPropertyChangedFor(nameof(ShowFailure))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyRange))]
    [NotifyPropertyChangedFor(nameof(ShowNoData))]
    [NotifyPropertyChangedFor(nameof(HasLegend))]
    [NotifyPropertyChangedFor(nameof(ShowSingleModelNote))]
    [NotifyPropertyChangedFor(nameof(SingleModelSummary))]
    [NotifyPropertyChangedFor(nameof(TotalRequestsDisplay))]
    [NotifyPropertyChangedFor(nameof(TotalTokensDisplay))]
    [NotifyPropertyChangedFor(nameof(TotalCostDisplay))]
    [NotifyPropertyChangedFor(nameof(ShowTokenMetricNotice))]
    private TimeseriesState _state;

    /// <summary>
    /// Set by ApplySnapshot. It also chooses the formatting FormatHoverValue applies to hover rows.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTokenMetricNotice))]
    private TimeseriesMetric _metric;

    [ObservableProperty]
    private string? _loadError;

    [ObservableProperty]
    private ObservableCollection<ISeries> _series;

    [ObservableProperty]
    private ObservableCollection<Axis> _xAxes;

    [ObservableProperty]
    private Axis[] _yAxes;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLegend))]
    [NotifyPropertyChangedFor(nameof(ShowSingleModelNote))]
    [NotifyPropertyChangedFor(nameof(SingleModelSummary))]
    private ObservableCollection<TimeseriesLegendItem> _legendItems;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalRequestsDisplay))]
    private long _totalRequests;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalTokensDisplay))]
    private long _totalTokens;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TotalCostDisplay))]
    private double _totalCost;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRange24h))]
    [NotifyPropertyChangedFor(nameof(IsRange7d))]
    [NotifyPropertyChangedFor(nameof(IsRange30d))]
    private string _range;

    /// <summary>
    /// Set only after a successful apply. A failed load leaves the old value, so a later
    /// EnsureLoadedAsync tries that range again.
    /// </summary>
    private string? _lastLoadedRange;
    private bool _loadInFlight;
    /// <summary>
    /// Incremented by each LoadAsync. A load whose captured token no longer matches discards its
    /// result, error and in-flight flag handling.
    /// </summary>
    private int _loadToken;

    /// <summary>
    /// Copies of the last applied bucket labels and kept entities, read by the hover methods. Each
    /// Values array is the same array handed to the matching chart series.
    /// </summary>
    private readonly List<string> _bucketStarts;
    private readonly List<(int Slot, string DisplayName, double[] Values)> _keptEntities;

    /// <summary>
    /// The pin fields are set together by SetPointerHover and cleared together by ResetHoverState.
    /// _hoverPending gates HighlightedSlot and the bubble.
    /// </summary>
    private TimeseriesHoverTarget? _hoverTarget;
    private bool _hoverPending;
    private int? _hoverBucketIndex;

    [ObservableProperty]
    private bool _isHoverBubbleVisible;

    [ObservableProperty]
    private ObservableCollection<AiGatewayOverviewHoverRow> _hoverBubbleRows;

    [ObservableProperty]
    private double _hoverBubbleLeft;

    [ObservableProperty]
    private double _hoverBubbleTop;

    /// <summary>Injection seam for unit tests; defaults to <see cref="AiGatewayAdminClient.GetChannelTimeseriesAsync"/>.</summary>
    internal Func<string, string, int, Task<AiChannelTimeseries>> LoadClient
    {
        get => _loadClient;
        set => _loadClient = value;
    }

    public AiGatewayChannelTimeseriesViewModel(string channelId)
    {
        // The chart starts with a plain category axis and default value axis. The first
        // ApplySnapshot replaces both.
        _loadClient = AiGatewayAdminClient.GetChannelTimeseriesAsync;
        _channelId = channelId;
        _series = new ObservableCollection<ISeries>();
        _xAxes = new ObservableCollection<Axis>
        {
            new Axis
            {
                // Transparent paints keep separators and tick marks invisible, leaving only the
                // labels.
                SeparatorsPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColors.Transparent),
                TicksPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColors.Transparent),
                TextSize = 10
            }
        };
        _yAxes = new[] { AiGatewayOverviewUsageSummaryViewModel.CreateValueAxis() };
        _legendItems = new ObservableCollection<TimeseriesLegendItem>();
        _range = DefaultRange;
        _bucketStarts = new List<string>();
        _keptEntities = new List<(int Slot, string DisplayName, double[] Values)>();
        _hoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
    }

    /// <summary>The channel this chart is bound to.</summary>
    public string ChannelId => _channelId;

    /// <summary>True when the ready chart is plotted in tokens.</summary>
    public bool ShowTokenMetricNotice =>
        State == TimeseriesState.Ready && Metric == TimeseriesMetric.Tokens;

    public bool IsLoading => State == TimeseriesState.Loading;

    public bool IsFailed => State == TimeseriesState.Failed;

    // A range switch keeps the previous chart up while the new range loads.
    public bool ShowChart => State == TimeseriesState.Ready
                             || (State == TimeseriesState.Loading && HasRenderedData);

    // First load only; a range switch keeps the previous chart up.
    public bool ShowLoadingPlaceholder => State == TimeseriesState.Loading && !HasRenderedData;

    public bool ShowFailure => State == TimeseriesState.Failed;

    public bool ShowEmptyRange => State == TimeseriesState.EmptyRange;

    public bool ShowNoData => State == TimeseriesState.NoData;

    /// <summary>True once a snapshot has been projected onto the chart. Set
    /// only by <see cref="ApplySnapshot"/>.</summary>
    public bool HasRenderedData { get; private set; }

    /// <summary>Bars stay up but stop attracting the eye while a range switch
    /// is in flight; a first load has no bars to fade.</summary>
    public double ChartOpacity => State == TimeseriesState.Loading && HasRenderedData
                                      ? LoadingChartOpacity
                                      : 1.0;

    /// <summary>
    /// More than one legend item shows the legend, and exactly one shows the single-model note
    /// instead. The two are never true together.
    /// </summary>
    public bool HasLegend => State == TimeseriesState.Ready && LegendItems.Count > 1;

    /// <summary>Single-entity ready refinement: one legend swatch adds no
    /// comparison value, so the chart shows a single-model summary instead.</summary>
    public bool ShowSingleModelNote =>
        State == TimeseriesState.Ready && LegendItems.Count == 1;

    /// <summary>"Sonnet 4.6 · $2.47" — the one legend fact the note keeps, so
    /// no information is lost when the swatch row is hidden for one entity.</summary>
    public string SingleModelSummary =>
        LegendItems.Count == 1
            ? $"{LegendItems[0].DisplayName} · {LegendItems[0].AmountDisplay}"
            : string.Empty;

    /// <summary>
    /// True when the loaded states carry totals worth showing. Loading and
    /// failed render an em dash.
    /// </summary>
    private bool HasRenderableTotals =>
        State == TimeseriesState.Ready
        || State == TimeseriesState.EmptyRange
        || State == TimeseriesState.NoData;

    /// <summary>
    /// Requests use the current culture's number format. Tokens go through FormatTokens, which uses
    /// invariant formatting and K/M/B suffixes.
    /// </summary>
    public string? TotalRequestsDisplay => HasRenderableTotals
        ? TotalRequests.ToString(CultureInfo.CurrentCulture)
        : AiGatewayLedger.EmDash;

    public string? TotalTokensDisplay => HasRenderableTotals
        ? FormatTokens(TotalTokens)
        : AiGatewayLedger.EmDash;

    public string? TotalCostDisplay => HasRenderableTotals
        ? AiGatewayLedger.FormatAmount(TotalCost)
        : AiGatewayLedger.EmDash;

    public bool IsRange24h => Range == Range24h;

    public bool IsRange7d => Range == Range7d;

    public bool IsRange30d => Range == Range30d;

    [RelayCommand]
    private async Task SelectRangeAsync(string? range)
    {
        // Blank input and the range already selected are ignored, so this command never reloads
        // the current range; RetryAsync does that.
        if (string.IsNullOrWhiteSpace(range) || range == Range)
        {
            return;
        }
        Range = range;
        await LoadAsync();
    }

    [RelayCommand]
    private Task RetryAsync() => LoadAsync();

    /// <summary>
    /// Loads the current range unless a load is in flight or that range is
    /// already loaded.
    /// </summary>
    public async Task EnsureLoadedAsync()
    {
        // Guards repeated view activation from starting duplicate fetches.
        if (_loadInFlight || _lastLoadedRange == Range)
        {
            return;
        }
        await LoadAsync();
    }

    /// <summary>
    /// Fetches and projects the current <see cref="Range"/>. Failure enters
    /// <see cref="TimeseriesState.Failed"/>, never an empty chart, so a
    /// transport error is not confused with genuine no telemetry.
    /// </summary>
    public async Task LoadAsync()
    {
        // The token is captured before the await, so a range switch during the fetch makes this
        // load stale.
        var loadToken = ++_loadToken;
        _loadInFlight = true;
        var requestedRange = Range;
        State = TimeseriesState.Loading;
        LoadError = null;
        // Clears any pin and bubble, because their bucket indexes refer to the data being
        // replaced.
        ResetHoverState();
        // These depend on HasRenderedData as well as State, and the State notification list does
        // not include ChartOpacity, so both are raised explicitly.
        OnPropertyChanged(nameof(ShowLoadingPlaceholder));
        OnPropertyChanged(nameof(ChartOpacity));
        try
        {
            var snapshot = await _loadClient(
                _channelId, requestedRange,
                AiGatewayAdminClient.LocalUtcOffsetMinutes());
            // For example, switching 7d to 24h and then to 30d before either returns leaves token
            // 3 current. The 24h result, carrying token 2, is dropped here.
            if (loadToken != _loadToken)
            {
                return; // A newer load superseded this one.
            }

            ApplySnapshot(snapshot);
            _lastLoadedRange = requestedRange;
            LoadError = null;
        }
        catch (Exception exception)
        {
            // A superseded failure is neither shown nor logged; the newer load owns the state.
            if (loadToken != _loadToken)
            {
                return;
            }
            State = TimeseriesState.Failed;
            // Sub-page-silent admin errors produce an empty message and fall through to the
            // generic failed-to-load text, as does any blank translation.
            var loadMessage = exception is AiGatewayAdminException { IsSilentForSubPage: true }
                ? string.Empty
                : LanguageManager.GetTranslatedText(
                    AiGatewayUiSafety.AdminErrorKey(exception));
            LoadError = string.IsNullOrWhiteSpace(loadMessage)
                ? LanguageManager.GetTranslatedText("common.error.failedToLoad")
                : loadMessage;
            // Only the exception type name is logged, not its message.
            DebugLog.Log(
                $"[Timeseries] load failed channelId={ChannelId} range={requestedRange} error={exception.GetType().Name}");
        }
        finally
        {
            // A superseded load leaves the in-flight flag to the load that
            // replaced it.
            if (loadToken == _loadToken)
            {
                _loadInFlight = false;
            }
            // Raised after both success and failure, since State changes alone do not cover these
            // two.
            OnPropertyChanged(nameof(ShowLoadingPlaceholder));
            OnPropertyChanged(nameof(ChartOpacity));
        }
    }

    private void ApplySnapshot(AiChannelTimeseries? snapshot)
    {
        // A null snapshot is projected as empty lists and ends in EmptyRange.
        var buckets = snapshot?.Buckets ?? new List<AiTimeseriesBucket>();
        var allSeries = snapshot?.Series ?? new List<AiTimeseriesSeries>();
        var isDarkTheme = TimeseriesPalette.IsDarkTheme;

        // Cost unless the range carries tokens but no cost.
        var metric = buckets.Sum(b => b.TotalCost) > 0
                     || buckets.Sum(b => b.TotalTokens) <= 0
            ? TimeseriesMetric.Cost
            : TimeseriesMetric.Tokens;
        // For example, zero total cost with 5,000 tokens selects Tokens. Zero cost with zero
        // tokens selects Cost, as does any positive cost.
        Metric = metric;

        // Series with a null or empty model are dropped. The rest are sorted by slot, which fixes
        // the legend order and the stacking order.
        var keptSeries = allSeries
            .Where(series => !string.IsNullOrEmpty(series.Model))
            .OrderBy(series => series.Slot)
            .ToList();

        // One value array per kept entity, aligned index-for-index with the
        // buckets. A segment from an unlisted model folds into the Other
        // entity, which is appended when the snapshot lists none.
        var valueArrays = keptSeries.Select(_ => new double[buckets.Count]).ToList();
        // Maps a model name to its index in keptSeries. A model listed twice maps to its later
        // position.
        var slotIndex = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < keptSeries.Count; i++)
        {
            slotIndex[keptSeries[i].Model] = i;
        }
        // Index of a series the server already named Other, or -1 when it listed none.
        var otherIndex = keptSeries.FindIndex(series =>
            series.Model == AiGatewayOverviewUsageSummaryViewModel.OtherEntityKey);
        var unregisteredSegments = 0;
        for (var index = 0; index < buckets.Count; index++)
        {
            foreach (var segment in buckets[index].Segments)
            {
                // A segment whose model is not listed is added into the Other entity. The first
                // such segment creates Other with slot 0 at the end of keptSeries, and registers
                // it so later lookups find it.
                if (!slotIndex.TryGetValue(segment.Model, out var entityIndex))
                {
                    if (otherIndex < 0)
                    {
                        keptSeries.Add(new AiTimeseriesSeries
                        {
                            Model = AiGatewayOverviewUsageSummaryViewModel.OtherEntityKey,
                            Slot = 0
                        });
                        valueArrays.Add(new double[buckets.Count]);
                        otherIndex = keptSeries.Count - 1;
                        slotIndex[AiGatewayOverviewUsageSummaryViewModel.OtherEntityKey] = otherIndex;
                    }
                    entityIndex = otherIndex;
                    unregisteredSegments++;
                }
                // Only the chosen metric feeds the bars. For example, in Tokens mode segments of
                // 300 and 200 tokens in one bucket give that entity 500 there.
                valueArrays[entityIndex][index] += metric == TimeseriesMetric.Tokens
                    ? segment.Tokens
                    : segment.Cost;
            }
        }
        // Logged once per apply with the count, not per segment.
        if (unregisteredSegments > 0)
        {
            DebugLog.Log(
                $"[Timeseries] channelId={ChannelId} unregisteredSegments={unregisteredSegments} foldedIntoOther");
        }

        // Legend on entities with a nonzero total on this view's metric.
        var entityTotals = new Dictionary<string, (double Cost, long Tokens, long Requests)>(
            StringComparer.Ordinal);
        // This pass sums cost, tokens and requests whatever the metric, for the legend. Unlisted
        // models land under Other, which the first pass has already registered whenever one
        // exists.
        foreach (var bucket in buckets)
        {
            foreach (var segment in bucket.Segments)
            {
                var model = slotIndex.ContainsKey(segment.Model)
                    ? segment.Model
                    : AiGatewayOverviewUsageSummaryViewModel.OtherEntityKey;
                (double Cost, long Tokens, long Requests) current = entityTotals.TryGetValue(model, out var stored)
                    ? stored
                    : (0d, 0L, 0L);
                entityTotals[model] = (
                    current.Cost + segment.Cost,
                    current.Tokens + segment.Tokens,
                    current.Requests + segment.RequestCount);
            }
        }

        var kept = new List<(string Model, int Slot, double[] Values, TimeseriesLegendItem Legend)>();
        // An entity stays only if it has segments and a positive total on the current metric. For
        // example, a listed model with no segments is dropped, as is one with tokens but zero cost
        // in Cost mode.
        for (var i = 0; i < keptSeries.Count; i++)
        {
            var model = keptSeries[i].Model;
            if (!entityTotals.TryGetValue(model, out var totals))
            {
                continue;
            }
            var metricTotal = metric == TimeseriesMetric.Tokens
                ? (double)totals.Tokens
                : totals.Cost;
            if (metricTotal <= 0)
            {
                continue;
            }
            // Amount always carries cost, even in Tokens mode. The swatch color comes from the
            // slot, so a model keeps its color across loads when its slot is unchanged.
            kept.Add((model, keptSeries[i].Slot, valueArrays[i], new TimeseriesLegendItem
            {
                Model = model,
                IsOther = model == AiGatewayOverviewUsageSummaryViewModel.OtherEntityKey,
                Amount = totals.Cost,
                Tokens = totals.Tokens,
                Requests = totals.Requests,
                Metric = metric,
                ColorBrush = new Avalonia.Media.SolidColorBrush(
                    ToAvaloniaColor(TimeseriesPalette.Resolve(keptSeries[i].Slot, isDarkTheme)))
            }));
        }

        // Series follow kept order, which is ascending slot with an appended Other last. Series
        // and legend therefore line up one-to-one.
        Series = new ObservableCollection<ISeries>(kept.Select(k =>
            new TimeseriesStackedColumnSeries
            {
                Name = k.Legend.DisplayName,
                Slot = k.Slot,
                Values = k.Values,
                Fill = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(
                    TimeseriesPalette.Resolve(k.Slot, isDarkTheme)),
                Stroke = null,
                Rx = 0,
                Ry = 0,
                MaxBarWidth = 24,
                Radius = 4,
                GapPx = 2,
                Auto = true,
            }));
        LegendItems = new ObservableCollection<TimeseriesLegendItem>(kept.Select(k => k.Legend));

        // Bucket Start strings serve as axis labels and as hover bubble headers.
        var labels = buckets.Select(b => b.Start).ToList();
        var chartMax = 0d;
        // The axis maximum is the tallest stacked column. For example, entity A = [1, 4] and B =
        // [2, 1] give column sums 3 and 5, so chartMax is 5.
        for (var i = 0; i < buckets.Count; i++)
        {
            chartMax = Math.Max(chartMax, kept.Sum(k => k.Values[i]));
        }
        XAxes = new ObservableCollection<Axis>
        {
            BuildCategoryAxis(labels, snapshot?.Bucket)
        };
        YAxes = new[]
        {
            AiGatewayOverviewUsageSummaryViewModel.CreateValueAxis(chartMax, metric)
        };
        SetHoverBuckets(labels, kept);

        // Totals come from the bucket totals, so they include usage from entities dropped from the
        // bars.
        TotalRequests = buckets.Sum(b => b.RequestCount);
        TotalTokens = buckets.Sum(b => b.TotalTokens);
        TotalCost = buckets.Sum(b => b.TotalCost);

        // Ready when any entity plots. EmptyRange when no series existed at all, listed or folded
        // into Other. NoData when entities exist but all total zero on the metric.
        var hasData = kept.Count > 0;
        // Set even for empty outcomes, so the next range switch keeps the current chart area and
        // fades it rather than showing the first-load placeholder.
        HasRenderedData = true;
        State = hasData
                    ? TimeseriesState.Ready
            : !hasData && keptSeries.Count == 0
                ? TimeseriesState.EmptyRange
                : TimeseriesState.NoData;
        // Reapplies the current pin to the newly created series objects. Without this they would
        // carry no highlight settings.
        ApplyHighlight();
    }

    /// <summary>Number of buckets in the loaded range.</summary>
    public int BucketCount => _bucketStarts.Count;

    /// <summary>The slot the pointer is pinned to, or null while no hover
    /// target is set.</summary>
    public int? HighlightedSlot =>
        _hoverPending && _hoverTarget is { } target ? target.Slot : null;

    /// <summary>
    /// Stores the labels and the kept entities' slot, name and values for hover lookups until the
    /// next apply.
    /// </summary>
    private void SetHoverBuckets(
        List<string> starts,
        List<(string Model, int Slot, double[] Values, TimeseriesLegendItem Legend)> kept)
    {
        _bucketStarts.Clear();
        _bucketStarts.AddRange(starts);
        _keptEntities.Clear();
        foreach (var entity in kept)
        {
            _keptEntities.Add((entity.Slot, entity.Legend.DisplayName, entity.Values));
        }
    }

    /// <summary>
    /// The entity whose value segment the pointer Y falls inside for a
    /// stacked column, or null when none is hit.
    /// </summary>
    public TimeseriesHoverTarget? NearestEntityAt(int index, double dataY)
    {
        // An index outside the loaded buckets hits nothing.
        if (!TimeseriesHoverMath.InRange(_bucketStarts, index))
        {
            return null;
        }
        // Values are collected in kept order, which matches the stacking order, and the hit test
        // is left to TimeseriesHoverMath.
        var top = new List<(int Slot, double Value)>();
        foreach (var entity in _keptEntities)
        {
            if (TimeseriesHoverMath.InRange(entity.Values, index))
            {
                top.Add((entity.Slot, entity.Values[index]));
            }
        }
        return TimeseriesHoverMath.NearestEntity(dataY, top);
    }

    /// <summary>
    /// Pins the hover to a bucket and target and places the bubble. Returns
    /// true when the pin changed and the chart highlight was refreshed.
    /// </summary>
    public bool SetPointerHover(
        int bucketIndex,
        TimeseriesHoverTarget? target,
        double pointerX,
        double pointerY,
        double panelWidth,
        double panelHeight)
    {
        // The pin changes on the first hover, on a new target, or on a new bucket. Moving within
        // the same segment keeps it.
        var pinChanged = !_hoverPending
                         || _hoverTarget != target
                         || _hoverBucketIndex != bucketIndex;
        _hoverPending = true;
        _hoverTarget = target;
        _hoverBucketIndex = bucketIndex;
        // The bubble is rebuilt and moved on every call because the pointer moved, but the bars
        // are re-highlighted only when the pin changed.
        RebuildHoverBubble(bucketIndex);
        // The row count is passed so placement can account for the bubble's height.
        var (left, top) = AiGatewayOverviewUsageSummaryViewModel.PlaceBubble(
            pointerX, pointerY, panelWidth, panelHeight, HoverBubbleRows.Count);
        HoverBubbleLeft = left;
        HoverBubbleTop = top;
        if (pinChanged)
        {
            ApplyHighlight();
        }
        return pinChanged;
    }

    /// <summary>Pointer left the plot without the fixed bubble taking over.</summary>
    public bool ClearPointerHover()
    {
        // Returns false when nothing was pinned, so callers can skip redraws.
        if (!_hoverPending)
        {
            return false;
        }
        ResetHoverState();
        ApplyHighlight();
        return true;
    }

    private void ResetHoverState()
    {
        _hoverPending = false;
        _hoverTarget = null;
        _hoverBucketIndex = null;
        IsHoverBubbleVisible = false;
        // A new collection rather than Clear, so bindings on HoverBubbleRows see a property
        // change.
        HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
    }

    /// <summary>
    /// Rows lead with the entity under the pointer; the other entities
    /// follow in caption palette order regardless of bar height.
    /// </summary>
    private void RebuildHoverBubble(int? bucketIndex)
    {
        // With no pin or a stale index, the bubble is hidden and emptied instead of showing rows
        // from the wrong bucket.
        if (!_hoverPending || bucketIndex is null ||
            !TimeseriesHoverMath.InRange(_bucketStarts, bucketIndex.Value))
        {
            IsHoverBubbleVisible = false;
            HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
            return;
        }

        // The bucket's start label is passed as the bubble header.
        var name = _bucketStarts[bucketIndex.Value];

        var rows = new List<(int Order, string Text)>();
        foreach (var entity in _keptEntities)
        {
            if (TimeseriesHoverMath.InRange(entity.Values, bucketIndex.Value))
            {
                // Each row carries its slot as the order key, along with the entity name and its
                // value in this bucket.
                rows.Add((entity.Slot, $"{entity.DisplayName} · {FormatHoverValue(entity.Values[bucketIndex.Value])}"));
            }
        }
        // Passes the pointer target's slot, or null, so the focused entity can lead.
        var columnRows = TimeseriesHoverRows.FocusedColumn(name, rows, _hoverTarget?.Slot);
        var isDarkTheme = TimeseriesPalette.IsDarkTheme;
        // Rows without a slot, such as the header, get a transparent dot, so the text stays
        // aligned.
        HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>(
            columnRows.Select(r => new AiGatewayOverviewHoverRow
            {
                Slot = r.Slot,
                Text = r.Text,
                DotBrush = r.Slot is { } slot
                    ? new Avalonia.Media.SolidColorBrush(ToAvaloniaColor(TimeseriesPalette.Resolve(slot, isDarkTheme)))
                    : (Avalonia.Media.IBrush)Avalonia.Media.Brushes.Transparent
            }));
        IsHoverBubbleVisible = true;
    }

    /// <summary>
    /// Token values are truncated to whole tokens before formatting, for example 1,234.9 becomes
    /// 1,234 and shows as "1.2K".
    /// </summary>
    private string FormatHoverValue(double value) =>
        Metric != TimeseriesMetric.Tokens
            ? AiGatewayLedger.FormatAmount(value)
            : FormatTokens((long)value);

    /// <summary>
    /// Pushes the pinned slot, or null, into every stacked column series. Bars are the group
    /// highlighted whenever a slot is pinned.
    /// </summary>
    private void ApplyHighlight()
    {
        var highlightedSlot = HighlightedSlot;
        foreach (var series in Series)
        {
            if (series is TimeseriesStackedColumnSeries column)
            {
                column.HighlightedGroup = highlightedSlot.HasValue
                    ? TimeseriesChartGroup.Bars
                    : (TimeseriesChartGroup?)null;
                column.HighlightedSlot = highlightedSlot;
            }
        }
        OnPropertyChanged(nameof(HighlightedSlot));
    }

    /// <summary>
    /// The equal-width column axis. Labels are thinned to about
    /// <see cref="TargetTickLabels"/> visible ticks.
    /// </summary>
    private static Axis BuildCategoryAxis(List<string> dayKeys, string? bucket)
    {
        // Tick shortening applies only when the snapshot's bucket string equals the Range30d key.
        var compressHour = string.Equals(
            bucket,
            AiGatewayChannelTimeseriesViewModel.Range30d,
            StringComparison.Ordinal);
        // Up to eight buckets label every column. Beyond that the step is rounded up, for example
        // 24 buckets give a step of 3.
        var step = dayKeys.Count <= TargetTickLabels
            ? 1
            : (int)Math.Ceiling(dayKeys.Count / (double)TargetTickLabels);
        // Hour buckets come back as yyyy-MM-ddTHH:mm; the tick keeps the time.
        var ticks = new List<string>(dayKeys.Count);
        for (var i = 0; i < dayKeys.Count; i++)
        {
            // Skipped columns get empty labels, so label indexes stay aligned with the columns.
            if (i % step != 0)
            {
                ticks.Add(string.Empty);
                continue;
            }
            ticks.Add(compressHour ? CompressHourTick(dayKeys[i]) : dayKeys[i]);
        }
        return new Axis
        {
            Labels = ticks,
            SeparatorsPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColors.Transparent),
            TicksPaint = new LiveChartsCore.SkiaSharpView.Painting.SolidColorPaint(SKColors.Transparent),
            TextSize = 10
        };
    }

    /// <summary>A 16-character <c>yyyy-MM-ddTHH:mm</c> key renders as its
    /// time part; anything else renders whole.</summary>
    private static string CompressHourTick(string dayKey) =>
        dayKey.Length != 16 || dayKey[10] != 'T' ? dayKey : dayKey.Substring(11);

    /// <summary>
    /// Thresholds are checked from largest down, with one optional decimal. For example, 1,234,567
    /// becomes "1.2M", and 999,999 becomes 999.999 K, which rounds to "1000K". Negative values show
    /// an em dash.
    /// </summary>
    public static string FormatTokens(long value)
    {
        if (value < 0)
        {
            return AiGatewayLedger.EmDash;
        }
        if (value >= 1_000_000_000L)
        {
            return (value / 1e9).ToString("0.#", CultureInfo.InvariantCulture) + "B";
        }
        if (value >= 1_000_000L)
        {
            return (value / 1e6).ToString("0.#", CultureInfo.InvariantCulture) + "M";
        }
        if (value >= 1_000L)
        {
            return (value / 1e3).ToString("0.#", CultureInfo.InvariantCulture) + "K";
        }
        return value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Alpha is dropped, so every brush built from the palette is fully opaque.
    /// </summary>
    private static Avalonia.Media.Color ToAvaloniaColor(SKColor color) =>
        Avalonia.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
}
