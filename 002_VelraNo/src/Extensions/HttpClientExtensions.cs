/*
 * Streams the body of an HTTP GET into a caller's stream, optionally requesting only a byte range.
 */
namespace VelraNo.Extensions;

public static class HttpClientExtensions
{
    public static async Task DownloadAsync(
        this HttpClient client,
        string requestUri,
        Stream destination,
        IProgress<long>? progress = null,
        CancellationToken cancellationToken = default,
        long startPosition = 0,
        long? endPosition = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

        // Start 0 with no end sends no Range header, so the whole body comes back; start 100 and
        // end 199 asks for those 100 bytes inclusive.
        if (startPosition > 0 || endPosition.HasValue)
        {
            request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(startPosition, endPosition);
        }

        // Returns once the headers arrive, so the body is streamed rather than buffered in memory.
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        // Throws for a non-success status before any bytes reach the destination.
        response.EnsureSuccessStatusCode();

        using var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        await contentStream.CopyToAsync(destination, 81920, progress, cancellationToken);
    }
}
