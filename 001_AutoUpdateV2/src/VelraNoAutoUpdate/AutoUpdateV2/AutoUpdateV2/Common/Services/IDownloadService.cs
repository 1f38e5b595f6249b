using System;
using System.Collections.Generic;
using Common.AutoUpdate.Models;
using VelraNo.Models;

namespace Common.AutoUpdate.Services;

public interface IDownloadService
{
    event Action<DownloadStatistics>? ProgressChanged;

    event Action<DownloadStatus>? StatusChanged;

    event Action? DownloadCompleted;

    DownloadStatistics CurrentStatistics { get; }

    DownloadStatus Status { get; }

    /// <summary>更新数据库时使用的密钥</summary>
    string DbKey { get; set; }

    /// <summary>继续（或重新开始）当前下载</summary>
    void Start();

    /// <summary>下载 url 到 zipPath，校验 fileHash 后解压到 applyDir，再更新 dbs</summary>
    void Start(string url, string zipPath, string applyDir, string fileHash, List<UpdateDbInfo> dbs);

    /// <summary>暂停当前下载（已下载的部分保留，Start 时续传）</summary>
    void Stop();

    /// <summary>丢弃已下载的部分，从头下载</summary>
    void Restart();
}
