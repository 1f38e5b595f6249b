/*
 * Checks the local demo site in two independent steps: a scan of running processes for any of four
 * server names, then an HTTP GET to a URL built from the injected domain. Each step adds one
 * detail row. Only the HTTP step decides the overall level: a missing server process is flagged in
 * its row but still allows a Passed result.
 */
using System;using daa;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;
using VelraNo.Services.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>
/// Checks that a known web server process is running and that the demo site answers with HTTP 200.
/// </summary>
public sealed class DemoWebsiteCheck : IDiagnosticCheck
{
    private static readonly string[] _serverProcesses =
        { eqy.cdB(), eqy.cdb(), eqy.cdC(), eqy.cdc() };
    private readonly string _domain;
    private readonly IHttpProbe _http;

    public string Name => eqy.axf();

    public DemoWebsiteCheck(string domain, IHttpProbe http) { _domain = domain; _http = http; }

    public async Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var details = new List<DiagnosticDetail>();
        var failed = false;

        // 1. Process check
        var processFound = false;
        try
        {
            processFound = Process.GetProcesses().Any(p =>
            {
                // Names match as case-insensitive substrings; a process whose name cannot be read
                // counts as no match instead of aborting the scan.
                try { return p.ProcessName != null && _serverProcesses.Any(name => p.ProcessName.Contains(name, StringComparison.OrdinalIgnoreCase)); }
                catch { return false; }
            });
        }
        catch { /* best-effort */ }
        // The process row's failure flag is not copied into failed, so it never changes the
        // overall level.
        details.Add(new DiagnosticDetail(eqy.Dbp(), processFound ? LanguageManager.GetTranslatedText(eqy.Dbq()) : LanguageManager.GetTranslatedText(eqy.DbQ()), !processFound));

        // 2. HTTP request check
        ct.ThrowIfCancellationRequested();
        var hit = await _http.GetAsync(eqy.CSO() + _domain + eqy.qL(), ct);
        // A null result means no response at all; any other status, including redirects, fails
        // with the status shown.
        if (hit is { } probe && probe.Status == 200)
            details.Add(new DiagnosticDetail(eqy.DbR(), eqy.Dbr() + probe.Body.Length + eqy.DbS(), false));
        else
        {
            failed = true;
            details.Add(new DiagnosticDetail(eqy.DbR(), hit is null ? LanguageManager.GetTranslatedText(eqy.cdF()) : eqy.aGY() + hit.Value.Status, true));
        }

        return new DiagnosticResult(Name, details, failed ? DiagnosticLevel.Critical : DiagnosticLevel.Passed);
    }
}
