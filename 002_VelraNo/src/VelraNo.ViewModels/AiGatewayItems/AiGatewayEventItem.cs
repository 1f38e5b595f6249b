/*
 * Presents one gateway log event for display. Its fields are settable, and the computed properties
 * map EventType to translated titles, badge colors and summary text, and turn CreatedAt into local
 * time.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public class AiGatewayEventItem
{
    public string                                     EventType      { get; set; } = string.Empty;
    public string                                     LocalizedEventType => LanguageManager.GetTranslatedText(AiGatewayUiSafety.EventTypeKey(EventType));
    /// <summary>
    /// The brush is parsed again on every read. Successful requests get green, successful
    /// capability probes a lighter green, failed requests orange, and any other type gray.
    /// </summary>
    public IBrush EventBrush => Brush.Parse(_EventBrushColor);
    /// <summary>
    /// Both success types share dark green text, and only RequestFailed gets dark orange.
    /// CapabilityProbeFailed therefore falls back to gray text, even though it has its own title.
    /// </summary>
    public IBrush EventTextBrush => Brush.Parse(EventType is AiGatewayLogEntryEventTypes.RequestSucceeded or AiGatewayLogEntryEventTypes.CapabilityProbeSucceeded ? "#0D6E35" : EventType is AiGatewayLogEntryEventTypes.RequestFailed ? "#9A3412" :  "#5B616E");
    private string _EventBrushColor => EventType == AiGatewayLogEntryEventTypes.RequestSucceeded ? "#DCFCE7" : EventType == AiGatewayLogEntryEventTypes.CapabilityProbeSucceeded ? "#CFFAD6" : EventType == AiGatewayLogEntryEventTypes.RequestFailed ? "#FFEDD5" : "#E6ECF1";
    public string                                     Model          { get; set; } = string.Empty;
    public string?                                    ChannelId      { get; set; }
    public long?                                      LatencyMs      { get; set; }
    public string                                     CreatedAt      { get; set; } = string.Empty;
    public string?                                    RequestId      { get; set; }
    public string?                                    TokenId        { get; set; }
    public string?                                    TokenName      { get; set; }
    public string?                                    ChannelName    { get; set; }
    public string?                                    Detail         { get; set; }
    /// <summary>
    /// An event type that none of the four cases matches gets the request-succeeded title.
    /// </summary>
    public string                                     RecentEventSummaryTitle => LanguageManager.GetTranslatedText(EventType == AiGatewayLogEntryEventTypes.RequestSucceeded ? "AiGatewayRecentEventRequestSucceeded" : EventType == AiGatewayLogEntryEventTypes.CapabilityProbeSucceeded ? "AiGatewayRecentEventCapabilityProbeSucceeded" : EventType == AiGatewayLogEntryEventTypes.RequestFailed ? "AiGatewayRecentEventRequestFailed" : EventType == AiGatewayLogEntryEventTypes.CapabilityProbeFailed ? "AiGatewayRecentEventCapabilityProbeFailed" : "AiGatewayRecentEventRequestSucceeded");
    /// <summary>
    /// A blank TokenName or ChannelName is replaced by Model. An event with neither name therefore
    /// shows the model in both slots of the format.
    /// </summary>
    public string                                     RecentEventSummaryDetail => string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("AiGatewayRecentEventSummaryDetailFormat"), string.IsNullOrWhiteSpace(TokenName) ? Model : TokenName, string.IsNullOrWhiteSpace(ChannelName) ? Model : ChannelName);
    /// <summary>
    /// When LatencyMs is set, for example 250, the value 250 fills the response-time format. When
    /// it is not set, the badge shows the translated event type instead.
    /// </summary>
    public string                                     RecentEventOutcomeBadge => LatencyMs.HasValue ? string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("AiGatewayRecentEventResponseMsFormat"), LatencyMs.Value) : LocalizedEventType;
    public string                                     CreatedAtDisplay => FormatPresentationTimestamp(CreatedAt);

    /// <summary>
    /// Parses with the invariant culture. A string without an offset is read as UTC and then shown
    /// in local time. A string that cannot be parsed is returned unchanged, and null becomes an
    /// empty string.
    /// </summary>
    private static string FormatPresentationTimestamp(string value)
    {
        return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var timestamp)
            ? timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture)
            : value ?? string.Empty;
    }
}
