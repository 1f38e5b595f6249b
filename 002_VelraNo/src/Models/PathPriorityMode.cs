namespace VelraNo.Models;

/// <summary>
/// Order of VelraNo's tool folders against the system's in PATH (stored as its number in global_configs).
/// </summary>
public enum PathPriorityMode
{
    VelraNoFirst = 0,
    SystemFirst = 1,
    Fallback = 2,
    SYSTEM_PRIORITY = SystemFirst
}
