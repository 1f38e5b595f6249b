using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // Starts a process without the manager's elevated rights. Servers such as PostgreSQL refuse to run as
    // an administrator (Windows) or as root (Unix).
    // Windows: the command is launched through `runas /trustlevel:0x20000` (basic user token).
    // Unix: when running as root the command is launched through `runuser -u <user> --`, the user being
    // "postgres" when it exists, else "nobody".
    public static class ProcessPrivilegeHelper
    {
        [DllImport("libc", EntryPoint = "geteuid")]
        private static extern uint SysGetEuid();

        public static bool IsElevated
        {
            get
            {
                try
                {
                    if (OperatingSystem.IsWindows())
                    {
                        using var identity = WindowsIdentity.GetCurrent();
                        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                    }

                    return SysGetEuid() == 0;
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ProcessPrivilege] Cannot determine elevation: {ex.Message}");
                    return false;
                }
            }
        }

        // Account the unprivileged processes run as on Unix.
        public static string UnprivilegedUser
        {
            get
            {
                try
                {
                    if (File.Exists("/etc/passwd") &&
                        File.ReadLines("/etc/passwd").Any(l => l.StartsWith("postgres:", StringComparison.Ordinal)))
                    {
                        return "postgres";
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ProcessPrivilege] Cannot read /etc/passwd: {ex.Message}");
                }
                return "nobody";
            }
        }

        // Runs the launcher and waits for it (bounded by timeoutMs). A launcher that is still running when the
        // time is up is left running and counted as started.
        public static (bool success, int exitCode, string output, string errorMessage) RunUnprivilegedAndWait(
            string executablePath, string arguments, string workingDirectory,
            IReadOnlyDictionary<string, string>? environmentOverrides, int timeoutMs)
        {
            var startInfo = new ProcessStartInfo
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Directory.Exists(workingDirectory) ? workingDirectory : Environment.CurrentDirectory,
            };

            if (OperatingSystem.IsWindows())
            {
                if (IsElevated)
                {
                    startInfo.FileName = "runas";
                    startInfo.Arguments = "/trustlevel:0x20000 \"" + BuildWindowsCommand(executablePath, arguments, workingDirectory, environmentOverrides).Replace("\"", "\\\"") + "\"";
                }
                else
                {
                    startInfo.FileName = executablePath;
                    startInfo.Arguments = arguments;
                }
            }
            else if (IsElevated)
            {
                startInfo.FileName = "runuser";
                startInfo.ArgumentList.Add("-u");
                startInfo.ArgumentList.Add(UnprivilegedUser);
                startInfo.ArgumentList.Add("--");
                startInfo.ArgumentList.Add(executablePath);
                foreach (var argument in SplitArguments(arguments))
                {
                    startInfo.ArgumentList.Add(argument);
                }
            }
            else
            {
                startInfo.FileName = executablePath;
                startInfo.Arguments = arguments;
            }

            if (environmentOverrides != null)
            {
                foreach (var env in environmentOverrides)
                {
                    startInfo.Environment[env.Key] = env.Value;
                }
            }

            var output = new StringBuilder();
            var errors = new StringBuilder();
            try
            {
                using var process = new Process { StartInfo = startInfo };
                process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (errors) errors.AppendLine(e.Data); };

                DebugLog.Log($"[ProcessPrivilege] Launching unprivileged: {startInfo.FileName} {startInfo.Arguments}{string.Join(' ', startInfo.ArgumentList)}");
                if (!process.Start())
                {
                    return (false, -1, string.Empty, $"Failed to start {executablePath}");
                }
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                if (!process.WaitForExit(timeoutMs))
                {
                    DebugLog.Log($"[ProcessPrivilege] Launcher still running after {timeoutMs} ms, leaving it running");
                    return (true, 0, output.ToString(), string.Empty);
                }
                // No parameterless WaitForExit: a server the launcher left running keeps the output pipes open.
                var exitCode = process.ExitCode;
                var stdErr = errors.ToString().Trim();
                return exitCode == 0
                    ? (true, exitCode, output.ToString(), string.Empty)
                    : (false, exitCode, output.ToString(), string.IsNullOrEmpty(stdErr) ? $"Exit code {exitCode}" : stdErr);
            }
            catch (Exception ex)
            {
                return (false, -1, output.ToString(), ex.Message);
            }
        }

        private static string BuildWindowsCommand(string executablePath, string arguments, string workingDirectory,
            IReadOnlyDictionary<string, string>? environmentOverrides)
        {
            var command = new StringBuilder("cmd /c ");
            if (environmentOverrides != null)
            {
                foreach (var env in environmentOverrides)
                {
                    command.Append($"set \"{env.Key}={env.Value}\"&& ");
                }
            }
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                command.Append($"cd /d \"{workingDirectory}\"&& ");
            }
            command.Append($"\"{executablePath}\" {arguments}");
            return command.ToString();
        }

        // Splits a command line into arguments (double quotes group, as the services' argument strings use them).
        internal static List<string> SplitArguments(string? arguments)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(arguments))
            {
                return result;
            }

            var current = new StringBuilder();
            bool inQuotes = false, hasToken = false;
            foreach (var c in arguments)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasToken = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (hasToken)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                        hasToken = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasToken = true;
                }
            }
            if (hasToken)
            {
                result.Add(current.ToString());
            }
            return result;
        }
    }
}
