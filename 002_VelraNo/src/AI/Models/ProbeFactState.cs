namespace VelraNo.Models;

/// <summary>
/// A fact reported by a channel probe: confirmed, denied, or not reported.
/// </summary>
public enum ProbeFactState
{
    Unknown,
    Yes,
    No,
}
