using System.Runtime.InteropServices;
using VelraNo.Services.CpuInfoProvider;

namespace VelraNo.Models;

/// <summary>
/// Chooses a CPU provider for the current OS once, in the constructor, and throws
/// NotSupportedException on any other platform. GetCpuUsageAsync then forwards each call to that
/// provider and returns its sample.
/// </summary>
public class CpuInfoService
{
    private readonly ICpuInfoProvider _provider;

    public CpuInfoService()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            _provider = new WindowsCpuInfoProvider();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            _provider = new LinuxCpuInfoProvider();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            _provider = new MacCpuInfoProvider();
        }
        else
        {
            throw new NotSupportedException(daa.eqy.bqb());
        }
    }

    public async Task<CpuModel> GetCpuUsageAsync()
    {
        return await _provider.GetCpuUsageAsync();
    }
}
