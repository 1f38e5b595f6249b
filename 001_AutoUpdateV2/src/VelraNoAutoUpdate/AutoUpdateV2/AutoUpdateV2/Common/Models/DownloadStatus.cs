namespace Common.AutoUpdate.Models;

/// <summary>
/// 下载状态；顺序有意义：Paused 及之前的状态都可以开始下载
/// </summary>
public enum DownloadStatus
{
    None,
    Stopped,
    Failed,
    Paused,
    Running,
    Completed
}
