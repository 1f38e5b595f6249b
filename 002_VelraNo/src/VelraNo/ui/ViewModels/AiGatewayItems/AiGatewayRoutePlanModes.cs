namespace VelraNo.ViewModels.AiGatewayItems;

// A route plan's modes as the gateway stores them (its keys' routing policy mode) and the editor's default
// low-allowance threshold; no file of the tree holds them.
public static class AiGatewayRoutePlanModes
{
    public const string Fixed = "fixed";
    public const string Failover = "failover";
    public const string Balanced = "balanced";
    public const string DefaultLowAllowanceThreshold = "0.1";
}
