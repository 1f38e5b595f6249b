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
}
