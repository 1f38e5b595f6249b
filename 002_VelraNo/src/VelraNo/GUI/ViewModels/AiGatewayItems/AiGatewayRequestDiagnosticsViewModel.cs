using Avalonia;
#nullable enable

using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Platform;
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Indentation;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.Search;
using AvaloniaEdit.Utils;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.ConfigItems.Actions;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// View model for the AI Gateway request diagnostics panel — a paginated,
/// filterable list of redacted request records previously written to the
/// shared SQLite store. Lives on the Dashboard alongside KPIs and trends.
/// </summary>
public partial class AiGatewayRequestDiagnosticsViewModel : ViewModelBase
{
    /// <summary>Whether the request-detail overlay is currently visible.</summary>
    [ObservableProperty]
    public partial bool IsShowingDetail { get; set; }
    /// <summary>Whether a fetch is currently in flight.</summary>
    [ObservableProperty]
    public partial bool IsLoading { get; set; }

    /// <summary>Error from the last fetch attempt; null/empty when healthy.</summary>
    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    /// <summary>Status line — counts and any partial-error summary.</summary>
    [ObservableProperty]
    public partial string? StatusMessage { get; set; }

    /// <summary>Total number of requests recorded (lifetime).</summary>
    [ObservableProperty]
    public partial long TotalRequests { get; set; }

    /// <summary>Total number of successful requests recorded (lifetime).</summary>
    [ObservableProperty]
    public partial long SucceededRequests { get; set; }

    /// <summary>Total number of failed requests recorded (lifetime).</summary>
    [ObservableProperty]
    public partial long FailedRequests { get; set; }

    /// <summary>Total number of requests rescued by a fallback target / retry.</summary>
    [ObservableProperty]
    public partial long RescuedByFallback { get; set; }

    /// <summary>RequestOutcomeFilter combo index (0 = 全部 / 1 = 成功 / 2 = 失败 / 3 = 已兜底).</summary>
    [ObservableProperty]
    public partial int RequestOutcomeFilterIndex { get; set; }

    /// <summary>ErrorClassFilter combo index.</summary>
    [ObservableProperty]
    public partial int ErrorFilterIndex { get; set; }

    /// <summary>RouteModeFilter combo index (auto / failover / loadBalance / fixed).</summary>
    [ObservableProperty]
    public partial int RouteModeFilterIndex { get; set; }

    /// <summary>TimeRangeFilter combo index (一小时 / 二十四小时 / 七天 / 三十天).</summary>
    [ObservableProperty]
    public partial int TimeRangeIndex { get; set; }

    /// <summary>Filter by model name (exact); empty disables the filter.</summary>
    [ObservableProperty]
    public partial string? ModelFilter { get; set; }

    /// <summary>
    /// Whether the inline diagnostics panel should expand the advanced
    /// filters (status code, error class, latency range, text search).
    /// Collapsed by default to keep the common time-range / outcome /
    /// model row tight.
    /// </summary>
    [ObservableProperty]
    public partial bool ShowAdvancedFilters { get; set; }

    /// <summary>
    /// Filter by client kind: "claude" or "codex". Empty disables.
    /// Backed by the persisted <c>client_kind</c> column.
    /// </summary>
    [ObservableProperty]
    public partial string? ClientKindFilter { get; set; }

    /// <summary>Filter by inbound access token id; backed by persisted <c>token_id</c>.</summary>
    [ObservableProperty]
    public partial string? TokenIdFilter { get; set; }

    /// <summary>Filter by final selected channel id.</summary>
    [ObservableProperty]
    public partial string? ChannelIdFilter { get; set; }

    /// <summary>Request path/protocol filter: "", "/v1/messages", or "/v1/responses".</summary>
    [ObservableProperty]
    public partial int RequestTypeFilterIndex { get; set; }

    /// <summary>Whether no request log row is loaded on the current page.</summary>
    public bool IsEmpty => Requests.Count == 0;

    /// <summary>Whether at least one non-empty request log row is loaded on the current page.</summary>
    public bool HasRequests => Requests.Count > 0;

    /// <summary>Diagnostics rows for the current page.</summary>
    public ObservableCollection<AiRequestDiagnosticItemViewModel> Requests { get; }

    /// <summary>Open the local request-instructions log from a redacted row.</summary>
    public IAsyncRelayCommand<AiRequestDiagnosticItemViewModel?> OpenRequestCommand { get; }

    /// <summary>Reload the current page from the shared SQLite store.</summary>
    public IAsyncRelayCommand RefreshCommand { get; }

    /// <summary>Apply the current filter dropdown values to the next page load.</summary>
    public IAsyncRelayCommand ApplyFiltersCommand { get; }

    /// <summary>Reset all filter dropdowns to their default values and reload.</summary>
    public IAsyncRelayCommand ResetFiltersCommand { get; }

    /// <summary>
    /// Feedback text for the last user action. Both HasActionMessage and ActionMessageBrush are
    /// derived from it, so they change whenever it does.
    /// </summary>
    [ObservableProperty]
    public partial string? ActionMessage { get; set; }

    /// <summary>
    /// A whitespace-only message counts as no message, so blank text hides the area exactly as null
    /// does.
    /// </summary>
    public bool HasActionMessage => !string.IsNullOrWhiteSpace(ActionMessage);

    /// <summary>
    /// Needs both a suggested action and non-blank text. An action whose text is empty or
    /// whitespace still reports false here, so the explanation line stays hidden while the action
    /// itself remains available.
    /// </summary>
    public bool HasSuggestedActionExplanation => HasSuggestedAction && !string.IsNullOrWhiteSpace(SuggestedActionText);

    /// <summary>
    /// Get-only, so it is fixed once the instance is built and cannot be toggled later by bindings
    /// or commands.
    /// </summary>
    public bool HasSuggestedAction { get; }

    /// <summary>
    /// Get-only like HasSuggestedAction. The command instance never changes after construction, so
    /// bindings to it never need re-evaluating.
    /// </summary>
    public IAsyncRelayCommand RunSuggestedActionCommand { get; }

    /// <summary>
    /// Declared non-nullable, yet HasSuggestedActionExplanation still tests it for blank. An empty
    /// string is treated as "no explanation", not as a displayable value.
    /// </summary>
    public string SuggestedActionText { get; }

    /// <summary>
    /// The colour depends only on an ordinal substring match for the failure keyword 失败. Any
    /// message containing it is red (E74C3C), and everything else is green (69B34C), including null
    /// and unrelated text. These are the same red and green the item view models use. Each read
    /// allocates a new brush.
    /// </summary>
    public IBrush ActionMessageBrush => ActionMessage?.Contains("失败", StringComparison.Ordinal) == true
        ? new SolidColorBrush(Color.FromRgb(0xE7, 0x4C, 0x3C))
        : new SolidColorBrush(Color.FromRgb(0x69, 0xB3, 0x4C));
}
