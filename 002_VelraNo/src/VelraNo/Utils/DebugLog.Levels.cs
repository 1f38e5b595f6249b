using System.Runtime.CompilerServices;
using VelraNo.Models;

namespace VelraNo.Utils;

public static partial class DebugLog
{
    /// <summary>
    /// Logs a message with a level under a tag (e.g. "LoginController.cs:Login").
    /// </summary>
    public static void Log(string message, string tag, LogLevel level, [CallerFilePath] string filePath = "")
    {
        Log($"[{level}] {message}", tag, filePath);
    }

    /// <summary>
    /// Logs a message with a level for an area (e.g. a class name).
    /// </summary>
    public static void Log(string message, LogLevel level, string areaName = "",
        [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
    {
        Log(string.IsNullOrEmpty(areaName) ? $"[{level}] {message}" : $"[{level}] [{areaName}] {message}", memberName, filePath);
    }
}
