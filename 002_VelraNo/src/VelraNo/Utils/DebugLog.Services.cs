using System.Runtime.CompilerServices;

namespace VelraNo.Utils;

public static partial class DebugLog
{
    /// <summary>
    /// Logs a message with a level word ("INFO", "ERROR"…). The third argument is part of the callers'
    /// signature (ServiceManager passes null) and does not change the output.
    /// </summary>
    public static void Log(string message, string level, bool? unused,
        [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
    {
        Log($"[{level}] {message}", memberName, filePath);
    }

    /// <summary>
    /// Logs a message on behalf of an object, with a detail text (ServiceCMDInfo).
    /// </summary>
    public static void Log(string message, object source, string detail, [CallerFilePath] string filePath = "")
    {
        Log(string.IsNullOrEmpty(detail) ? message : message + " " + detail, source?.GetType().Name ?? string.Empty, filePath);
    }
}
