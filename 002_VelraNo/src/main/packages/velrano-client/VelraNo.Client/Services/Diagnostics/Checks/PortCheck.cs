/*
 * Checks each configured service port for a process other than this application holding it. Each
 * port gets one detail: a warning showing the occupant's PID and name, or a translated free text.
 * The level becomes Warning if any port is taken. An empty port list yields Ok with no details.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class PortCheck : IDiagnosticCheck
{
    private readonly IReadOnlyList<(string Service, int Port)> ports;

    private readonly IPortProbe portProbe;

    public string Name
    {
        get
        {
            return daa.eqy.aXy();
        }
    }

    public PortCheck(IReadOnlyList<(string, int)> ports, IPortProbe probe)
    {
        this.ports = ports;
        portProbe = probe;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>();
        bool hasConflict = false;
        foreach (var (service, port) in ports)
        {
            // Cancellation throws rather than returning a partial result.
            ct.ThrowIfCancellationRequested();
            var (occupantPid, occupantName) = portProbe.GetForeignOccupant(port);
            // A conflict is decided by the PID alone; the name only feeds the message.
            if (occupantPid.HasValue)
            {
                hasConflict = true;
                details.Add(new DiagnosticDetail($"{service}{daa.eqy.cdG()}{port}", $"{LanguageManager.GetTranslatedText(daa.eqy.cdg())}{daa.eqy.cdH()}{occupantPid}{daa.eqy.pO()}{occupantName}", IsWarning: true));
            }
            else
            {
                details.Add(new DiagnosticDetail($"{service}{daa.eqy.cdG()}{port}", LanguageManager.GetTranslatedText(daa.eqy.bOo())));
            }
        }
        DiagnosticLevel level = hasConflict ? DiagnosticLevel.Warning : DiagnosticLevel.Ok;
        return Task.FromResult(new DiagnosticResult(Name, details, level));
    }
}
