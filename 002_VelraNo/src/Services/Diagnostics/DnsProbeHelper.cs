/*
 * Times a DNS lookup with a stopwatch and returns the resolved addresses along with the elapsed
 * milliseconds. Any failure, including cancellation, is swallowed and returned as a null address
 * array together with the time spent.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services.Diagnostics;

public sealed class DnsProbeHelper : IDnsProbe
{
    public async Task<(IPAddress[] Addresses, long ElapsedMs)> ResolveAsync(string host, CancellationToken ct)
    {
        var sw = Stopwatch.StartNew();
        try
        {
            var addresses = await Dns.GetHostAddressesAsync(host, ct);
            sw.Stop();
            return (addresses, sw.ElapsedMilliseconds);
        }
        catch
        {
            sw.Stop();
            return (null!, sw.ElapsedMilliseconds);
        }
    }
}
