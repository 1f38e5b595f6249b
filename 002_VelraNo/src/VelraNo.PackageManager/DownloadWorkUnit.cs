/*
 * Tracks one inclusive byte range of a file as a unit of download work, including its status,
 * timestamps, progress and retry count. The Mark methods and IncrementRetry move it between
 * statuses.
 */
using System;

namespace VelraNo.PackageManager;

public class DownloadWorkUnit
{
    public int Id { get; set; }
    public long StartPosition { get; set; }
    public long EndPosition { get; set; }
    public string FileUrl { get; set; }
    public int OriginalChunkId { get; set; }
    /// <summary>
    /// Both ends of the range count, so positions 0 to 1023 give a Size of 1024.
    /// </summary>
    public long Size => EndPosition - StartPosition + 1;
    public WorkUnitStatus Status { get; set; }
    public long BytesDownloaded { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? CompletionTime { get; set; }
    public int RetryCount { get; set; }
    public int MaxRetries { get; set; } = 3;

    public double ProgressPercentage
    {
        get
        {
            // Size is zero or negative when EndPosition is less than StartPosition; returning 0
            // avoids dividing by such a value.
            if (Size <= 0)
            {
                return 0.0;
            }

            // For example, 512 bytes downloaded of a 1024-byte unit gives 50.0.
            return (double)BytesDownloaded / Size * 100.0;
        }
    }

    public DownloadWorkUnit(int id, long startPosition, long endPosition, string fileUrl, int originalChunkId)
    {
        Id = id;
        StartPosition = startPosition;
        EndPosition = endPosition;
        FileUrl = fileUrl;
        OriginalChunkId = originalChunkId;
    }

    public void MarkInProgress()
    {
        Status = WorkUnitStatus.InProgress;
        StartTime = DateTime.Now;
    }

    public void MarkCompleted()
    {
        Status = WorkUnitStatus.Completed;
        CompletionTime = DateTime.Now;
        // Marking the unit complete forces its progress to 100% no matter what BytesDownloaded
        // held before.
        BytesDownloaded = Size;
    }

    public void MarkFailed()
    {
        Status = WorkUnitStatus.Failed;
    }

    /// <summary>
    /// With the default MaxRetries of 3, retries are allowed while RetryCount is 0, 1 or 2.
    /// </summary>
    public bool CanRetry => RetryCount < MaxRetries;

    /// <summary>
    /// The unit is reset to Pending, but BytesDownloaded and StartTime keep their old values.
    /// </summary>
    public void IncrementRetry()
    {
        RetryCount++;
        Status = WorkUnitStatus.Pending;
    }

    public override string ToString()
    {
        return $"WorkUnit {Id} (Chunk {OriginalChunkId}): {StartPosition}-{EndPosition} ({Size} bytes) - {Status} - Retry {RetryCount}/{MaxRetries}";
    }
}
