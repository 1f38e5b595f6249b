using System;
using System.Runtime.InteropServices;
using System.Threading;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // Asks a running MySQL-family server (mysqld / mariadbd) to shut down on its own, so the
    // database is closed cleanly before any forced termination.
    // Windows: mysqld waits on the named event "MySQLShutdown<pid>"; setting it starts the shutdown.
    // Unix: mysqld shuts down cleanly on SIGTERM.
    public static class MySqlShutdownEvent
    {
        public readonly record struct SignalResult(bool Signaled, string EventName);

        private const int SIGTERM = 15;

        [DllImport("libc", EntryPoint = "kill", SetLastError = true)]
        private static extern int SysKill(int pid, int sig);

        public static bool IsMySqlFamily(string? serviceTypeOrName)
        {
            if (string.IsNullOrWhiteSpace(serviceTypeOrName))
            {
                return false;
            }

            return serviceTypeOrName.Contains("mysql", StringComparison.OrdinalIgnoreCase)
                || serviceTypeOrName.Contains("mariadb", StringComparison.OrdinalIgnoreCase);
        }

        public static SignalResult TrySignal(int processId)
        {
            if (OperatingSystem.IsWindows())
            {
                var eventName = "MySQLShutdown" + processId;
                try
                {
                    if (EventWaitHandle.TryOpenExisting(eventName, out var handle))
                    {
                        using (handle)
                        {
                            handle.Set();
                        }
                        return new SignalResult(true, eventName);
                    }

                    DebugLog.Log($"[MySqlShutdownEvent] Event '{eventName}' does not exist");
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[MySqlShutdownEvent] Failed to signal '{eventName}': {ex.Message}");
                }
                return new SignalResult(false, eventName);
            }

            try
            {
                if (SysKill(processId, SIGTERM) == 0)
                {
                    return new SignalResult(true, "SIGTERM");
                }

                DebugLog.Log($"[MySqlShutdownEvent] kill({processId}, SIGTERM) failed, errno {Marshal.GetLastPInvokeError()}");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[MySqlShutdownEvent] Failed to send SIGTERM to {processId}: {ex.Message}");
            }
            return new SignalResult(false, "SIGTERM");
        }
    }
}
