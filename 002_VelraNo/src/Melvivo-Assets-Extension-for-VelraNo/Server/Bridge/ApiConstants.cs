namespace VelraNo.Server.Bridge;

/// <summary>Constants of the bridge's wire format.</summary>
internal static class ApiConstants
{
    // timestamps on the wire: ISO 8601 round-trip ("o"), as the router's other timestamps
    public const string TimestampFormat = "o";
}
