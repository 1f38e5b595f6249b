/*
 * Cancellable ping of a Redis host and port, taking a nullable password.
 */
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Services.Diagnostics
{
    public interface IRedisProbe
    {
        Task<bool> PingAsync(string host, int port, string? password, CancellationToken ct);
    }
}
