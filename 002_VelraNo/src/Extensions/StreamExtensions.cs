namespace VelraNo.Extensions;

public static class StreamExtensions
{
    /// <summary>Copies the stream and reports the number of bytes copied so far after each buffer.</summary>
    public static async Task CopyToAsync(this Stream source, Stream destination, int bufferSize, IProgress<long>? progress, CancellationToken cancellationToken = default)
    {
        var buffer = new byte[bufferSize];
        long totalRead = 0;
        int bytesRead;
        while ((bytesRead = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await destination.WriteAsync(buffer.AsMemory(0, bytesRead), cancellationToken);
            totalRead += bytesRead;
            progress?.Report(totalRead);
        }
    }
}
