/*
 * Calls the injected detection delegate once per run and reports three details: install state,
 * current version or a fallback text when it is null, and whether the bridge is reachable. The
 * state and bridge details are flagged as warnings when they fail. The overall level depends only
 * on the install state, so an unreachable bridge alone still gives Ok.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class McpServerCheck : IDiagnosticCheck
{
    private readonly Func<McpInstallStatus> detectStatus;

    public string Name
    {
        get
        {
            return daa.eqy.axE();
        }
    }

    public McpServerCheck(Func<McpInstallStatus> detect)
    {
        detectStatus = detect;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        // Detection runs synchronously on the calling thread, and the token is not consulted.
        McpInstallStatus mcpInstallStatus = detectStatus();
        List<DiagnosticDetail> details = new List<DiagnosticDetail>
        {
            new DiagnosticDetail(daa.eqy.cdD(), mcpInstallStatus.State.ToString(), mcpInstallStatus.State != McpInstallState.Installed),
            new DiagnosticDetail(daa.eqy.cdd(), mcpInstallStatus.CurrentVersion ?? daa.eqy.cdE()),
            new DiagnosticDetail(daa.eqy.cde(), mcpInstallStatus.BridgeReachable ? LanguageManager.GetTranslatedText(daa.eqy.cdf()) : LanguageManager.GetTranslatedText(daa.eqy.cdF()), !mcpInstallStatus.BridgeReachable)
        };
        bool isInstalled = mcpInstallStatus.State == McpInstallState.Installed;
        return Task.FromResult(new DiagnosticResult(Name, details, isInstalled ? DiagnosticLevel.Ok : DiagnosticLevel.Warning));
    }
}
