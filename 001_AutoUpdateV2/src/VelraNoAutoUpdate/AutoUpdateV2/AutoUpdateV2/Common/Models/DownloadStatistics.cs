using CommunityToolkit.Mvvm.ComponentModel;

namespace Common.AutoUpdate.Models;

/// <summary>
/// 当前下载的统计信息（版本、字节数、进度、速度）
/// </summary>
public partial class DownloadStatistics : ObservableObject
{
    [ObservableProperty] private string _version = string.Empty;

    [ObservableProperty] private long _downloadedBytes;

    [ObservableProperty] private long _totalBytes;

    /// <summary>进度（0-100）</summary>
    [ObservableProperty] private double _progress;

    /// <summary>速度（KB/s）</summary>
    [ObservableProperty] private double _speed;
}
