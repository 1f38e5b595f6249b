using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

// Event types of the gateway's log entries as the event rows (AiGatewayEventItem) and the event sheet read them;
// no file of the tree holds them.
public static class AiGatewayLogEntryEventTypes
{
    public const string RequestSucceeded = "request.success";
    public const string RequestFailed = "request.failure";
    public const string CapabilityProbeSucceeded = "capability_probe.success";
    public const string CapabilityProbeFailed = "capability_probe.failure";
}

// Text colours of the route event rows (AiRouteEventItemViewModel.DetailBrush).
public static class AiGatewaySb5Shell
{
    public const string DangerForeground = SemanticColor.TextError;
    public const string SpecialForeground = SemanticColor.FillPurple;
    public const string WarningForeground = SemanticColor.TextWarning;
    public const string MutedForeground = SemanticColor.TextMuted;
}
