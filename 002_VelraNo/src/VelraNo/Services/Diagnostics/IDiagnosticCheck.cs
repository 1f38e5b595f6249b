/*
 * One named diagnostic check that runs asynchronously and cancellably, yielding a
 * DiagnosticResult.
 */
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics
{
    public interface IDiagnosticCheck
    {
        string Name { get; }

        Task<DiagnosticResult> RunAsync(CancellationToken ct);
    }
}
