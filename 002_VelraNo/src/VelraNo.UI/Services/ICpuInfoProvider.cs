using VelraNo.Models;

namespace VelraNo.Services.CpuInfoProvider;

/// <summary>CPU usage of this machine, one implementation per platform (CpuInfoService picks it).</summary>
public interface ICpuInfoProvider
{
    Task<CpuModel> GetCpuUsageAsync();
}
