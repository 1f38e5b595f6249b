using System.Runtime.InteropServices;

namespace VelraNo.Utils
{
    // Facts about this machine.
    public partial class SystemInfo
    {
        public static SystemInfo Instance { get; } = new SystemInfo();

        // Architecture of the running process: x64, arm64, x86, …
        public string ExecArchitecture { get; } = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
    }
}
