namespace VelraNo.Services.Bridge;

/// <summary>
/// Session state of one bridge connection.
/// </summary>
public sealed class ConnectionState
{
    /// <summary>
    /// Whether this connection has been authenticated.
    /// </summary>
    public bool Authenticated { get; set; }
}
