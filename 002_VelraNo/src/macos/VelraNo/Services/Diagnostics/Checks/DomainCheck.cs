/*
 * Confirms that each expected domain points at one specific address, compared against the same eqy
 * value in both places. It first checks the hosts entries, which are read once, then the live
 * resolution, which is done per domain. The hosts failure is reported in preference to the
 * resolution failure, so each domain gets exactly one row. Any failing domain makes the result
 * Critical; an empty domain list gives Passed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using daa;
using VelraNo.Models.Diagnostics;
using VelraNo.Helpers;
using VelraNo.Services.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>Verifies the hosts entry of each expected domain and then resolves the domain through the OS resolver,
///  expecting the same local address in both places.</summary>
public sealed class DomainCheck : IDiagnosticCheck
{
    private readonly IReadOnlyList<string> _expectedDomains;
    private readonly IHostsReader _hosts;
    private readonly IDnsProbe _dns;

    public string Name => eqy.axF();
    public DomainCheck(IReadOnlyList<string> expectedDomains, IHostsReader hosts, IDnsProbe dns)
    { _expectedDomains = expectedDomains; _hosts = hosts; _dns = dns; }

    public async Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        var details = new List<DiagnosticDetail>();
        var failed = false;
        var dnsEntries = _hosts.GetHosts();
        // Domains are grouped case-insensitively, so a domain that is missing from the hosts
        // entries gives an empty sequence rather than an error, and inHosts becomes false.
        var dnsByDomain = dnsEntries.ToLookup(e => e.Domain, e => e.IpAddress, System.StringComparer.OrdinalIgnoreCase);
        foreach (var domain in _expectedDomains)
        {
            ct.ThrowIfCancellationRequested();
            var inHosts = dnsByDomain[domain].Any(ip => ip == eqy.uM());
            // Resolution runs even when the hosts check has already failed; its result is then
            // only used when the hosts entry is present.
            var (resolved, _) = await _dns.ResolveAsync(domain, ct);
            // Addresses are compared as text, so only the exact string form of the expected
            // address matches.
            var loopback = resolved is { } ips && ips.Any(ip => ip.ToString() == eqy.uM());

            if (!inHosts)
            {
                failed = true;
                details.Add(new DiagnosticDetail(domain, LanguageManager.GetTranslatedText(eqy.Dbt()), true));
            }
            else if (!loopback)
            {
                failed = true;
                details.Add(new DiagnosticDetail(domain, LanguageManager.GetTranslatedText(eqy.DbU()), true));
            }
            else
            {
                details.Add(new DiagnosticDetail(domain, LanguageManager.GetTranslatedText(eqy.Dbu()), false));
            }
        }
        return new DiagnosticResult(Name, details, failed ? DiagnosticLevel.Critical : DiagnosticLevel.Passed);
    }
}
