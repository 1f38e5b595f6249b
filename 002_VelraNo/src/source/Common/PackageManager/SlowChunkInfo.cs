/*
 * Holds download figures for one chunk (speeds, byte counts, progress, running time); setters
 * store values unchecked.
 */
namespace VelraNo.PackageManager;
public class SlowChunkInfo
{
    public int ChunkId { get; set; }
    public double CurrentSpeed { get; set; }
    public double AverageSpeed { get; set; }
    public long BytesDownloaded { get; set; }
    public long BytesRemaining { get; set; }
    public double ProgressPercentage { get; set; }
    public double RunningTime { get; set; }
}
