/*
 * For each certificate spec, checks that its file exists and that its CA is installed in the
 * certificate store. The file check is skipped when no path is given. Fully passing specs get a
 * translated OK text. Any spec that fails makes the level Warning and gets a warning detail naming
 * just the failed parts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class RootCertificateCheck : IDiagnosticCheck
{
    private readonly IReadOnlyList<(string Name, string CertPath, string CaName)> specs;

    private readonly ICertificateStoreProbe storeProbe;

    private readonly ICertFileProbe fileProbe;

    public string Name
    {
        get
        {
            return daa.eqy.axa();
        }
    }

    public RootCertificateCheck(IReadOnlyList<(string, string, string)> specs, ICertificateStoreProbe store, ICertFileProbe file)
    {
        this.specs = specs;
        storeProbe = store;
        fileProbe = file;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>();
        bool hasProblem = false;
        foreach (var (certName, certPath, caName) in specs)
        {
            ct.ThrowIfCancellationRequested();
            // A null or empty path counts as a present file, so only the store is checked.
            bool fileOk = string.IsNullOrEmpty(certPath) || fileProbe.Exists(certPath);
            bool isInstalled = storeProbe.IsInstalled(caName);
            if (fileOk && isInstalled)
            {
                details.Add(new DiagnosticDetail(certName, LanguageManager.GetTranslatedText(daa.eqy.cdh())));
                continue;
            }
            hasProblem = true;
            // Each part is added only when it failed. Example: file present but CA missing gives
            // just the not-installed text, and Trim removes the leftover whitespace.
            string problems = ((!fileOk) ? (LanguageManager.GetTranslatedText(daa.eqy.cdI()) + daa.eqy.pO()) : daa.eqy.Px()) + (!isInstalled ? LanguageManager.GetTranslatedText(daa.eqy.cdi()) : daa.eqy.Px());
            details.Add(new DiagnosticDetail(certName, problems.Trim(), IsWarning: true));
        }
        DiagnosticLevel level = hasProblem ? DiagnosticLevel.Warning : DiagnosticLevel.Ok;
        return Task.FromResult(new DiagnosticResult(Name, details, level));
    }
}
