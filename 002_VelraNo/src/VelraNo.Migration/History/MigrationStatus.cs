namespace VelraNo.Migration.History;

/// <summary>
/// MigrationHistory.Status 列的取值
/// </summary>
public static class MigrationStatus
{
    public const string Running = "Running";
    public const string Success = "Success";
    public const string Failed = "Failed";
}
