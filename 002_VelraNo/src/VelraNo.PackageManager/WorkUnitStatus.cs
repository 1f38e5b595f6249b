namespace VelraNo.PackageManager;

/// <summary>State of a DownloadWorkUnit in the work queue.</summary>
public enum WorkUnitStatus
{
    Pending,
    InProgress,
    Completed,
    Failed
}
