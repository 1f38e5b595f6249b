/*
 * Exposes host and application details for diagnostics. Processor count comes straight from
 * Environment, and the rest comes from one SystemInfo created with this source.
 */
using daa;
using System;
using VelraNo.Utils;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class DefaultSystemInfoSource : ISystemInfoSource
{
    private readonly SystemInfo _info = new();
    public string OsVersion => _info.OsVersion;
    public string CpuArchitecture => _info.CpuArchitecture;
    public int ProcessorCount => Environment.ProcessorCount;
    public string AppVersion => _info.AppVersion;
}
