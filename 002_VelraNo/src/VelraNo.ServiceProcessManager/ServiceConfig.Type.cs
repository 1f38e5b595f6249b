using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNo.ServiceProcessManager
{
    // Describes one locally managed service process: how to start it, how to stop it,
    // how to recognise its process and which ports it listens on.
    public partial class ServiceConfig
    {
        // Key used by ServiceManager (matches ServiceItemModel.DisplayName).
        public string Name { get; set; } = string.Empty;

        // Optional label shown in the UI instead of Name.
        public string? UIDisplayName { get; set; }

        public string ServiceType { get; set; } = string.Empty;

        public string? Version { get; set; }

        public string ExecutablePath { get; set; } = string.Empty;

        public string Arguments { get; set; } = string.Empty;

        public string WorkingDirectory { get; set; } = string.Empty;

        // Process name (without extension) of the long-running server process.
        public string ProcessNameMatcher { get; set; } = string.Empty;

        // Full path of the binary the server process runs from, when it differs from ExecutablePath.
        public string? ActualExecutablePath { get; set; }

        public string? StopExecutablePath { get; set; }

        public string? StopArguments { get; set; }

        // Builds the stop arguments when they are needed (e.g. from the current config file).
        public Func<string>? StopArgumentsResolver { get; set; }

        public string? StopWorkingDirectory { get; set; }

        public int? DefaultPort { get; set; }

        // Reads the port the service is configured for; falls back to DefaultPort.
        public Func<int>? PortResolver { get; set; }

        // Further ports the service opens besides its main port.
        public Func<IEnumerable<int>>? AdditionalPortsResolver { get; set; }

        public string? ConfigFilePath { get; set; }

        public Dictionary<string, string>? EnvironmentVariables { get; set; }

        // Start the process without elevation (PostgreSQL refuses to run as an administrator/root).
        public bool RunUnprivileged { get; set; }

        // Folders relative to the VelraNo root, used by the lifecycle handlers.
        public string DataDir { get; set; } = "data";

        public string LogDir { get; set; } = "logs";

        public int? GetEffectivePort()
        {
            if (PortResolver != null)
            {
                try
                {
                    return PortResolver();
                }
                catch (Exception ex)
                {
                    VelraNo.Utils.DebugLog.Log($"[ServiceConfig] Port resolver of '{Name}' failed: {ex.Message}");
                }
            }

            return DefaultPort;
        }

        public IEnumerable<int> GetAllEffectivePorts()
        {
            var ports = new List<int>();
            var mainPort = GetEffectivePort();
            if (mainPort.HasValue && mainPort.Value > 0)
            {
                ports.Add(mainPort.Value);
            }

            if (AdditionalPortsResolver != null)
            {
                try
                {
                    ports.AddRange(AdditionalPortsResolver().Where(p => p > 0));
                }
                catch (Exception ex)
                {
                    VelraNo.Utils.DebugLog.Log($"[ServiceConfig] Additional ports resolver of '{Name}' failed: {ex.Message}");
                }
            }

            return ports.Distinct().ToList();
        }
    }
}
