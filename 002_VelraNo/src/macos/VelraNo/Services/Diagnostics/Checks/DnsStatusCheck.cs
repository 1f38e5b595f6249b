using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using daa;
using VelraNo.Models.Diagnostics;
using VelraNo.Helpers;
using VelraNo.Services.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>
/// Resolves each public domain through DNS and reports the first address and the time taken.
/// </summary>
public sealed class DnsStatusCheck : IDiagnosticCheck
{
    private readonly IReadOnlyList<string> _publicDomains;
    private readonly IDnsProbe _probe;
    public string Name => eqy.aXz();
    public DnsStatusCheck(IReadOnlyList<string> publicDomains, IDnsProbe probe) { _publicDomains = publicDomains; _probe = probe; }

    /// <summary>
    /// Resolves the domains one at a time in list order, checking cancellation before each. A null
    /// or empty address list marks that domain and makes the whole result Critical. Otherwise the
    /// row shows the first address followed by the elapsed value. An empty domain list gives Passed
    /// with no rows.
    /// </summary>
    public async Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        var details = new List<DiagnosticDetail>();
        var failed = false;
        foreach (var domain in _publicDomains)
        {
            ct.ThrowIfCancellationRequested();
            var (resolved, elapsed) = await _probe.ResolveAsync(domain, ct);
            var firstIp = resolved;
            if (firstIp == null || firstIp.Length == 0)
            {
                failed = true;
                details.Add(new DiagnosticDetail(domain, LanguageManager.GetTranslatedText(eqy.Dbs()), true));
            }
            else
            {
                details.Add(new DiagnosticDetail(domain, firstIp[0] + eqy.aee() + elapsed + eqy.DbT(), false));
            }
        }
        return new DiagnosticResult(Name, details, failed ? DiagnosticLevel.Critical : DiagnosticLevel.Passed);
    }
}
