/*
 * Holds one consumer or upstream row for display. The creator sets its data once through init-only
 * properties, and its label text and icon name are computed from that data each time they are
 * read.
 */
using System;
using System.Collections.Generic;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public class AiGatewayConsumerItem
{
    public string                       Kind            { get; init; } = AiGatewayLogEntryKinds.Consumer;
    public string                       DisplayName     { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, but it starts as an empty string rather than null when the creator does not set
    /// it.
    /// </summary>
    public string?                      TokenId         { get; init; } = string.Empty;
    public string?                      ClientKind      { get; init; }
    public string                       ClientIconName => AiGatewayClientIcons.Resolve(ClientKind);
    /// <summary>
    /// Only Kind equal to UpstreamAll selects the upstream label. Every other value, including the
    /// default Consumer, selects the consumer label.
    /// </summary>
    public string                       KindText => LanguageManager.GetTranslatedText(Kind == AiGatewayLogEntryKinds.UpstreamAll ? "AiGatewayConsumerKindUpstream" : "AiGatewayConsumerKindConsumer");
    /// <summary>
    /// Both summaries default to the raw key string "AiGatewayUnknownValue", which is not
    /// translated here.
    /// </summary>
    public string                       RouteSummary { get; init; } = "AiGatewayUnknownValue";
    public string                       LastEventSummary { get; init; } = "AiGatewayUnknownValue";
    public IReadOnlyList<string>        RouteChannelIds { get; init; } = Array.Empty<string>();
}
