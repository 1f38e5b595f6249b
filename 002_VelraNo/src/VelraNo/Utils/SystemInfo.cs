using System;
using System.Runtime.InteropServices;

namespace VelraNo.Utils
{
    // Facts about this machine.
    public partial class SystemInfo
    {
        private static readonly Lazy<SystemInfo> _instance = new Lazy<SystemInfo>(() => new SystemInfo());

        public static SystemInfo Instance => _instance.Value;

        // Architecture of the running process: x64, arm64, x86, …
        public string ExecArchitecture { get; } = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
    }
}
