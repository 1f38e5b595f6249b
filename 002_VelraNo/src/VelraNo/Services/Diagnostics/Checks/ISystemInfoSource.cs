/*
 * Read-only system facts: OS version, CPU architecture, processor count and app version.
 */
namespace VelraNo.Services.Diagnostics.Checks
{
    public interface ISystemInfoSource
    {
        string OsVersion { get; }
        string CpuArchitecture { get; }
        int ProcessorCount { get; }
        string AppVersion { get; }
    }
}
