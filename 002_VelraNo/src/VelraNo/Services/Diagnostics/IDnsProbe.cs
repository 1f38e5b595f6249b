/*
 * Resolves a host name cancellably, returning the addresses together with an elapsed milliseconds
 * value.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services.Diagnostics
{
    public interface IDnsProbe
    {
        Task<(IPAddress[] Addresses, long ElapsedMs)> ResolveAsync(string host, CancellationToken ct);
    }
}
