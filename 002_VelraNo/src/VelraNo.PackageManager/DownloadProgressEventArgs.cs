/*
 * Event data for download progress: bytes done, total bytes, percentage and speed, stored exactly
 * as the caller passes them, with no computation or checks.
 */
using System;

namespace VelraNo.PackageManager;

public class DownloadProgressEventArgs(long bytesDownloaded, long totalBytes, double progressPercentage, double downloadSpeed) : EventArgs
{
    public long BytesDownloaded { get; } = bytesDownloaded;
    public long TotalBytes { get; } = totalBytes;
    public double ProgressPercentage { get; } = progressPercentage;
    public double DownloadSpeed { get; } = downloadSpeed;
}
