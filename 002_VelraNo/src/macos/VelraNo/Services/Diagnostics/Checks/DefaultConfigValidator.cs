/*
 * Checks one service's configuration by starting that service's own executable with arguments
 * built from the application base path. It then judges the result from the exit code and output.
 * Validate picks the executable and arguments by comparing the service name against three values
 * from eqy, and RunValidate runs the process with a five-second limit. Both methods report every
 * problem through the out message and a false return, not by throwing. A missing executable, a
 * timeout, a launch error or a non-zero exit each yields a message.
 */
using System;
using System.Diagnostics;
using daa;
using System.IO;
using VelraNo.Helpers;
using VelraNo.Services.Diagnostics;
using VelraNo.Utils;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>
/// Validates a service's configuration by running the service binary's own check command.
/// Services without such a check are reported as valid.
/// </summary>
public sealed class DefaultConfigValidator : IConfigValidator
{
    public bool Validate(string serviceName, out string? message)
    {
        try
        {
            // A null name becomes empty and so falls through to the unmatched branch, which
            // reports valid with a null message.
            var name = serviceName ?? string.Empty;
            if (name == eqy.pF())
            {
                var exe = PathConvertor.GetFullPath(eqy.aeO(), eqy.pF(), eqy.aYP());
                var args = eqy.CtT() + AppSettings.basePath + eqy.aYR() + PathConvertor.GetFullPath(eqy.ajW(), eqy.pF(), eqy.aYr()) + eqy.aFR();
                return RunValidate(exe, args, out message);
            }
            if (name == eqy.pf())
            {
                var exe = PathConvertor.GetFullPath(eqy.aeO(), eqy.pf(), eqy.aeN(), eqy.BAh());
                return RunValidate(exe, eqy.aFP(), out message);
            }
            if (name == eqy.pG())
            {
                var exe = PathConvertor.GetFullPath(eqy.aeO(), eqy.pG(), eqy.aYD());
                var ini = eqy.Ctp() + PathConvertor.GetFullPath(eqy.ajW(), eqy.pG(), eqy.aYE()) + eqy.aFR();
                return RunValidate(exe, ini, out message);
            }
            message = null;
            return true;
        }
        catch (Exception e)
        {
            message = LanguageManager.GetTranslatedText(eqy.cDy()) + eqy.WK() + e.Message;
            return false;
        }
    }

    private static bool RunValidate(string exe, string args, out string? message)
    {
        // Checked first so a missing binary gives a clear message naming the path rather than a
        // launch exception.
        if (!File.Exists(exe))
        {
            message = LanguageManager.GetTranslatedText(eqy.cDZ()) + eqy.WK() + exe;
            return false;
        }
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = exe,
                Arguments = args,
                WorkingDirectory = AppSettings.basePath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var p = new Process { StartInfo = psi };
            p.Start();
            // Both streams are read asynchronously before waiting, so a child that fills one pipe
            // buffer cannot block while the parent waits for it to exit.
            var stdoutTask = p.StandardOutput.ReadToEndAsync();
            var stderrTask = p.StandardError.ReadToEndAsync();
            // The limit is 5000 ms; on timeout the process is killed where possible, and a failed
            // kill is ignored.
            if (!p.WaitForExit(5000))
            {
                try { p.Kill(); } catch { }
                message = LanguageManager.GetTranslatedText(eqy.cDz());
                return false;
            }
            var stdout = stdoutTask.Result;
            var stderr = stderrTask.Result;
            var ok = p.ExitCode == 0;
            var combined = (stdout + eqy.aGS() + stderr).Trim();
            // When stdout and stderr are both empty after trimming, a fixed fallback is used; on
            // failure the fallback ends with the exit code, e.g. an exit code of 2 gives that text
            // followed by "2".
            message = ok
                ? (combined.Length > 0 ? combined : eqy.rL())
                : (combined.Length > 0 ? combined : eqy.cdA() + p.ExitCode);
            return ok;
        }
        catch (Exception e)
        {
            message = LanguageManager.GetTranslatedText(eqy.cda()) + eqy.WK() + e.Message;
            return false;
        }
    }
}
