/*
 * Supplies network usage through one monitor chosen by platform. NetworkInfoService picks a
 * Windows, Linux or macOS provider in its constructor and forwards reads to it. It passes Refresh
 * on only when the provider supports it and disposes the provider with itself. NetworkModel
 * carries one reading, and only its two speeds raise change notifications.
 */
using System.Runtime;

using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Services;
using System.Runtime.InteropServices;

namespace VelraNo.Models;

public class NetworkModel : ObservableObject
{
    private long _uploadSpeed;
    private long _downloadSpeed;

    public string InterfaceName { get; set; }
    public string IpAddress { get; set; }
    public long UploadSpeed { get => _uploadSpeed; set => SetProperty(ref _uploadSpeed, value); }
    public long DownloadSpeed { get => _downloadSpeed; set => SetProperty(ref _downloadSpeed, value); }
    public DateTime Timestamp { get; set; }
}

/// <summary>
/// 跨平台网络信息服务 - 主类
/// </summary>
public class NetworkInfoService : IDisposable
{
    private readonly INetworkMonitorService _platformProvider;

    public NetworkInfoService()
    {
        // The provider is fixed for the object's lifetime. On any other OS the constructor throws
        // NotSupportedException, so no instance exists without a provider.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            _platformProvider = new NetworkMonitorService();
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            _platformProvider = new NetworkMonitorService_Linux();
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            _platformProvider = new NetworkMonitorService_macOS();
        else
            throw new NotSupportedException("不支持的操作系统");
    }

    public async Task<NetworkModel> GetNetworkUsageAsync(
        CancellationToken cancellationToken = default)
    {
        return await _platformProvider.GetNetworkInfoAsync(cancellationToken);
    }

    /// <summary>
    /// Does nothing when the provider does not implement IRefreshable.
    /// </summary>
    public void Refresh()
    {
        // 刷新缓存，强制下次获取最新数据
        if (_platformProvider is IRefreshable refreshable)
        {
            refreshable.Refresh();
        }
    }

    public void Dispose()
    {
        _platformProvider?.Dispose();
    }
}
