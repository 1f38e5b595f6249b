using System.Collections.Concurrent;

namespace VelraNo.PackageManager;

/// <summary>
/// Speed of each chunk of a download (DownloadClient, WorkQueueDownloader): bytes and time per chunk, and a
/// summary line for the log that names the slow chunks.
/// </summary>
public class ChunkSpeedMonitor
{
    private readonly bool _enabled;
    private readonly ConcurrentDictionary<int, SlowChunkInfo> _chunks = new();
    private readonly ConcurrentDictionary<int, DateTime> _startTimes = new();

    public ChunkSpeedMonitor(bool enabled)
    {
        _enabled = enabled;
    }

    public void InitializeChunk(int chunkId, long start, long end)
    {
        if (!_enabled) return;
        _chunks[chunkId] = new SlowChunkInfo { ChunkId = chunkId, BytesRemaining = end - start + 1 };
        _startTimes[chunkId] = DateTime.Now;
    }

    public void UpdateProgress(int chunkId, long bytesDownloaded)
    {
        if (!_enabled || !_chunks.TryGetValue(chunkId, out var chunk)) return;
        var total = chunk.BytesDownloaded + chunk.BytesRemaining;
        var seconds = (DateTime.Now - _startTimes[chunkId]).TotalSeconds;
        chunk.CurrentSpeed = seconds > 0 ? (bytesDownloaded - chunk.BytesDownloaded) / seconds : 0;
        chunk.BytesDownloaded = bytesDownloaded;
        chunk.BytesRemaining = Math.Max(0, total - bytesDownloaded);
        chunk.RunningTime = seconds;
        chunk.AverageSpeed = seconds > 0 ? bytesDownloaded / seconds : 0;
        chunk.ProgressPercentage = total > 0 ? (double)bytesDownloaded / total * 100 : 0;
    }

    public void MarkCompleted(int chunkId)
    {
        if (!_enabled || !_chunks.TryGetValue(chunkId, out var chunk)) return;
        chunk.BytesDownloaded += chunk.BytesRemaining;
        chunk.BytesRemaining = 0;
        chunk.ProgressPercentage = 100;
    }

    public string GetStatsSummary()
    {
        if (!_enabled || _chunks.IsEmpty) return "Chunk speed monitor: no data";
        var chunks = _chunks.Values.OrderBy(c => c.ChunkId).ToList();
        var slowest = chunks.OrderBy(c => c.AverageSpeed).First();
        return $"Chunk speed monitor: {chunks.Count} chunks, {chunks.Count(c => c.BytesRemaining == 0)} completed, " +
               $"average {chunks.Average(c => c.AverageSpeed) / 1024:0.#} KB/s, slowest chunk {slowest.ChunkId} at {slowest.AverageSpeed / 1024:0.#} KB/s";
    }
}
