/*
 * Wraps one attempt of a request for display, holding the attempt it is given as read-only state.
 * Raw outcome and error values become translated text through lookup keys, and are mapped to
 * colour brushes. For ID shortening, time formatting and HTTP status colours it reuses the static
 * helpers of AiRequestDiagnosticItemViewModel, so attempt rows and request rows render these
 * values the same way. HasFollowingAttempt is only stored from the constructor.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiRequestAttemptItemViewModel
{
    public AiRequestAttemptItemViewModel(AiRequestAttempt attempt, bool hasFollowingAttempt = false)
    {
        Attempt = attempt;
        HasFollowingAttempt = hasFollowingAttempt;
    }

    public AiRequestAttempt Attempt { get; }
    public bool HasFollowingAttempt { get; }

    public long AttemptIndex => Attempt.AttemptIndex;

    /// <summary>
    /// The displayed number is the stored AttemptIndex with no offset applied.
    /// </summary>
    public long DisplayAttemptNumber => AttemptIndex;

    /// <summary>
    /// The translated template is formatted with the attempt number under the current culture.
    /// </summary>
    public string Title => string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("aigw.diag.attemptTitle"), DisplayAttemptNumber);

    public string OutcomeText => LanguageManager.GetTranslatedText(AiGatewayUiSafety.DiagnosticAttemptOutcomeKey(Attempt.Outcome));

    /// <summary>
    /// Outcome matching is exact and case-sensitive. A null or unlisted outcome gets the grey
    /// fallback.
    /// </summary>
    public IBrush OutcomeBrush => Brush.Parse(
        Attempt.Outcome switch
        {
            "success" => "#2DD4A8",
            "cancelled" => "#F0B84A",
            "error" or "interrupted" => "#FFB547",
            "skipped" or "partialError" => "#FF6470",
            _ => "#8A8480"
        });

    /// <summary>
    /// This is a darker text colour for the same outcome groups. Here cancelled, error and
    /// interrupted share one colour.
    /// </summary>
    public IBrush OutcomeTextBrush => Brush.Parse(
        Attempt.Outcome switch
        {
            "success" => "#1B8C68",
            "cancelled" => "#9B6A1F",
            "error" or "interrupted" => "#9B6A1F",
            "skipped" or "partialError" => "#D62839",
            _ => "#6F6862"
        });

    /// <summary>
    /// A null, empty or whitespace category shows the fixed placeholder. Anything else is
    /// translated through its diagnostic key.
    /// </summary>
    public string ErrorText => string.IsNullOrWhiteSpace(Attempt.ErrorCategory)
        ? "无"
        : LanguageManager.GetTranslatedText(AiGatewayUiSafety.DiagnosticErrorCategoryKey(Attempt.ErrorCategory));

    /// <summary>
    /// Only null skips the channel name, so an empty name is shown as is. When the name is null,
    /// the shortened ID is used, and the placeholder only when the ID is also null or empty.
    /// </summary>
    public string ChannelDisplay => Attempt.ChannelName ?? AiRequestDiagnosticItemViewModel.ShortId(Attempt.ChannelId) ?? "无";

    /// <summary>
    /// ShortId returns null for a null or empty ID, which falls through to the dash.
    /// </summary>
    public string SubscriptionAccountDisplay => AiRequestDiagnosticItemViewModel.ShortId(Attempt.SubscriptionAccountId) ?? "—";

    public bool HasSubscriptionAccount => !string.IsNullOrWhiteSpace(Attempt.SubscriptionAccountId);

    public string ModelDisplay => Attempt.Model ?? "无";

    public string LatencyDisplay => Attempt.LatencyMs.HasValue ? $"{Attempt.LatencyMs} ms" : "无";

    public string TtftDisplay => Attempt.TtftMs.HasValue ? $"{Attempt.TtftMs} ms" : "无";

    public string StartedAtDisplay => AiRequestDiagnosticItemViewModel.FormatTime(Attempt.StartedAt);

    /// <summary>
    /// Joins only the fields that are present, with " · ", always in the order start time, model,
    /// latency, upstream status, error. For example, a model plus a latency of 120 gives "model ·
    /// 120 ms". A whitespace-only model is left out here, even though ModelDisplay would show it.
    /// </summary>
    public string AttemptSummary
    {
        get
        {
            var parts = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrWhiteSpace(Attempt.StartedAt)) parts.Add(StartedAtDisplay);
            if (!string.IsNullOrWhiteSpace(Attempt.Model)) parts.Add(ModelDisplay);
            if (Attempt.LatencyMs.HasValue) parts.Add(LatencyDisplay);
            if (Attempt.UpstreamStatus.HasValue) parts.Add(UpstreamStatusDisplay);
            if (!string.IsNullOrWhiteSpace(Attempt.ErrorCategory)) parts.Add(ErrorText);
            return parts.Count == 0 ? "无" : string.Join(" · ", parts);
        }
    }

    public bool HasUpstreamStatus => Attempt.UpstreamStatus.HasValue;

    /// <summary>
    /// Gives an empty string when there is no status. HasUpstreamStatus lets the view hide the
    /// field instead.
    /// </summary>
    public string UpstreamStatusDisplay => HasUpstreamStatus
        ? "HTTP " + Attempt.UpstreamStatus.Value.ToString(CultureInfo.CurrentCulture)
        : string.Empty;

    public IBrush UpstreamStatusBrush => Brush.Parse(AiRequestDiagnosticItemViewModel.UpstreamStatusBrushKey(Attempt.UpstreamStatus));

    public IBrush ErrorTextBrush => Brush.Parse(string.IsNullOrWhiteSpace(Attempt.ErrorCategory) ? "#8A8480" : "#FF6470");

    /// <summary>
    /// This is a three-state flag. Null maps to the "not applicable" key rather than to "no".
    /// </summary>
    public string RetryableText => LanguageManager.GetTranslatedText(Attempt.Retryable switch
    {
        true => "aigw.diag.attemptYes",
        false => "aigw.diag.attemptNo",
        _ => "aigw.diag.attemptNotApplicable"
    });

    public IBrush RetryableBrush => Brush.Parse(BooleanResultBrushKey(Attempt.Retryable));

    public string ReachedUpstreamText => LanguageManager.GetTranslatedText(Attempt.ReachedUpstream switch
    {
        true => "aigw.diag.attemptYes",
        false => "aigw.diag.attemptNo",
        _ => "aigw.diag.attemptNotApplicable"
    });

    public IBrush ReachedUpstreamBrush => Brush.Parse(BooleanResultBrushKey(Attempt.ReachedUpstream));

    /// <summary>
    /// Both Retryable and ReachedUpstream use this green, red or grey mapping, so the colour always
    /// follows the text above.
    /// </summary>
    private static string BooleanResultBrushKey(bool? value)
        => value switch { true => "#2DD4A8", false => "#FF6470", _ => "#8A8480" };
}
