/*
 * Carries the settings for a chunked download: field defaults, three preset factories and a
 * Validate check that reports the first setting out of range.
 */
namespace VelraNo.PackageManager;

public class DownloadOptions
{
    private bool _useWorkQueueMode = true;
    private int _workerThreadCount = 8;
    /// <summary>
    /// The default work unit is 2 MiB (2 × 1024 × 1024), which lies inside the 512 KB to 100 MB
    /// range that Validate enforces.
    /// </summary>
    private long _workUnitSize = 2097152;
    private bool _enableSpeedMonitoring = true;
    /// <summary>
    /// The default of 200 KB/s sits above the 10 KB/s floor that Validate enforces, and that floor
    /// implies the unit is bytes per second.
    /// </summary>
    private double _slowChunkThreshold = 204800.0;
    /// <summary>
    /// Validate does not check MinChunkSize or MaxChunkSize, so nothing here stops a minimum that
    /// is larger than the maximum.
    /// </summary>
    private long _minChunkSize = 1048576;
    private long _maxChunkSize = 52428800;

    public bool UseWorkQueueMode
    {
        get => _useWorkQueueMode;
        set => _useWorkQueueMode = value;
    }

    public int WorkerThreadCount
    {
        get => _workerThreadCount;
        set => _workerThreadCount = value;
    }

    public long WorkUnitSize
    {
        get => _workUnitSize;
        set => _workUnitSize = value;
    }

    public bool EnableSpeedMonitoring
    {
        get => _enableSpeedMonitoring;
        set => _enableSpeedMonitoring = value;
    }

    public double SlowChunkThreshold
    {
        get => _slowChunkThreshold;
        set => _slowChunkThreshold = value;
    }

    public long MinChunkSize
    {
        get => _minChunkSize;
        set => _minChunkSize = value;
    }

    public long MaxChunkSize
    {
        get => _maxChunkSize;
        set => _maxChunkSize = value;
    }

    /// <summary>
    /// Each read builds a new instance, so changing one returned object never changes the presets
    /// that later callers get.
    /// </summary>
    public static DownloadOptions Default => new DownloadOptions();

    public static DownloadOptions LegacyMode => new DownloadOptions
    {
        UseWorkQueueMode = false,
        EnableSpeedMonitoring = false
    };

    public static DownloadOptions HighPerformance => new DownloadOptions
    {
        UseWorkQueueMode = true,
        WorkerThreadCount = 12,
        WorkUnitSize = 1048576,
        EnableSpeedMonitoring = true
    };

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure. For example, WorkerThreadCount 40
    /// together with WorkUnitSize 100 reports only the thread count. On success, errorMessage is
    /// empty rather than null.
    /// </summary>
    public bool Validate(out string errorMessage)
    {
        if (WorkerThreadCount < 1 || WorkerThreadCount > 32)
        {
            errorMessage = "WorkerThreadCount 1-32";
            return false;
        }
        if (WorkUnitSize < 512 * 1024 || WorkUnitSize > 100 * 1024 * 1024)
        {
            errorMessage = "WorkUnitSize 512KB-100MB";
            return false;
        }
        if (SlowChunkThreshold < 10 * 1024)
        {
            errorMessage = "SlowChunkThreshold >= 10KB/s";
            return false;
        }
        errorMessage = string.Empty;
        return true;
    }
}
