namespace VelraNo.Helpers;

// Status and allowance colours of the route channel rows (AiGatewayRouteChannelRowViewModel); no file of the tree
// holds them: the 50 shades are the chip fills, the 600 shades their texts.
public static class UiColorTokens
{
    public const string Amber50 = "#33FFB547";
    public const string Amber600 = "#FFB547";
    public const string Emerald50 = "#332DD4A8";
    public const string Emerald600 = "#2DD4A8";
    public const string Red50 = "#33FF6470";
    public const string Red600 = "#FF6470";
    public const string Gray50 = "#338A8480";
    public const string Gray600 = "#8A8480";
}
