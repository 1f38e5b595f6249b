namespace VelraNo.Services;

// Names the connect service and the Claude routing planner share (the admin API's channel health value).
public static class AiGatewaySharedConstants
{
    public const string HealthyStatus = "healthy";
}

public enum RoutingConnectDecision { NoCandidates, Unknown, DirectSupported, MappingRequired, Mixed }

public enum ClaudeTierAware { Unknown, Yes, No }

public enum ClaudeTierStrategy { UpstreamDecides, GatewayMapping }
