using VelraNo.Utils;

namespace VelraNo.Components.Debug;

/// <summary>
/// Debug output of the AI page (<c>Components.Debug.Debug.WriteLine</c>): written to the program's debug log.
/// </summary>
public static class Debug
{
    public static void WriteLine(string message)
    {
        DebugLog.Log(message);
    }
}
