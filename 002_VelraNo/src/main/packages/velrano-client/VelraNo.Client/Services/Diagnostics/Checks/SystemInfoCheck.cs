/*
 * Reports three informational details: OS version, CPU architecture combined with the processor
 * count, and application version. It never raises a warning, and the level is always Ok.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class SystemInfoCheck : IDiagnosticCheck
{
    private readonly ISystemInfoSource systemInfo;

    public string Name
    {
        get
        {
            return daa.eqy.aXX();
        }
    }

    public SystemInfoCheck(ISystemInfoSource sys)
    {
        systemInfo = sys;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>
        {
            new DiagnosticDetail(daa.eqy.cdM(), systemInfo.OsVersion),
            new DiagnosticDetail(daa.eqy.cdm(), $"{systemInfo.CpuArchitecture}{daa.eqy.cdN()}{systemInfo.ProcessorCount}"),
            new DiagnosticDetail(daa.eqy.Mk(), systemInfo.AppVersion)
        };
        return Task.FromResult(new DiagnosticResult(Name, details, DiagnosticLevel.Ok));
    }
}
