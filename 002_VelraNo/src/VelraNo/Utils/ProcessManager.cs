using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VelraNo.Utils
{
    // Process helpers: which process listens on a TCP port, a process's executable, killing by name.
    // Port owners are found through /proc on Linux, `lsof` on macOS and `netstat -ano` on Windows.
    public static partial class ProcessManager
    {
        // Process id of the process that listens on the TCP port, or null when the port is free
        // (or its owner cannot be seen).
        public static int? GetProcessIdByPort(int port)
        {
            if (port <= 0 || port > 65535)
            {
                return null;
            }

            try
            {
                if (OperatingSystem.IsLinux())
                {
                    return FindLinuxListenerPid(port);
                }
                if (OperatingSystem.IsWindows())
                {
                    return FindWindowsListenerPid(port);
                }
                return FindLsofListenerPid(port);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ProcessManager] Failed to find the owner of port {port}: {ex.Message}");
                return null;
            }
        }

        // Process id of a process listening on the port that is not VelraNo itself nor one of the services
        // it runs from its own folder; null when the port is free or held by VelraNo.
        public static int? GetForeignProcessIdByPort(int port)
        {
            var pid = GetProcessIdByPort(port);
            if (!pid.HasValue || pid.Value == Environment.ProcessId)
            {
                return null;
            }

            var path = GetProcessPathByPid(pid.Value);
            if (!string.IsNullOrEmpty(path) && IsUnderVelraNoRoot(path))
            {
                return null;
            }

            return pid;
        }

        // Full path of the process's executable, or null when it cannot be read.
        public static string? GetProcessPathByPid(int pid)
        {
            try
            {
                using var process = Process.GetProcessById(pid);
                var path = process.MainModule?.FileName;
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }
            catch (Exception)
            {
                // fall through to /proc
            }

            try
            {
                if (OperatingSystem.IsLinux())
                {
                    var exe = new FileInfo($"/proc/{pid}/exe").LinkTarget;
                    if (!string.IsNullOrEmpty(exe))
                    {
                        return exe;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ProcessManager] Cannot read the executable of PID {pid}: {ex.Message}");
            }

            return null;
        }

        // Kills every process with this name (without extension).
        public static void KillProcessesByName(string processName, bool waitForExit)
        {
            if (string.IsNullOrWhiteSpace(processName))
            {
                return;
            }

            var name = Path.GetFileNameWithoutExtension(processName);
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    DebugLog.Log($"[ProcessManager] Killing {process.ProcessName} (PID {process.Id})");
                    process.Kill(true);
                    if (waitForExit)
                    {
                        process.WaitForExit(5000);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ProcessManager] Failed to kill {name} (PID {process.Id}): {ex.Message}");
                }
                finally
                {
                    process.Dispose();
                }
            }
        }

        // A process (not started) that runs the command with its output, error and input redirected.
        public static Process GetProcess(string fileName, string arguments)
        {
            return new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                },
                EnableRaisingEvents = true,
            };
        }

        private static bool IsUnderVelraNoRoot(string path)
        {
            var roots = new List<string> { AppContext.BaseDirectory };
            var parent = new DirectoryInfo(AppContext.BaseDirectory).Parent?.FullName;
            if (!string.IsNullOrEmpty(parent))
            {
                roots.Add(parent);
            }

            var comparison = OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return roots.Any(root => path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, comparison));
        }

        // /proc/net/tcp{,6}: find the inode of the listening socket, then the process holding it.
        private static int? FindLinuxListenerPid(int port)
        {
            var inodes = new HashSet<string>();
            foreach (var table in new[] { "/proc/net/tcp", "/proc/net/tcp6" })
            {
                if (!File.Exists(table))
                {
                    continue;
                }

                foreach (var line in File.ReadLines(table).Skip(1))
                {
                    var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 10 || fields[3] != "0A")
                    {
                        continue;
                    }

                    var local = fields[1];
                    var colon = local.LastIndexOf(':');
                    if (colon < 0 ||
                        !int.TryParse(local[(colon + 1)..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var localPort) ||
                        localPort != port)
                    {
                        continue;
                    }

                    if (fields[9] != "0")
                    {
                        inodes.Add(fields[9]);
                    }
                }
            }

            if (inodes.Count == 0)
            {
                return null;
            }

            var targets = new HashSet<string>(inodes.Select(i => $"socket:[{i}]"));
            foreach (var dir in Directory.EnumerateDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(dir), out var pid))
                {
                    continue;
                }

                try
                {
                    foreach (var fd in Directory.EnumerateFileSystemEntries(Path.Combine(dir, "fd")))
                    {
                        var target = new FileInfo(fd).LinkTarget;
                        if (target != null && targets.Contains(target))
                        {
                            return pid;
                        }
                    }
                }
                catch (Exception)
                {
                    // process gone or not ours to inspect
                }
            }

            return null;
        }

        private static int? FindWindowsListenerPid(int port)
        {
            var output = RunAndRead("netstat", "-ano -p TCP") + RunAndRead("netstat", "-ano -p TCPv6");
            foreach (var line in output.Split('\n'))
            {
                var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 5 || !fields[3].Equals("LISTENING", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var local = fields[1];
                var colon = local.LastIndexOf(':');
                if (colon >= 0 && local[(colon + 1)..] == port.ToString(CultureInfo.InvariantCulture) &&
                    int.TryParse(fields[4], out var pid))
                {
                    return pid;
                }
            }

            return null;
        }

        private static int? FindLsofListenerPid(int port)
        {
            var output = RunAndRead("lsof", $"-nP -iTCP:{port} -sTCP:LISTEN -t");
            foreach (var line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(line.Trim(), out var pid))
                {
                    return pid;
                }
            }

            return null;
        }

        private static string RunAndRead(string fileName, string arguments)
        {
            try
            {
                using var process = GetProcess(fileName, arguments);
                process.StartInfo.RedirectStandardInput = false;
                process.Start();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(5000);
                return output;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[ProcessManager] '{fileName} {arguments}' failed: {ex.Message}");
                return string.Empty;
            }
        }
    }
}
