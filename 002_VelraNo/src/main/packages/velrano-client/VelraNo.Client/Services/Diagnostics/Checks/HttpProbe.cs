using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class HttpProbe : IHttpProbe
{
    public async Task<(int Status, string Body)?> GetAsync(string url, CancellationToken ct)
    {
        // Swallowing every exception except caller cancellation and returning null lets
        // the caller distinguish "cancelled" (must propagate) from "site not
        // reachable".
        try
        {
            using HttpClient client = new();
            // A timeout surfaces as a cancellation exception while ct is not cancelled. It
            // therefore falls to the catch-all and yields null.
            client.Timeout = TimeSpan.FromSeconds(3);
            using HttpResponseMessage resp = await client.GetAsync(url, ct);
            // Non-success status codes still return status and body; only exceptions yield null.
            string body = await resp.Content.ReadAsStringAsync(ct);
            return ((int)resp.StatusCode, body);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch
        {
            return null;
        }
    }
}
