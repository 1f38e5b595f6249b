using VelraNo.Models;

namespace VelraNo.Services
{
    /// <summary>Network usage of this machine's active interface, one implementation per platform (NetworkInfoService picks it).</summary>
    internal interface INetworkMonitorService : IDisposable
    {
        Task<NetworkModel> GetNetworkInfoAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>A provider that caches what it found (the interface) and can look again.</summary>
    internal interface IRefreshable
    {
        void Refresh();
    }
}
