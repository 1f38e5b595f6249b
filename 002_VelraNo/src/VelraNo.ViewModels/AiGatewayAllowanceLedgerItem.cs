/*
 * Builds the display strings for one AI allowance ledger row. Remaining shows unavailable text
 * first, then a percent status when a progress bar exists, and otherwise the remaining summary.
 */
using System;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AllowanceLedgerItem(AiAllowance allowance)
{
    public AiAllowance Allowance { get; } = allowance;
    public string Name => Allowance.ResourceName;
    public string Remaining => Allowance.IsUnavailable
        ? Allowance.UnavailableText
        : Allowance.HasProgressBar
            ? Allowance.PercentStatusText
            : Allowance.SummaryRemainingDisplay;
    /// <summary>
    /// Blank pieces are dropped before joining, so a missing source gives "window · expiry" with no
    /// empty slot left between the separators.
    /// </summary>
    public string Detail => string.Join(" · ", new[]
    {
        Allowance.WindowDisplayName,
        Allowance.LocalizedSource,
        Allowance.FormattedExpiresAt
    }.Where(value => !string.IsNullOrWhiteSpace(value)));
    public bool HasProgress => Allowance.HasProgressBar;
    /// <summary>
    /// Scales the allowance's progress value by 100, so 0.25 becomes 25.
    /// </summary>
    public double Progress => Allowance.ProgressValue * 100;
}
