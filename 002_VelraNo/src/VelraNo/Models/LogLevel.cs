namespace VelraNo.Models;

/// <summary>
/// Level of a <see cref="VelraNo.Utils.DebugLog"/> entry; written in front of the message.
/// </summary>
public enum LogLevel
{
    Debug,
    Env,
    Error,
}
