/*
 * Loads usage for the selected range as two time series fetched in parallel through
 * LoadAsyncDelegate, one grouped by channel and one by model, and turns them into chart series,
 * legends, axes and totals. AdaptToShareData does the rendering and also fills slot-keyed lookup
 * tables. The view's hover calls later read those tables: NearestEntityAt resolves a pointer to an
 * entity, SetPointerHover builds and places the bubble, and the legend calls set a spotlight.
 * NotifyHighlightChanged pushes whichever highlight wins onto the series objects. A generation
 * counter makes sure that only the newest load writes the card state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Painting;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views.AiGatewayItems;
using SkiaSharp;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// ViewModel for the "Usage Summary" card on the AI Gateway Overview page. Usage for the
    /// selected range is loaded twice in parallel — grouped by channel and grouped by model —
    /// and rendered as one chart: per-model stacked columns plus one line per channel, both
    /// showing cost (or tokens when the range has tokens but no cost). Hovering a bucket shows
    /// a bubble listing the values of that bucket.
    /// </summary>
    public partial class AiGatewayOverviewUsageSummaryViewModel : ObservableObject
    {
        /// <summary>
        /// Range keys are sent unchanged as the first loader argument and matched ordinally by the
        /// IsRange flags. DefaultRange equals the initial value of the range field.
        /// </summary>
        public const string Range24h = "24h";
        public const string Range7d = "7d";
        public const string Range30d = "30d";
        public const string RangeMtd = "mtd";
        public const string Range90d = "90d";
        public const string DefaultRange = Range7d;

        /// <summary>Grouping keys passed to the usage time-series request.</summary>
        public const string GroupByChannel = "channel";
        public const string GroupByModel = "model";

        /// <summary>
        /// Upper bound on the visible X labels. CreateXAxis derives a label step from it and blanks
        /// the others.
        /// </summary>
        private const int MaxXAxisLabels = 8;
        /// <summary>
        /// Passed to each column series as MaxBarWidth.
        /// </summary>
        private const int BarMaxWidth = 24;
        /// <summary>
        /// Line markers are size 6 only when the range has at most this many buckets. For example,
        /// 31 buckets get markers and 32 get none.
        /// </summary>
        private const int LineMarkerBucketLimit = 31;
        /// <summary>
        /// Opacity applied by ChartOpacity to the previous chart while a reload is in flight.
        /// </summary>
        private const double ChartLoadingOpacity = 0.55;
        /// <summary>
        /// Model key of the series that collects segments whose model is not listed. Its legend
        /// title is left empty.
        /// </summary>
        private const string OtherModelKey = "[other]";
        /// <summary>
        /// Same string as OtherModelKey, exposed internally under a second name.
        /// </summary>
        internal const string OtherEntityKey = OtherModelKey;
        /// <summary>
        /// Compared with the model dataset's Bucket value to decide whether X labels are cut to the
        /// time of day.
        /// </summary>
        private const string HourBucket = "hour";
        /// <summary>
        /// Source and category attached to every DebugLog call in this class.
        /// </summary>
        private const string LogSource = "AiGatewayOverviewUsageSummaryViewModel";
        private const string LogCategory = "AiGateway";

        // Hover-bubble geometry used by PlaceBubble. The bubble is bounded to the chart panel.
        public const double HoverBubbleWidth = 200;
        public const double HoverBubbleRowHeight = 18;
        /// <summary>
        /// Bubble height is chrome plus one row height per row. For example, 3 rows give 14 + 3 ×
        /// 18 = 68.
        /// </summary>
        public const double HoverBubbleChromeHeight = 14;
        public const double HoverBubblePointerGap = 12;

        /// <summary>
        /// State drives the card flags and the total displays. The attributes re-raise each listed
        /// derived property whenever State changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsLoading))]
        [NotifyPropertyChangedFor(nameof(IsFailed))]
        [NotifyPropertyChangedFor(nameof(ShowChart))]
        [NotifyPropertyChangedFor(nameof(ShowLoadingPlaceholder))]
        [NotifyPropertyChangedFor(nameof(ShowFailure))]
        [NotifyPropertyChangedFor(nameof(ShowEmptyRange))]
        [NotifyPropertyChangedFor(nameof(ShowNoData))]
        [NotifyPropertyChangedFor(nameof(ShowTokenMetricNotice))]
        [NotifyPropertyChangedFor(nameof(HasChannelLegend))]
        [NotifyPropertyChangedFor(nameof(HasModelLegend))]
        [NotifyPropertyChangedFor(nameof(TotalRequestsDisplay))]
        [NotifyPropertyChangedFor(nameof(TotalTokensDisplay))]
        [NotifyPropertyChangedFor(nameof(TotalCostDisplay))]
        private TimeseriesState state = TimeseriesState.Loading;

        /// <summary>Which metric the chart shows: cost, or tokens when the range has tokens but no cost.</summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ShowTokenMetricNotice))]
        private TimeseriesMetric metric = TimeseriesMetric.Cost;

        /// <summary>
        /// Assigned only at the end of AdaptToShareData and never cleared afterwards. Once a render
        /// has happened, later loads show the dimmed chart instead of the skeleton.
        /// </summary>
        private bool hasRenderedData;

        /// <summary>
        /// Cleared when a load starts. On failure it holds a translated message, falling back to
        /// the "common.error" text when the message is blank.
        /// </summary>
        [ObservableProperty]
        private string? loadError;

        /// <summary>
        /// Loader for one grouped usage time series: <c>(range, group, utcOffsetMinutes)</c>.
        /// Replaceable so the card can be driven without the gateway.
        /// </summary>
        internal Func<string, string, int, Task<AiChannelTimeseries>> LoadAsyncDelegate { get; set; } =
            (range, group, offset) => AiGatewayAdminClient.GetUsageTimeseriesAsync(range, offset, group, null);

        // ---- Lookups kept after a render for hover hit-testing and the hover bubble ----
        private readonly List<string> _bucketStarts = new();
        /// <summary>
        /// Display name of each rendered model column, keyed by palette slot. Read by
        /// FormatShareRow for bubble rows.
        /// </summary>
        private readonly Dictionary<int, string> _shareModelNames = new();
        /// <summary>
        /// Display name of each rendered channel line, keyed by slot.
        /// </summary>
        private readonly Dictionary<int, string> _shareChannelNames = new();
        /// <summary>
        /// Snapshot of each model column's per-bucket values, keyed by slot. Used for hit-testing
        /// and bubble rows.
        /// </summary>
        private readonly Dictionary<int, double[]> _shareModelValues = new();
        /// <summary>
        /// Snapshot of each channel line's per-bucket values, keyed by slot.
        /// </summary>
        private readonly Dictionary<int, double[]> _shareChannelValues = new();

        /// <summary>
        /// Setting Range alone does not reload. SelectRangeAsync and LoadAsync are what fetch data
        /// for it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsRange24h))]
        [NotifyPropertyChangedFor(nameof(IsRange7d))]
        [NotifyPropertyChangedFor(nameof(IsRange30d))]
        [NotifyPropertyChangedFor(nameof(IsRangeMtd))]
        [NotifyPropertyChangedFor(nameof(IsRange90d))]
        private string range = Range7d;

        /// <summary>
        /// The comparison is ordinal, so only the exact lowercase keys match. A value like "7D"
        /// would leave every flag false.
        /// </summary>
        public bool IsRange24h => string.Equals(Range, Range24h, StringComparison.Ordinal);
        public bool IsRange7d => string.Equals(Range, Range7d, StringComparison.Ordinal);
        public bool IsRange30d => string.Equals(Range, Range30d, StringComparison.Ordinal);
        public bool IsRangeMtd => string.Equals(Range, RangeMtd, StringComparison.Ordinal);
        public bool IsRange90d => string.Equals(Range, Range90d, StringComparison.Ordinal);

        /// <summary>
        /// Switches the range and reloads; a blank or unchanged range is ignored.
        /// </summary>
        [RelayCommand]
        private async Task SelectRangeAsync(string range)
        {
            // Uses ordinal string equality. Clicking the already active range therefore does not
            // start a second identical load.
            if (string.IsNullOrWhiteSpace(range) || range == Range) return;
            // Must be set before LoadAsync, because LoadAsync reads Range when it starts.
            Range = range;
            await LoadAsync();
        }

        /// <summary>
        /// Replaced wholesale on every render rather than edited in place. NotifyHighlightChanged
        /// walks the current instance.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ISeries> chartSeries = new();

        /// <summary>
        /// Starts with a transparent placeholder axis so the chart has an X axis before the first
        /// load finishes.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<Axis> chartXAxes = new() { CreateEmptyXAxis() };

        /// <summary>
        /// Initial Y axis built as a cost axis with a data maximum of 0.
        /// </summary>
        [ObservableProperty]
        private Axis[] chartYAxes = new[] { DefaultYAxis() };

        /// <summary>
        /// Rebuilt from the model dimension's legend list on each render. HasModelLegend also
        /// requires ShowChart.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasModelLegend))]
        private ObservableCollection<AiGatewayOverviewLegendItem> modelLegend = new();

        /// <summary>
        /// Rebuilt from the channel dimension's legend list on each render.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasChannelLegend))]
        private ObservableCollection<AiGatewayOverviewLegendItem> channelLegend = new();

        /// <summary>
        /// Set true only by BuildHoverBubble. It is cleared by ClearPointerHover, HideHoverBubble,
        /// and BuildHoverBubble's invalid-index path.
        /// </summary>
        [ObservableProperty]
        private bool isHoverBubbleVisible;

        /// <summary>
        /// Replaced with a new collection each time, never edited in place.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<AiGatewayOverviewHoverRow> hoverBubbleRows = new();

        /// <summary>
        /// Panel coordinates produced by PlaceBubble, so they are already clamped inside the panel.
        /// </summary>
        [ObservableProperty]
        private double hoverBubbleLeft;

        [ObservableProperty]
        private double hoverBubbleTop;

        /// <summary>
        /// True while the pointer is over a bucket. hoverTarget can still be null then, meaning the
        /// pointer is over a bucket but not over an entity.
        /// </summary>
        private bool hasHover;
        private TimeseriesHoverTarget? hoverTarget;
        /// <summary>
        /// Legend spotlight, kept separately from the pointer. The Highlighted properties prefer
        /// the pointer target and fall back to this one.
        /// </summary>
        private TimeseriesHoverTarget? activeLegendTarget;

        /// <summary>
        /// Total requests, summed in AdaptToShareData from the channel-grouped buckets only.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TotalRequestsDisplay))]
        private long totalRequests;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TotalTokensDisplay))]
        private long totalTokens;

        /// <summary>
        /// Summed from the channel-grouped buckets only. It is also the sum that decides whether
        /// the chart uses cost.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TotalCostDisplay))]
        private double totalCost;

        // Render generation: a newer LoadAsync supersedes an in-flight one, so only the newest
        // finishing load may write state.
        private int _loadGeneration;

        /// <summary>True once a load finished without failing — only then are the totals meaningful;
        /// otherwise the card's value rows show the "—" placeholder.</summary>
        private bool HasRenderedDataForTotals =>
            State is TimeseriesState.Ready or TimeseriesState.NoData or TimeseriesState.EmptyRange;

        /// <summary>
        /// While loading or failed, every total shows "—", even if a previous render has totals.
        /// Otherwise "N0" in the current culture gives grouped digits, for example 12345 becomes
        /// "12,345" in an en-US culture.
        /// </summary>
        public string TotalRequestsDisplay => HasRenderedDataForTotals
            ? TotalRequests.ToString("N0", CultureInfo.CurrentCulture)
            : "—";

        public string TotalTokensDisplay => HasRenderedDataForTotals
            ? AiGatewayChannelTimeseriesViewModel.FormatTokens(TotalTokens)
            : "—";

        public string TotalCostDisplay => HasRenderedDataForTotals
            ? AiGatewayLedger.FormatAmount(TotalCost)
            : "—";

        /// <summary>
        /// The notice appears only when data rendered and AdaptToShareData chose tokens because the
        /// cost sum was not positive.
        /// </summary>
        public bool ShowTokenMetricNotice => State == TimeseriesState.Ready && Metric == TimeseriesMetric.Tokens;

        // Card-state flags.
        public bool IsLoading => State == TimeseriesState.Loading;
        /// <summary>
        /// Same condition as ShowFailure. Both read the Failed state.
        /// </summary>
        public bool IsFailed => State == TimeseriesState.Failed;
        // A refresh after real data keeps the chart mounted (dimmed) instead of swapping back to
        // the empty loading skeleton.
        public bool ShowChart => State == TimeseriesState.Ready
                              || (State == TimeseriesState.Loading && HasRenderedData);
        /// <summary>
        /// The skeleton appears only for a load that runs before any render. After that, ShowChart
        /// covers the Loading state instead.
        /// </summary>
        public bool ShowLoadingPlaceholder => State == TimeseriesState.Loading && !HasRenderedData;
        public bool ShowFailure => State == TimeseriesState.Failed;
        /// <summary>
        /// EmptyRange means series were listed but every one totalled zero for the metric. NoData
        /// means neither dataset listed a named series.
        /// </summary>
        public bool ShowEmptyRange => State == TimeseriesState.EmptyRange;
        public bool ShowNoData => State == TimeseriesState.NoData;

        /// <summary>False until the first successful render.</summary>
        public bool HasRenderedData => hasRenderedData;

        // The last rendered chart is dimmed while a reload is in flight.
        public double ChartOpacity => State == TimeseriesState.Loading && HasRenderedData
            ? ChartLoadingOpacity
            : 1;

        /// <summary>
        /// Hidden whenever the chart is hidden, even when the legend collection still holds items.
        /// </summary>
        public bool HasModelLegend => ShowChart && ModelLegend.Count > 0;
        public bool HasChannelLegend => ShowChart && ChannelLegend.Count > 0;

        /// <summary>Highlighted column slot: the hovered column first, otherwise the legend entry.</summary>
        public int? HighlightedBarSlot =>
            hasHover && hoverTarget is { Group: TimeseriesChartGroup.Bars } columnTarget
            ? columnTarget.Slot
            : activeLegendTarget is { Group: TimeseriesChartGroup.Bars } legendBarTarget
                ? legendBarTarget.Slot
                : default(int?);

        /// <summary>
        /// Resolved independently of the bar slot. For example, with the pointer on column slot 2
        /// and the legend on line slot 5, HighlightedBarSlot is 2, HighlightedLineSlot is 5 and
        /// HighlightedGroup is Bars.
        /// </summary>
        public int? HighlightedLineSlot =>
            hasHover && hoverTarget is { Group: TimeseriesChartGroup.Lines } lineTarget
            ? lineTarget.Slot
            : activeLegendTarget is { Group: TimeseriesChartGroup.Lines } legendLineTarget
                ? legendLineTarget.Slot
                : default(int?);

        /// <summary>
        /// Uses the pointer target's group when the pointer is on an entity. Otherwise it uses the
        /// legend's group, or null when neither is set.
        /// </summary>
        public TimeseriesChartGroup? HighlightedGroup =>
            hasHover && hoverTarget is { } hovered
            ? hovered.Group
            : activeLegendTarget?.Group;

        /// <summary>
        /// Reloads the current Range; it does not restore the previous one.
        /// </summary>
        [RelayCommand]
        private async Task RetryAsync() => await LoadAsync();

        /// <summary>Loads the channel-grouped and the model-grouped usage series for the current
        /// <see cref="Range"/> in parallel and renders both into the chart.</summary>
        public async Task LoadAsync()
        {
            // Supersede an in-flight render: only the newest finishing LoadAsync may write state.
            int generation = ++_loadGeneration;
            // Captured so the requests and the failure log use the range that was active when this
            // load began.
            string range = Range;
            // Entering Loading switches the totals to "—" and dims the previous chart if one was
            // rendered.
            State = TimeseriesState.Loading;
            LoadError = null;
            // Drops the pointer and legend highlight and empties the bubble, because the hover
            // lookups are about to be replaced.
            HideHoverBubble();
            OnPropertyChanged(nameof(ShowChart));
            OnPropertyChanged(nameof(ShowLoadingPlaceholder));
            try
            {
                // Local timezone offset (minutes east of UTC) rides the request so buckets follow local days.
                int offset = AiGatewayAdminClient.LocalUtcOffsetMinutes();
                // Both requests are started before either is awaited, so they run concurrently.
                // The same UTC offset is passed to both so their buckets line up.
                Task<AiChannelTimeseries> shareDatasetTask = LoadAsyncDelegate(range, GroupByChannel, offset);
                Task<AiChannelTimeseries> modelShareTask = LoadAsyncDelegate(range, GroupByModel, offset);
                // If either request throws, WhenAll rethrows into the catch block and neither
                // result is rendered.
                await Task.WhenAll(shareDatasetTask, modelShareTask);
                // A newer LoadAsync started during the await, so these results are discarded. The
                // finally block then skips its notifications too.
                if (generation != _loadGeneration) return;

                // The tasks have already completed, so these awaits only unwrap their results.
                AiChannelTimeseries shareDataset = await shareDatasetTask;
                AiChannelTimeseries modelShareDataset = await modelShareTask;
                AdaptToShareData(shareDataset, modelShareDataset);
                LoadError = null;
            }
            catch (Exception ex)
            {
                // Stale failures are dropped as well, so they cannot overwrite the state of a
                // newer load.
                if (generation != _loadGeneration) return;
                State = TimeseriesState.Failed;
                // A silent sub-page error yields an empty message. The next line then replaces
                // that with the generic "common.error" text, so the card still shows an error.
                string message = ex is AiGatewayAdminException { IsSilentForSubPage: true } ? string.Empty : LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(ex));
                LoadError = string.IsNullOrWhiteSpace(message) ? LanguageManager.GetTranslatedText("common.error") : message;
                // Only the exception type name is logged, not its message.
                DebugLog.Log(
                    $"[AiGatewayOverviewUsageSummaryViewModel] LoadAsync failed for range={range}: {ex.GetType().Name}",
                    LogSource, LogCategory);
            }
            finally
            {
                // Only the load that still owns the current generation re-raises these flags.
                if (generation == _loadGeneration)
                {
                    OnPropertyChanged(nameof(ShowChart));
                    OnPropertyChanged(nameof(ShowLoadingPlaceholder));
                }
            }
        }

        private void AdaptToShareData(AiChannelTimeseries? shareDataset, AiChannelTimeseries? modelShareDataset)
        {
            // The channel dataset's buckets decide the metric and the totals. A null dataset
            // counts as no buckets.
            List<AiTimeseriesBucket> buckets = shareDataset?.Buckets ?? new List<AiTimeseriesBucket>();
            bool dark = TimeseriesPalette.IsDarkTheme;
            // Cost is used whenever any cost exists, or when there are neither costs nor tokens.
            // Tokens are used only when the cost sum is not positive and the token sum is. For
            // example, costs all 0 and 5000 tokens give Tokens.
            bool hasCost = buckets.Sum(b => b.TotalCost) > 0;
            bool hasTokens = buckets.Sum(b => b.TotalTokens) > 0;
            Metric = hasCost || !hasTokens ? TimeseriesMetric.Cost : TimeseriesMetric.Tokens;

            // Both dimensions use the metric chosen from channel data, so columns and lines share
            // one Y scale.
            SeriesDimension models = CreateModelSeries(modelShareDataset, Metric, dark);
            SeriesDimension channels = CreateChannelSeries(shareDataset, Metric, dark);

            // Model columns are added before channel lines, so columns come first in ChartSeries.
            var series = new List<ISeries>(models.Series.Count + channels.Series.Count);
            series.AddRange(models.Series);
            series.AddRange(channels.Series);
            ChartSeries = new ObservableCollection<ISeries>(series);
            ModelLegend = new ObservableCollection<AiGatewayOverviewLegendItem>(models.Legends);
            ChannelLegend = new ObservableCollection<AiGatewayOverviewLegendItem>(channels.Legends);

            // Bucket labels come from the model dataset, so hover indices refer to model buckets.
            // Channel arrays are bounds-checked on their own wherever they are read.
            _bucketStarts.Clear();
            _bucketStarts.AddRange(models.BucketLabels);
            // Must run after both dimensions are built, because it reads their legends and series.
            StoreHoverLookups(models, channels);

            // The Y axis covers the larger of the tallest column stack and the highest single line
            // point.
            double axisMax = Math.Max(models.AxisMax, channels.AxisMax);
            // The hourly check uses the model dataset's Bucket value.
            ChartXAxes = new ObservableCollection<Axis> { CreateXAxis(_bucketStarts, modelShareDataset?.Bucket) };
            ChartYAxes = new[] { CreateYAxis(axisMax, Metric) };

            TotalRequests = buckets.Sum(b => b.RequestCount);
            TotalTokens = buckets.Sum(b => b.TotalTokens);
            TotalCost = buckets.Sum(b => b.TotalCost);

            hasRenderedData = true;
            // Ready when either dimension rendered a series. NoData when neither dataset listed a
            // named model. EmptyRange when series were listed but all totals for the metric were
            // zero.
            State = models.HasData || channels.HasData
                ? TimeseriesState.Ready
                : models.SourceSeriesCount == 0 && channels.SourceSeriesCount == 0
                    ? TimeseriesState.NoData
                    : TimeseriesState.EmptyRange;
            // Reapplies the highlight onto the new series objects. After HideHoverBubble has run,
            // this clears the highlight.
            NotifyHighlightChanged();
        }

        // ---- Hover selection ----

        public int BucketCount => _bucketStarts.Count;

        /// <summary>
        /// Resolves a data-space Y position at a bucket to the nearest column or line entity.
        /// </summary>
        public TimeseriesHoverTarget? NearestEntityAt(int index, double dataY)
        {
            // An index outside the rendered buckets yields no target.
            if (!IsValidIndex(_bucketStarts, index)) return null;
            var shareSlots = new List<(int Slot, double Value)>();
            // Candidates are collected in ascending slot order, so the candidate order is fixed
            // for TimeseriesHoverMath. Arrays too short for the index are skipped.
            foreach (var (slotKey, values) in _shareModelValues.OrderBy(kv => kv.Key))
            {
                if (IsValidIndex(values, index))
                    shareSlots.Add((slotKey, values[index]));
            }
            var lineSlots = new List<(int Slot, double Value)>();
            foreach (var (slotKey, values) in _shareChannelValues.OrderBy(kv => kv.Key))
            {
                if (IsValidIndex(values, index))
                    lineSlots.Add((slotKey, values[index]));
            }
            return TimeseriesHoverMath.NearestEntity(dataY, shareSlots, lineSlots);
        }

        /// <summary>
        /// Applies a pointer hover at a bucket; returns whether the hovered bucket or entity changed.
        /// </summary>
        public bool SetPointerHover(int bucketIndex, TimeseriesHoverTarget? target,
                                    double pointerX, double pointerY,
                                    double panelWidth, double panelHeight)
        {
            // A change is any of: the pointer newly entering, a different target (compared with
            // !=), or a different bucket index.
            bool changed = !hasHover || hoverTarget != target || _hoverBucketIndex != bucketIndex;
            hasHover = true;
            hoverTarget = target;
            _hoverBucketIndex = bucketIndex;
            // The bubble is rebuilt on every call, not only on change, and the position below uses
            // its fresh row count.
            BuildHoverBubble(bucketIndex);

            var (left, top) = PlaceBubble(pointerX, pointerY, panelWidth,
                panelHeight, HoverBubbleRows.Count);
            HoverBubbleLeft = left;
            HoverBubbleTop = top;

            // Highlight is pushed only on change, so plain pointer movement within one bucket and
            // entity does not touch the series.
            if (changed) NotifyHighlightChanged();
            return changed;
        }

        public bool ClearPointerHover()
        {
            // Returns false when there is no pointer hover, so callers can skip a redraw. The
            // legend spotlight is kept and becomes the highlight.
            if (!hasHover) return false;
            hasHover = false;
            hoverTarget = null;
            _hoverBucketIndex = null;
            IsHoverBubbleVisible = false;
            HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
            NotifyHighlightChanged();
            return true;
        }

        /// <summary>
        /// Legend hover spotlights one entity across all buckets without opening the hover bubble.
        /// </summary>
        public bool SetLegendHover(TimeseriesChartGroup? group, int? slot)
        {
            // Both a group and a slot are required. If either is null, the legend spotlight is
            // cleared.
            TimeseriesHoverTarget? target = group is { } chartGroup && slot is { } sourceSlot
                ? new TimeseriesHoverTarget(chartGroup, sourceSlot)
                : null;
            // Setting the same target again does nothing and reports no change.
            if (activeLegendTarget == target) return false;
            activeLegendTarget = target;
            NotifyHighlightChanged();
            return true;
        }

        public bool ClearLegendHover(TimeseriesChartGroup group, int slot)
        {
            // Clears only when the entry being left is the active one. Leaving an old entry after
            // entering a new one therefore keeps the new spotlight.
            if (activeLegendTarget != new TimeseriesHoverTarget(group, slot)) return false;
            activeLegendTarget = null;
            NotifyHighlightChanged();
            return true;
        }

        /// <summary>
        /// Pushes the current highlight onto the column and line series.
        /// </summary>
        private void NotifyHighlightChanged()
        {
            // The three highlight values are computed once, then applied to every series.
            TimeseriesChartGroup? group = HighlightedGroup;
            int? barSlot = HighlightedBarSlot;
            int? lineSlot = HighlightedLineSlot;
            foreach (var series in ChartSeries)
            {
                switch (series)
                {
                    // Column series get the bar slot and line series get the line slot. Both
                    // receive the same highlighted group.
                    case TimeseriesStackedColumnSeries column:
                        column.HighlightedGroup = group;
                        column.HighlightedSlot = barSlot;
                        break;
                    case TimeseriesLineSeries line:
                        line.HighlightedGroup = group;
                        line.HighlightedSlot = lineSlot;
                        break;
                }
            }

            // Raised explicitly because these properties are computed from plain fields.
            OnPropertyChanged(nameof(HighlightedBarSlot));
            OnPropertyChanged(nameof(HighlightedLineSlot));
            OnPropertyChanged(nameof(HighlightedGroup));
        }

        // ---- Hover bubble ----

        private int? _hoverBucketIndex;

        /// <summary>
        /// Builds the bubble rows for the hovered bucket: a hovered column lists every model in
        /// the bucket, a hovered line lists that channel only.
        /// </summary>
        private void BuildHoverBubble(int? bucketIndex)
        {
            // The bubble is hidden with no rows when there is no hover, no bucket index, or an
            // index past the rendered buckets.
            if (!hasHover || bucketIndex is not { } index || !IsValidIndex(_bucketStarts, index))
            {
                IsHoverBubbleVisible = false;
                HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
                return;
            }
            string label = _bucketStarts[index];    // the X-axis label at the hovered bucket

            TimeseriesHoverTarget? target = hoverTarget;
            List<TimeseriesHoverRow> rows;
            // With no entity under the pointer, the rows come from the label alone with no entity
            // values.
            if (target is not { } focused)
                rows = TimeseriesHoverRows.FocusedColumn(label, Array.Empty<(int, string)>(), default(int?));
            else if (focused.Group == TimeseriesChartGroup.Bars)
                rows = TimeseriesHoverRows.FocusedColumn(label, CollectShareRows(index), focused.Slot);
            else
                rows = TimeseriesHoverRows.FocusedColumn(label, CollectChannelRows(index, focused.Slot), focused.Slot);

            // When a line is hovered, the dots use the line palette; otherwise they use the column
            // palette. This matches the colors BuildDimension gave the series.
            bool dark = TimeseriesPalette.IsDarkTheme;
            bool lineTarget = target is { Group: TimeseriesChartGroup.Lines };
            // Rows without a slot get a transparent dot.
            HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>(rows.Select(row =>
                new AiGatewayOverviewHoverRow
                {
                    Slot = row.Slot,
                    Text = row.Text,
                    DotBrush = row.Slot is { } slot
                        ? new SolidColorBrush(ToAvaloniaColor(lineTarget
                            ? TimeseriesLinePalette.Resolve(slot, dark)
                            : TimeseriesPalette.Resolve(slot, dark)), 1)
                        : (IBrush)Brushes.Transparent
                }));
            IsHoverBubbleVisible = true;
        }

        // Every model with a value array covering the bucket, ordered by slot.
        private List<(int Slot, string Value)> CollectShareRows(int bucketIndex)
        {
            // Models whose value array does not reach the bucket are left out.
            var collected = new List<(int Slot, string Value)>();
            foreach (var (sourceSlot, values) in _shareModelValues.OrderBy(kv => kv.Key))
            {
                if (!IsValidIndex(values, bucketIndex)) continue;
                collected.Add((sourceSlot, FormatShareRow(_shareModelNames, sourceSlot, values[bucketIndex])));
            }
            return collected;
        }

        // Only the hovered channel line.
        private List<(int Slot, string Value)> CollectChannelRows(int bucketIndex, int slot)
        {
            // Returns an empty list when the slot has no stored line or its array is shorter than
            // the index.
            if (_shareChannelValues.TryGetValue(slot, out double[]? values) && IsValidIndex(values, bucketIndex))
            {
                return new List<(int Slot, string Value)> { (slot, FormatShareRow(_shareChannelNames, slot, values[bucketIndex])) };
            }
            return new List<(int Slot, string Value)>();
        }

        private string FormatShareRow(Dictionary<int, string> names, int sourceSlot, double value)
        {
            // When no name is stored for the slot, it falls back to "series-{slot}". Two spaces
            // separate the name from the value, which is formatted as cost or tokens according to
            // Metric.
            return names.GetValueOrDefault(sourceSlot, $"series-{sourceSlot}") + "  " + FormatLegendValue(value, Metric);
        }

        /// <summary>
        /// Places the bubble beside the pointer, flipping to the other side when it would overflow,
        /// and clamps it to the panel.
        /// </summary>
        public static (double Left, double Top) PlaceBubble(double pointerX, double pointerY, double panelWidth, double panelHeight, int rowCount)
        {
            // At least one row height is reserved, so zero rows still give 14 + 18 = 32.
            double height = HoverBubbleChromeHeight + Math.Max(rowCount, 1) * HoverBubbleRowHeight;
            // For example, with pointerX 700 and panelWidth 800, left is 712. Since 712 + 200 >
            // 800, it flips to 700 − 12 − 200 = 488.
            double left = pointerX + HoverBubblePointerGap;
            if (left + HoverBubbleWidth > panelWidth)
                left = pointerX - HoverBubblePointerGap - HoverBubbleWidth;
            // For example, with pointerY 100, panelHeight 300 and 3 rows, top is 112. Since 112 +
            // 68 ≤ 300, it stays below the pointer.
            double top = pointerY + HoverBubblePointerGap;
            if (top + height > panelHeight)
                top = pointerY - HoverBubblePointerGap - height;
            // The bounds are floored at 0 so Math.Clamp never gets a minimum above its maximum. A
            // panel narrower than the bubble pins left to 0.
            double maxLeft = Math.Max(panelWidth - HoverBubbleWidth, 0);
            double maxTop = Math.Max(panelHeight - height, 0);
            return (Math.Clamp(left, 0, maxLeft), Math.Clamp(top, 0, maxTop));
        }

        private void HideHoverBubble()
        {
            // Unlike ClearPointerHover, this also drops the legend spotlight and does not push the
            // highlight to the series.
            hasHover = false;
            hoverTarget = null;
            activeLegendTarget = null;
            _hoverBucketIndex = null;
            IsHoverBubbleVisible = false;
            HoverBubbleRows = new ObservableCollection<AiGatewayOverviewHoverRow>();
        }

        /// <summary>
        /// Accepts arrays, lists and List&lt;string&gt;, since all of them are IReadOnlyList.
        /// </summary>
        private static bool IsValidIndex<T>(IReadOnlyList<T> items, int index) =>
            index >= 0 && index < items.Count;

        // ---- Series / axis builders ----

        /// <summary>Channel dimension: one line per channel.</summary>
        private static SeriesDimension CreateChannelSeries(AiChannelTimeseries? data, TimeseriesMetric metric, bool dark)
            => BuildDimension(data, metric, dark, bars: false);

        /// <summary>Model dimension: one stacked column series per model.</summary>
        private static SeriesDimension CreateModelSeries(AiChannelTimeseries? data, TimeseriesMetric metric, bool dark)
            => BuildDimension(data, metric, dark, bars: true);

        /// <summary>
        /// Sums each series' per-bucket metric from the bucket segments. Segments whose model is not
        /// among the listed series are folded into the "other" series (created on demand). Series
        /// with a zero total for the metric get neither a legend entry nor a chart series.
        /// </summary>
        private static SeriesDimension BuildDimension(AiChannelTimeseries? data, TimeseriesMetric metric, bool dark, bool bars)
        {
            // A null dataset produces an empty dimension: no series, AxisMax 0, HasData false,
            // SourceSeriesCount 0.
            List<AiTimeseriesBucket> buckets = data?.Buckets ?? new List<AiTimeseriesBucket>();
            List<AiTimeseriesSeries> sourceSeries = data?.Series ?? new List<AiTimeseriesSeries>();
            // Counts every listed series with a model, including ones that later total zero. This
            // count separates NoData from EmptyRange.
            var result = new SeriesDimension
            {
                SourceSeriesCount = sourceSeries.Count(s => !string.IsNullOrEmpty(s.Model))
            };
            // Labels come from each bucket's Start value in dataset order.
            result.BucketLabels.AddRange(buckets.Select(b => b.Start));

            // Series without a model are dropped, and the rest are ordered by slot.
            List<AiTimeseriesSeries> ordered = sourceSeries
                .Where(s => !string.IsNullOrEmpty(s.Model))
                .OrderBy(s => s.Slot)
                .ToList();
            // One zero-filled array per series, each as long as the bucket list.
            List<double[]> values = ordered.Select(_ => new double[buckets.Count]).ToList();
            // If two listed series share a model key, the later index wins and receives all of
            // that model's segments.
            var indexByModel = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < ordered.Count; i++)
                indexByModel[ordered[i].Model] = i;

            // An [other] series listed by the server is reused instead of adding a second one.
            int otherIndex = ordered.FindIndex(s => s.Model == OtherModelKey);
            int unmatched = 0;
            for (int b = 0; b < buckets.Count; b++)
            {
                foreach (AiTimeseriesSegment segment in buckets[b].Segments)
                {
                    if (!indexByModel.TryGetValue(segment.Model, out int seriesIndex))
                    {
                        // The fallback series is created on the first unmatched segment with slot
                        // 0, so it takes slot 0's palette color.
                        if (otherIndex < 0)
                        {
                            ordered.Add(new AiTimeseriesSeries { Model = OtherModelKey, Slot = 0 });
                            values.Add(new double[buckets.Count]);
                            otherIndex = ordered.Count - 1;
                            indexByModel[OtherModelKey] = otherIndex;
                        }
                        seriesIndex = otherIndex;
                        // Counts segments, not buckets.
                        unmatched++;
                    }
                    // Only the chosen metric is summed into the chart values.
                    values[seriesIndex][b] += metric == TimeseriesMetric.Tokens ? segment.Tokens : segment.Cost;
                }
            }
            if (unmatched > 0)
            {
                DebugLog.Log(
                    $"Folded {unmatched} timeseries segment(s) with an unlisted model into the other series.",
                    LogSource, LogCategory);
            }

            // All three totals are accumulated regardless of metric, for the legend entries.
            var totals = new Dictionary<string, (double Cost, long Tokens, long Requests)>(StringComparer.Ordinal);
            foreach (AiTimeseriesBucket bucket in buckets)
            {
                foreach (AiTimeseriesSegment segment in bucket.Segments)
                {
                    // After folding, OtherModelKey is in indexByModel, so unlisted models are
                    // totalled under it.
                    string key = indexByModel.ContainsKey(segment.Model) ? segment.Model : OtherModelKey;
                    // A missing key starts from the default tuple of zeros.
                    var current = totals.TryGetValue(key, out var existing) ? existing : default;
                    totals[key] = (current.Cost + segment.Cost, current.Tokens + segment.Tokens, current.Requests + segment.RequestCount);
                }
            }

            var stackTotals = new double[buckets.Count];
            double lineMax = 0;
            for (int i = 0; i < ordered.Count; i++)
            {
                string model = ordered[i].Model;
                // Series that received no segment are skipped.
                if (!totals.TryGetValue(model, out var total)) continue;
                // Series whose total for the metric is not positive get no legend, no chart series
                // and therefore no hover lookup.
                if ((metric == TimeseriesMetric.Tokens ? total.Tokens : total.Cost) <= 0) continue;

                bool isOther = model == OtherModelKey;
                // The [other] series gets an empty title. Other series use their Name when it is
                // not blank, and the model key otherwise.
                string title = isOther
                    ? string.Empty
                    : !string.IsNullOrWhiteSpace(ordered[i].Name) ? ordered[i].Name : model;
                // Columns stack, so the axis needs the per-bucket sum. Lines need only the highest
                // point. For example, bucket values 3 and 5 give a stack of 8 but a line maximum
                // of 5.
                if (bars)
                {
                    for (int b = 0; b < buckets.Count; b++)
                        stackTotals[b] += values[i][b];
                }
                else
                {
                    foreach (double value in values[i])
                        lineMax = Math.Max(lineMax, value);
                }

                // The slot picks the palette color and is the key that highlight and hover
                // matching use.
                int slot = ordered[i].Slot;
                SKColor color = bars ? TimeseriesPalette.Resolve(slot, dark) : TimeseriesLinePalette.Resolve(slot, dark);
                result.Legends.Add(new AiGatewayOverviewLegendItem
                {
                    Group = bars ? TimeseriesChartGroup.Bars : TimeseriesChartGroup.Lines,
                    Slot = slot,
                    Model = title,
                    IsOther = isOther,
                    Amount = total.Cost,
                    Tokens = total.Tokens,
                    Requests = total.Requests,
                    Metric = metric,
                    ColorBrush = new SolidColorBrush(ToAvaloniaColor(color), 1)
                });
                result.HasData = true;
                result.Series.Add(bars
                    ? PositionedShareBars(title, values[i], slot, color)
                    : ShareAreaSeries(title, values[i], slot, buckets.Count, color));
            }

            // With no buckets, the stacked maximum is 0 rather than calling Max on an empty array.
            result.AxisMax = bars
                ? stackTotals.Length == 0 ? 0 : stackTotals.Max()
                : lineMax;
            return result;
        }

        private static ISeries PositionedShareBars(
            string title,
            double[] values,
            int slot,
            SkiaSharp.SKColor color)
        {
            // Stroke is null, so only the fill is drawn. Rx and Ry are set to 0.
            var series = new TimeseriesStackedColumnSeries
            {
                Name = title,
                Values = values,
                Fill = new SolidColorPaint(color),
                Stroke = null,
                Slot          = slot,
                // Per-model bars stay square.
                Rx = 0,
                Ry = 0,
                MaxBarWidth   = BarMaxWidth,
                Radius        = 4f,
                GapPx         = 2f,
                Auto          = true,
            };
            return series;
        }

        private static ISeries ShareAreaSeries(string title, double[] values, int slot, int bucketCount, SkiaSharp.SKColor color)
        {
            // Fill is null, so only the 2-pixel stroke and its markers are drawn.
            var line = new TimeseriesLineSeries
            {
                Name = title,
                Slot = slot,
                BaseColor = color,
                Values = values,
                Fill = null,
                Stroke = new SolidColorPaint(color, 2) { StrokeJoin = SkiaSharp.SKStrokeJoin.Round },
                GeometryFill = new SolidColorPaint(color),
                GeometryStroke = new SolidColorPaint(color),
                GeometrySize = bucketCount <= LineMarkerBucketLimit ? 6 : 0,
            };
            return line;
        }

        /// <summary>
        /// Records the bucket values and display names of every rendered series, keyed by slot,
        /// for hover hit-testing and the hover bubble.
        /// </summary>
        private void StoreHoverLookups(SeriesDimension models, SeriesDimension channels)
        {
            // Cleared first so slots from an earlier render cannot linger.
            _shareModelNames.Clear();
            _shareChannelNames.Clear();
            _shareModelValues.Clear();
            _shareChannelValues.Clear();

            foreach (AiGatewayOverviewLegendItem legend in models.Legends)
            {
                // If two rendered series share a slot, the name comes from the last such legend.
                // The values come from the first matching series.
                _shareModelNames[legend.Slot] = legend.DisplayName;
                TimeseriesStackedColumnSeries? column = models.Series
                    .OfType<TimeseriesStackedColumnSeries>()
                    .FirstOrDefault(s => s.Slot == legend.Slot);
                // ToArray stores a separate array for later lookups.
                if (column != null && column.Values != null)
                    _shareModelValues[legend.Slot] = column.Values.ToArray();
            }

            foreach (AiGatewayOverviewLegendItem legend in channels.Legends)
            {
                // Channel names and values are filled the same way as the model ones.
                _shareChannelNames[legend.Slot] = legend.DisplayName;
                TimeseriesLineSeries? line = channels.Series
                    .OfType<TimeseriesLineSeries>()
                    .FirstOrDefault(s => s.Slot == legend.Slot);
                if (line != null && line.Values != null)
                    _shareChannelValues[legend.Slot] = line.Values.ToArray();
            }
        }

        /// <summary>Placeholder X axis shown before the first render.</summary>
        private static Axis CreateEmptyXAxis() => new()
        {
            SeparatorsPaint = new SolidColorPaint(SKColors.Transparent),
            TicksPaint = new SolidColorPaint(SKColors.Transparent),
            TextSize = 10,
        };

        /// <summary>
        /// Both CreateValueAxis overloads route to CreateYAxis.
        /// </summary>
        internal static Axis DefaultYAxis() => CreateYAxis(0, TimeseriesMetric.Cost);
        internal static Axis CreateValueAxis() => DefaultYAxis();
        internal static Axis CreateValueAxis(double dataMax, TimeseriesMetric metric) => CreateYAxis(dataMax, metric);

        /// <summary>
        /// Bucket labels thinned to at most eight visible ones; hourly buckets show only the time of day.
        /// </summary>
        private static Axis CreateXAxis(List<string> bucketLabels, string? bucket)
        {
            // Only the exact lowercase bucket value "hour" counts as hourly.
            bool hourly = string.Equals(bucket, HourBucket, StringComparison.Ordinal);
            // For example, 30 labels give a step of ceil(30 / 8) = 4, so indices 0, 4, …, 28 show.
            // 90 labels give a step of 12, so indices 0 to 84 show. Either way, at most 8 labels
            // are visible.
            int step = bucketLabels.Count <= MaxXAxisLabels ? 1 : (int)Math.Ceiling(bucketLabels.Count / (double)MaxXAxisLabels);
            var labels = new List<string>(bucketLabels.Count);
            for (int i = 0; i < bucketLabels.Count; i++)
            {
                // Skipped positions get empty strings, keeping the label list aligned one-to-one
                // with bucket indices.
                if (i % step != 0)
                    labels.Add(string.Empty);
                else
                    labels.Add(hourly ? TimeOfDayLabel(bucketLabels[i]) : bucketLabels[i]);
            }
            return new Axis
            {
                Labels = labels,
                SeparatorsPaint = new SolidColorPaint(SKColors.Transparent),
                TicksPaint = new SolidColorPaint(SKColors.Transparent),
                TextSize = 10,
            };
        }

        // "yyyy-MM-ddTHH:mm" -> "HH:mm"; any other shape is returned unchanged.
        private static string TimeOfDayLabel(string label)
        {
            // The shape check also guarantees that Substring(11) yields exactly five characters.
            if (label.Length != 16 || label[10] != 'T') return label;
            return label.Substring(11);
        }

        /// <summary>
        /// Y axis starting at 0 with a grey grid line per step and a metric-specific labeler.
        /// </summary>
        internal static Axis CreateYAxis(double dataMax, TimeseriesMetric metric)
        {
            // The data maximum is turned into the axis top by TimeseriesChartScale.
            double axisMax = TimeseriesChartScale.AxisMaxFor(dataMax, 140);
            return new Axis
            {
                MinLimit = 0,
                MaxLimit = axisMax > 0 ? axisMax : (double?)null,
                SeparatorsPaint = new SolidColorPaint(new SkiaSharp.SKColor(128, 128, 128)) { StrokeThickness = 1 },
                TicksPaint = new SolidColorPaint(SKColors.Transparent),
                TextSize = 10,
                Labeler = metric == TimeseriesMetric.Tokens
                    ? FormatTokenAxisLabel
                    : (Func<double, string>)FormatCostAxisLabel,
            };
        }

        private static string FormatCostAxisLabel(double value)
        {
            // Uses invariant culture, so the decimal separator is always a dot. For example, 25.6
            // gives "26", 2.5 gives "2.5", 0.256 gives "0.26" and 0.0012 gives "0.0012".
            if (value >= 10) return value.ToString("0", CultureInfo.InvariantCulture);
            if (value >= 1) return value.ToString("0.#", CultureInfo.InvariantCulture);
            if (value >= 0.01) return value.ToString("0.##", CultureInfo.InvariantCulture);
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tick value is truncated to a whole number before formatting.
        /// </summary>
        private static string FormatTokenAxisLabel(double value) =>
            AiGatewayChannelTimeseriesViewModel.FormatTokens((long)value);

        /// <summary>
        /// Any metric other than Tokens is formatted as an amount.
        /// </summary>
        private static string FormatLegendValue(double value, TimeseriesMetric metric) =>
            metric != TimeseriesMetric.Tokens
                ? AiGatewayLedger.FormatAmount(value)
                : AiGatewayChannelTimeseriesViewModel.FormatTokens((long)value);

        /// <summary>
        /// Alpha is dropped, so every brush built from a palette color is opaque.
        /// </summary>
        internal static Color ToAvaloniaColor(SkiaSharp.SKColor color) =>
            Color.FromRgb(color.Red, color.Green, color.Blue);

        /// <summary>Series, legend entries and bucket labels built for one dimension.</summary>
        private sealed class SeriesDimension
        {
            public List<ISeries> Series { get; } = new();
            public List<AiGatewayOverviewLegendItem> Legends { get; } = new();
            public List<string> BucketLabels { get; } = new();
            /// <summary>
            /// For columns, this is the tallest per-bucket stack; for lines, the highest single
            /// value.
            /// </summary>
            public double AxisMax { get; set; }
            /// <summary>
            /// True once at least one series passed the positive-total check.
            /// </summary>
            public bool HasData { get; set; }
            /// <summary>
            /// The number of listed series with a model, used to choose between NoData and
            /// EmptyRange.
            /// </summary>
            public int SourceSeriesCount { get; set; }
        }
    }
}
