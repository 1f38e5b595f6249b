namespace VelraNo.Models;

public partial class AiAllowance
{
    /// <summary>Which of a resource's allowances counts first (route plans pick the lowest).</summary>
    public int Priority { get; set; }

    /// <summary>Whether the summary row has a remaining figure to show: the provider's own, or one derived from the figures.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasDisplayableRemaining => Remaining != null || RemainingFraction != null;

    /// <summary>The allowance's total as a number (channel route rows order by it); unknown totals sort last.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public double Capacity => double.TryParse(Total, System.Globalization.NumberStyles.Float,
        System.Globalization.CultureInfo.InvariantCulture, out var total) ? total : double.MaxValue;

    /// <summary>The window's place among the resource's windows (the ledger shows the first).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("window_index")]
    public int WindowIndex { get; set; }

    /// <summary>Whether the card shows a remaining-share bar (the fraction is known).</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasRemainingBar => RemainingFraction != null;

    /// <summary>The reading is the gateway's estimate, not the provider's figure (like a request's cost).</summary>
    [System.Text.Json.Serialization.JsonPropertyName("is_estimated")]
    public bool IsEstimated { get; set; }
}
