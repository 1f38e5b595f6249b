using System.Reflection;
using System.Runtime.InteropServices;

namespace VelraNo.Utils
{
    // The app's and the machine's versions, sent along with requests to the package and model servers.
    public partial class SystemInfo
    {
        private static readonly Version? EntryVersion = (Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly).GetName().Version;

        public string AppVersion { get; } = EntryVersion is { } v ? $"{v.Major}.{v.Minor}.{Math.Max(v.Build, 0)}" : "0.0.0";

        public string AppBuildVersion { get; } = EntryVersion?.ToString() ?? "0.0.0.0";

        public string OsVersion { get; } = RuntimeInformation.OSDescription;

        public string CpuArchitecture { get; } = RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
    }
}
