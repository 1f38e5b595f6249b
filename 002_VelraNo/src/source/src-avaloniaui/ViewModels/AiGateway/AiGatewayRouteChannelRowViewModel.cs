/*
 * Models one channel row in the routing editor, with helpers that map allowance data and status
 * kinds to translated text and colour brushes. Its commands pass toggle and move requests to owner
 * callbacks, with moves given as a signed offset. Drag reordering turns the target row's rank into
 * that same offset, so buttons and drags share one move path. The projection sets IsFixedMode and
 * OrderRank after construction.
 */
using System.Globalization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayRouteChannelRowViewModel : ObservableObject, IAiGatewayReorderableRouteRow
{
    /// <summary>
    /// Owner callback that applies a selection toggle; the row holds no list of its own.
    /// </summary>
    private readonly Action<AiGatewayRouteChannelRowViewModel> _toggle;
    /// <summary>
    /// Owner callback taking a signed offset: -1 for up, +1 for down, or a rank difference from a
    /// drag.
    /// </summary>
    private readonly Action<AiGatewayRouteChannelRowViewModel, int> _move;

    public string Id { get; }
    public string Name { get; }
    public string ChannelType { get; }

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private string? _roleText;

    [ObservableProperty]
    private bool _showOrderControls;

    [ObservableProperty]
    private bool _canMoveUp;

    [ObservableProperty]
    private bool _canMoveDown;

    public string ProviderIconName { get; }
    public bool IsAvailable { get; }
    /// <summary>
    /// A selected channel stays toggleable after it becomes unavailable, so it can still be
    /// deselected.
    /// </summary>
    public bool CanToggle => IsAvailable || IsSelected;
    public string StatusText { get; }
    public IBrush StatusBrush { get; }
    public IBrush StatusTextBrush { get; }

    public bool HasAllowance { get; }
    public double AllowancePercent { get; }
    public string AllowanceText { get; }
    public bool IsAllowanceLow { get; }
    public bool IsAllowanceKnown { get; }
    /// <summary>
    /// A new brush is built on each read; the unknown state is checked first, so it wins over low.
    /// </summary>
    public IBrush AllowanceBrush => new SolidColorBrush(Color.Parse(
        !IsAllowanceKnown ? UiColorTokens.Gray600 :
        IsAllowanceLow ? UiColorTokens.Red600 :
        UiColorTokens.Emerald600));

    /// <summary>
    /// The setter raises no change notification, so a change made after binding is not seen unless
    /// something else raises it.
    /// </summary>
    public bool IsFixedMode { get; internal set; }
    public bool IsMultiSelection => !IsFixedMode;
    public int? OrderRank { get; internal set; }

    private static bool HasAllowanceData(AiAllowance? allowance)
    {
        if (allowance is null)
            return false;
        // Allowance counts as known when either a fraction exists or Remaining has non-blank text.
        return allowance.RemainingFraction.HasValue || !string.IsNullOrWhiteSpace(allowance.Remaining);
    }

    private static string FormatAllowanceText(AiAllowance? allowance)
    {
        var fraction = allowance?.RemainingFraction;
        if (fraction.HasValue)
        {
            // The fraction is scaled to a percentage with at most one decimal: 0.456 gives "45.6"
            // and 0.5 gives "50".
            var percentText = (fraction.Value * 100).ToString("0.#", CultureInfo.CurrentCulture);
            return string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText(
                "ai.routing.channel.allowance.value"), percentText);
        }

        if (HasAllowanceData(allowance))
        {
            // Currency is preferred over unit, and unit "usd" is dropped: Remaining "12" with unit
            // "tokens" gives "12 tokens", while with unit "usd" it gives "12".
            var safeRemaining = !string.IsNullOrWhiteSpace(allowance!.Currency)
                ? allowance.Currency
                : allowance.Unit == "usd" ? null : allowance.Unit;
            var remainingText = string.IsNullOrWhiteSpace(safeRemaining)
                ? allowance.Remaining
                : allowance.Remaining + " " + safeRemaining;
            return string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText(
                "ai.routing.channel.allowance.value"), remainingText);
        }

        // A null allowance, or one with neither a fraction nor remaining text, gets the unknown
        // label.
        return LanguageManager.GetTranslatedText("ai.routing.channel.allowance.unknown");
    }

    private static string GetStatusLabel(string? statusKind)
    {
        // A null or unrecognised kind maps to the "none" label, and "info" is shown as paused.
        var key = statusKind switch
        {
            "info" => "ai.routing.channel.status.paused",
            "warning" => "ai.routing.channel.status.cooling_down",
            "active" => "ai.routing.channel.status.active",
            "error" => "ai.routing.channel.status.failed",
            _ => "ai.routing.channel.status.none"
        };

        return LanguageManager.GetTranslatedText(key);
    }

    /// <summary>
    /// The background shades use the same kind mapping as the text brush below; "info" falls to
    /// gray in both.
    /// </summary>
    private static IBrush CreateStatusBrush(string? statusKind) => statusKind switch
    {
        "warning" => new SolidColorBrush(Color.Parse(UiColorTokens.Amber50)),
        "active" => new SolidColorBrush(Color.Parse(UiColorTokens.Emerald50)),
        "error" => new SolidColorBrush(Color.Parse(UiColorTokens.Red50)),
        _ => new SolidColorBrush(Color.Parse(UiColorTokens.Gray50))
    };

    private static IBrush CreateStatusTextBrush(string? statusKind) => statusKind switch
    {
        "warning" => new SolidColorBrush(Color.Parse(UiColorTokens.Amber600)),
        "active" => new SolidColorBrush(Color.Parse(UiColorTokens.Emerald600)),
        "error" => new SolidColorBrush(Color.Parse(UiColorTokens.Red600)),
        _ => new SolidColorBrush(Color.Parse(UiColorTokens.Gray600))
    };

    [RelayCommand]
    private void Toggle()
    {
        _toggle(this);
    }

    [RelayCommand]
    private void MoveUp()
    {
        _move(this, -1);
    }

    [RelayCommand]
    private void MoveDown()
    {
        _move(this, 1);
    }

    public bool TryMoveTo(object? target)
    {
        // The same guards as the option row: both rows must allow reordering and must be different
        // rows.
        if (!CanReorder || target is not AiGatewayRouteChannelRowViewModel targetRow || !targetRow.CanReorder || ReferenceEquals(targetRow, this))
        {
            return false;
        }

        // Both rows need a rank, and equal ranks would give a zero offset.
        if (OrderRank is null || targetRow.OrderRank is null || OrderRank == targetRow.OrderRank)
        {
            return false;
        }

        // Dragging the rank 3 row onto the rank 1 row calls the move callback with -2.
        _move(this, targetRow.OrderRank.Value - OrderRank.Value);
        return true;
    }

    /// <summary>
    /// IsMultiSelection depends on IsFixedMode, which raises nothing itself, so its change is
    /// announced here.
    /// </summary>
    partial void OnShowOrderControlsChanged(bool value)
    {
        OnPropertyChanged(nameof(IsMultiSelection));
    }
}
