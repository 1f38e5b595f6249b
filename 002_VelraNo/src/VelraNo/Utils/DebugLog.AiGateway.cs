using System.Runtime.CompilerServices;

namespace VelraNo.Utils;

public static partial class DebugLog
{
    /// <summary>Passed for the member/file (or bucket) part where a line needs no header: empty.</summary>
    public const string SkipHeaderName = "";

    // category and context the AI gateway Keys page passes in place of member name and file
    public const string NetworkCategory = "Network";
    public const string ContextGui = "GUI";

    /// <summary>
    /// Logs a failure (the AI gateway admin client's "[AiGateway] … failed" lines).
    /// </summary>
    public static void Error(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
    {
        Log("[ERROR] " + message, memberName, filePath);
    }
}
