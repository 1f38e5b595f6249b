namespace VelraNo.Utils;

// Log category and file name of PhpPageViewModel's DebugLog calls.
public enum LogCategory
{
    System,
}

public static class LoggingManager
{
    // DebugLog keeps one log; the category names the entry
    public static string GetLogFilePath(LogCategory category) => category.ToString();
}
