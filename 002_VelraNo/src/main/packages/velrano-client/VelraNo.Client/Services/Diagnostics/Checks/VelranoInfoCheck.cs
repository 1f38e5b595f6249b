/*
 * Reports the application version and whether it runs with administrator rights. A non-admin run
 * flags that detail but keeps the level Ok. The admin flag is fixed at construction, so a later
 * change in elevation is not seen.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class VelranoInfoCheck : IDiagnosticCheck
{
    private readonly ISystemInfoSource systemInfo;

    private readonly bool isAdmin;

    public string Name
    {
        get
        {
            return daa.eqy.aXY();
        }
    }

    public VelranoInfoCheck(ISystemInfoSource sys, bool isAdmin)
    {
        systemInfo = sys;
        this.isAdmin = isAdmin;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>
        {
            new DiagnosticDetail(daa.eqy.cdJ(), systemInfo.AppVersion),
            new DiagnosticDetail(daa.eqy.cdj(), isAdmin ? LanguageManager.GetTranslatedText(daa.eqy.cdk()) : LanguageManager.GetTranslatedText(daa.eqy.cdK()), !isAdmin)
        };
        return Task.FromResult(new DiagnosticResult(Name, details, DiagnosticLevel.Ok));
    }
}
