/*
 * Wraps one request diagnostic for the request list and its detail view, turning raw fields into
 * placeholder-guarded text, translated labels and colour brushes. A request rescued by fallback
 * takes priority over its status in the result colour, icon and badge. RouteMode is supplied
 * separately from the request. The internal static helpers (ID shortening, time formatting, route
 * mode keys, status colours) are also used by AiRequestAttemptItemViewModel, so changing them
 * changes both views.
 */
using System;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiRequestDiagnosticItemViewModel
{
    public AiRequestDiagnosticItemViewModel(AiRequestDiagnostic request, string routeMode = null)
    {
        Request = request;
        RouteMode = routeMode;
    }

    public AiRequestDiagnostic Request { get; }

    public string RequestId => Request.RequestId;

    /// <summary>
    /// ClientKind wins over TokenName. A value that is empty or whitespace counts as missing, and
    /// then "—" is shown.
    /// </summary>
    public string ClientDisplay =>
        string.IsNullOrWhiteSpace(Request.ClientKind)
            ? string.IsNullOrWhiteSpace(Request.TokenName) ? "—" : Request.TokenName
            : Request.ClientKind;

    /// <summary>
    /// The resolved model is preferred over the requested one. Only null falls through to the next
    /// choice.
    /// </summary>
    public string ModelDisplay => Request.ResolvedModel ?? Request.RequestedModel ?? "—";

    public string ChannelDisplay => Request.FinalChannelName ?? ShortId(Request.FinalChannelId) ?? "—";

    public string StatusText => Translate(AiGatewayUiSafety.DiagnosticRequestStatusKey(Request.Status));

    /// <summary>
    /// Rescued requests get this colour whatever their status. Status matching here is
    /// case-sensitive, while BadgeText and ResultIconName compare ignoring case.
    /// </summary>
    private string ResultColorHex =>
        Request.RescuedByFallback == true ? "#856404"
        : Request.Status switch
        {
            "success" => "#2DD4A8",
            "cancelled" => "#F0B84A",
            "interrupted" or "error" => "#FFB547",
            "partialError" => "#FF6470",
            _ => "#8A8480"
        };

    public IBrush ResultBrush => Brush.Parse(ResultColorHex);
    /// <summary>
    /// Puts an alpha byte in front of the six hex digits to make a faint ARGB version of the same
    /// colour: "#2DD4A8" becomes "#142DD4A8". This only works because every branch of
    /// ResultColorHex is '#' plus six digits.
    /// </summary>
    public IBrush ResultBadgeBackground => Brush.Parse("#14" + ResultColorHex[1..]);

    /// <summary>
    /// The order is rescued, then cancelled. Every other status, errors included, shows the check
    /// icon.
    /// </summary>
    public string ResultIconName =>
        Request.RescuedByFallback == true
            ? "ApplicationOutline"
            : string.Equals(Request.Status, "cancelled", StringComparison.OrdinalIgnoreCase)
                ? "MinusCircleOutline"
                : "Check";

    /// <summary>
    /// The order is rescued, success, cancelled. Anything else falls back to the translated status.
    /// </summary>
    public string BadgeText
    {
        get
        {
            if (Request.RescuedByFallback == true)
                return Translate("aigw.diag.excluded.rescued");
            if (string.Equals(Request.Status, "success", StringComparison.OrdinalIgnoreCase))
                return Translate("aigw.diag.included");
            if (string.Equals(Request.Status, "cancelled", StringComparison.OrdinalIgnoreCase))
                return Translate("aigw.diag.excluded.cancelled");
            return StatusText;
        }
    }

    /// <summary>
    /// IsEstimated is only checked when a cost exists. With no cost the text is always "unknown".
    /// </summary>
    public string CostMethodText =>
        !Request.CostUsd.HasValue ? Translate("common.unknown")
        : Request.IsEstimated ? Translate("aigw.pricing.estimated")
        : Translate("aigw.usage.officialCost");

    public IBrush CostMethodBrush => Brush.Parse(
        !Request.CostUsd.HasValue ? "#8A8480"
        : Request.IsEstimated ? "#FFB547"
        : "#2DD4A8");

    /// <summary>
    /// Unlike ResultBrush, this ignores fallback rescue and shows interrupted in grey rather than
    /// amber.
    /// </summary>
    public IBrush StatusBrush => Brush.Parse(
        Request.Status switch
        {
            "success" => "#2DD4A8",
            "cancelled" => "#F0B84A",
            "interrupted" => "#8A8480",
            "partialError" => "#FF6470",
            "error" => "#FFB547",
            _ => "#8A8480"
        });

    public IBrush StatusTextBrush => Brush.Parse(
        Request.Status switch
        {
            "success" => "#1B8C68",
            "cancelled" => "#9B6A1F",
            "interrupted" => "#6F6862",
            "partialError" => "#D62839",
            "error" => "#9B6A1F",
            _ => "#6F6862"
        });

    public string ErrorText => string.IsNullOrWhiteSpace(Request.ErrorCategory)
        ? "—"
        : Translate(AiGatewayUiSafety.DiagnosticErrorCategoryKey(Request.ErrorCategory));

    public string StartedAtDisplay => FormatTime(Request.StartedAt);

    public string LatencyDisplay
        => Request.LatencyMs.HasValue ? $"{Request.LatencyMs} ms" : "—";

    /// <summary>
    /// The attempt count and a fixed suffix are added only when there is more than one attempt. A
    /// null count counts as zero, so nothing is added.
    /// </summary>
    public string LatencyAttemptDisplay
        => (Request.AttemptCount ?? 0) > 1 ? $"{LatencyDisplay} · {Request.AttemptCount} 次尝试" : LatencyDisplay;

    /// <summary>
    /// Fallback requests put the count into a translated template. Others show just the number. A
    /// null count shows 0.
    /// </summary>
    public string AttemptDisplay
        => Request.WasFallback == true
            ? string.Format(CultureInfo.CurrentCulture, Translate("aigw.diag.fallbackAttemptCount"), Request.AttemptCount ?? 0)
            : (Request.AttemptCount ?? 0).ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Rescued takes precedence over plain fallback, and a request with neither shows "no
    /// fallback".
    /// </summary>
    public string FallbackText =>
        Request.RescuedByFallback == true ? Translate("aigw.diag.rescued")
        : Request.WasFallback == true ? Translate("aigw.fallback")
        : Translate("aigw.diag.noFallback");

    public string RouteMode { get; }

    /// <summary>
    /// A null or unlisted mode resolves to the "unknown mode" key.
    /// </summary>
    public string RouteModeDisplay => Translate(RouteModeKey(RouteMode));

    public string RouteSettingDisplay => string.Format(
        CultureInfo.CurrentCulture,
        Translate("aigw.diag.routeSchedulingSetting"),
        RouteModeDisplay);

    /// <summary>
    /// "—" is shown only when both values are blank. Otherwise each side falls back to "—" only
    /// when null, so a whitespace value is shown as it is.
    /// </summary>
    public string ProtocolDisplay =>
        string.IsNullOrWhiteSpace(Request.IngressProtocol) && string.IsNullOrWhiteSpace(Request.RequestType)
            ? "—"
            : $"{Request.IngressProtocol ?? "—"} · {Request.RequestType ?? "—"}";

    public string UpstreamStatusDisplay => Request.UpstreamStatus?.ToString(CultureInfo.CurrentCulture) ?? "—";

    public IBrush UpstreamStatusBrush => Brush.Parse(UpstreamStatusBrushKey(Request.UpstreamStatus));

    public IBrush ErrorTextBrush => Brush.Parse(
        string.IsNullOrWhiteSpace(Request.ErrorCategory) ? "#8A8480" : "#FF6470");

    /// <summary>
    /// A rescue shows green. A fallback that was not rescued shows red.
    /// </summary>
    public IBrush FallbackBrush => Brush.Parse(
        Request.RescuedByFallback == true ? "#2DD4A8" : Request.WasFallback == true ? "#FF6470" : "#8A8480");

    public string TtftDisplay => Request.TtftMs.HasValue ? $"{Request.TtftMs} ms" : "—";

    public string TokensDisplay => Request.TotalTokens?.ToString(CultureInfo.CurrentCulture) ?? "—";

    /// <summary>
    /// Uses the invariant culture with up to eight decimals and trailing zeros dropped. An estimate
    /// is marked with a trailing asterisk, for example 0.00125 becomes "0.00125*".
    /// </summary>
    public string CostDisplay => !Request.CostUsd.HasValue
        ? "—"
        : string.Format(CultureInfo.InvariantCulture, Request.IsEstimated ? "{0:0.########}*" : "{0:0.########}", Request.CostUsd.Value);

    public bool HasKnownCost => Request.CostUsd.HasValue;

    public bool IsEstimatedCost => Request.CostUsd.HasValue && Request.IsEstimated;

    public string RequestTypeDisplay =>
        string.IsNullOrWhiteSpace(Request.RequestType) ? "—" : Request.RequestType;

    public string ErrorSubDisplay => string.IsNullOrWhiteSpace(Request.ErrorCategory)
        ? "无"
        : ErrorText;

    /// <summary>
    /// Values of 17 characters or fewer stay unchanged. Longer values keep their first 8 and last 8
    /// characters around an ellipsis, so the result is always 17 characters long.
    /// </summary>
    internal static string ShortId(string value)
    {
        if (string.IsNullOrEmpty(value)) return null;
        return value.Length <= 17 ? value : string.Concat(value.AsSpan(0, 8), "…", value.AsSpan(value.Length - 8));
    }

    /// <summary>
    /// A string without an offset is taken as UTC and then converted to local time. An unparseable
    /// string is returned unchanged, and null becomes "—".
    /// </summary>
    internal static string FormatTime(string value)
        => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture)
            : value ?? "—";

    private static string Translate(string key) => LanguageManager.GetTranslatedText(key);

    /// <summary>
    /// Modes match exactly and case-sensitively. Anything else maps to the "unknown mode" key.
    /// </summary>
    internal static string RouteModeKey(string mode) =>
        mode switch
        {
            "sticky" => "aigw.settings.auto.mode.sticky",
            "roundRobin" => "aigw.settings.auto.mode.roundrobin",
            "priority" => "aigw.settings.auto.mode.priority",
            _ => "aigw.diag.mode.unknown"
        };

    // the Requests page's route filter: auto/manual/fallback as they are, any other key route mode is "custom"
    internal static string NormalizeRouteMode(string mode) =>
        string.IsNullOrWhiteSpace(mode) ? string.Empty
        : mode is "auto" or "manual" or "fallback" ? mode : "custom";

    /// <summary>
    /// 2xx and 3xx show green, 4xx amber and 5xx or higher red. Null and values below 200 show
    /// grey.
    /// </summary>
    internal static string UpstreamStatusBrushKey(long? status) =>
        status switch
        {
            >= 200 and < 400 => "#2DD4A8",
            >= 400 and < 500 => "#FFB547",
            >= 500 => "#FF6470",
            _ => "#8A8480"
        };
}
