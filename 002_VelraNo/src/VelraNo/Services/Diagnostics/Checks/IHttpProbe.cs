/*
 * Cancellable GET whose whole status-and-body tuple is nullable, so a call may return nothing.
 */
using System.Threading.Tasks;
using System.Threading;

namespace VelraNo.Services.Diagnostics.Checks
{
    public interface IHttpProbe
    {
        Task<(int Status, string Body)?> GetAsync(string url, CancellationToken ct);
    }
}
