using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics;

/// <summary>
/// Runs the registered checks sequentially, reporting the 0-based index of
/// the current check via StepChanged before each check. Per-check exceptions
/// are captured as an Error result so the sequence never breaks.
/// CancellationToken is checked BETWEEN steps; an in-flight check is
/// expected to honour its own ct.
/// </summary>
public sealed class DiagnosticsOrchestrator
{
    private readonly IReadOnlyList<IDiagnosticCheck> _checks;

    public DiagnosticsOrchestrator(IReadOnlyList<IDiagnosticCheck> checks)
    {
        _checks = checks;
    }

    public event Action<int>? StepChanged;

    public async Task<IReadOnlyList<DiagnosticResult>> RunAsync(CancellationToken ct)
    {
        var results = new List<DiagnosticResult>(_checks.Count);
        for (int i = 0; i < _checks.Count; i++)
        {
            // A cancelled token stops the run before the next step and returns the results
            // gathered so far.
            if (ct.IsCancellationRequested)
            {
                break;
            }

            StepChanged?.Invoke(i);

            DiagnosticResult result;
            try
            {
                // An OperationCanceledException ends the run only if this token was cancelled; one
                // from elsewhere becomes an Error result. Any other exception raised after
                // cancellation reaches the caller.
                result = await _checks[i].RunAsync(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // Non-cancellation check failure: convert to an Error result
                // so subsequent checks still run.
                var message = LanguageManager.GetTranslatedText("Diagnostic check failed:");
                // The detail is flagged as a warning, so the log export marks it with an asterisk.
                result = new DiagnosticResult(
                    _checks[i].Name,
                    new[]
                    {
                        new DiagnosticDetail(message, ex.Message, true),
                    },
                    DiagnosticLevel.Error);
            }

            results.Add(result);
        }
        return results;
    }
}
