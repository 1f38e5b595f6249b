using System.Runtime.CompilerServices;
using VelraNo.Models;

namespace VelraNo.Utils;

// Members called by PhpPageViewModel: DebugLog.Log(message, LoggingManager.GetLogFilePath(…), DebugLog.LogLevel, DebugLog.ShowDebugLog)
public static partial class DebugLog
{
    public static LogLevel LogLevel => LogLevel.Debug;

    public static bool ShowDebugLog => true;

    public static void Log(string message, string category, LogLevel level, bool show,
        [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
    {
        Log($"[{level}] [{category}] {message}", memberName, filePath);
    }
}
