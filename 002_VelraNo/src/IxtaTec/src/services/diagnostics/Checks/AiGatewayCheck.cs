/*
 * Runs one health probe against the AI gateway and turns its boolean answer into a single
 * translated detail and a Pass or Fail result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks
{
    public sealed class AiGatewayCheck : IDiagnosticCheck
    {
        private readonly IAiGatewayProbe _probe;

        public string Name => "诊断.检查.AiGateway";

        public AiGatewayCheck(IAiGatewayProbe probe) {
            _probe = probe;
        }

        public async Task<DiagnosticResult> RunAsync(CancellationToken ct) {
            // The probe's answer alone decides the output: true gives the healthy text and Pass,
            // and false gives the abnormal text, flagged as a warning, with Fail. Exceptions from
            // the probe propagate to the caller.
            var ok = await _probe.IsHealthyAsync(ct).ConfigureAwait(false);
            var details = new List<DiagnosticDetail>
            {
                new DiagnosticDetail(
                    "诊断.详情.AiGateway.Health",
                    ok ? LanguageManager.GetTranslatedText("诊断.详情.AiGateway.健康")
                       : LanguageManager.GetTranslatedText("诊断.详情.AiGateway.异常"),
                    IsWarning: !ok)
            };
            return new DiagnosticResult(Name, details,
                ok ? DiagnosticLevel.Pass : DiagnosticLevel.Fail);
        }
    }
}
