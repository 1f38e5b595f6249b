namespace VelraNo.Services;

/// <summary>
/// Whether an admin request reads, adds to (<see cref="Expand"/>) or removes from (<see cref="Shrink"/>)
/// the gateway's state (<see cref="AiGatewayWriteGate.DirectionFor"/>).
/// </summary>
public enum AiGatewayRequestDirection
{
    Read,
    Expand,
    Shrink,
}

/// <summary>
/// Why <see cref="AiGatewayWriteGate"/> blocks a write; <see cref="None"/> lets it through.
/// </summary>
public enum AiGatewayWriteBlockReason
{
    None,
    LoginRequired,
    VipRequired,
    QuotaReached,
    GatewayTooOld,
}
