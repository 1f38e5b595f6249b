namespace VelraNo.Utils
{
    // Level and source names that the NAT / tunnel pages pass to DebugLog.Log (written into the log line).
    public static class ErrorLevel
    {
        public const string Error = "Error";
    }

    public static class LogLevelTypes
    {
        public const string Error = "Error";
    }

    public static class DebugLogLevelDefaultValue
    {
        public const string Warning = "Warning";
    }

    public static class LogSourceTypes
    {
        public const string Pinggy = "Pinggy";
    }
}
