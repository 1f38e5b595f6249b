using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Common.AutoUpdate.Helpers;
using Common.AutoUpdate.Models;
using Microsoft.Data.Sqlite;
using VelraNo.Models;

namespace Common.AutoUpdate.Services;

/// <summary>
/// 下载更新包（支持续传），校验 SHA-256，解压到程序目录并更新数据库。
/// 事件在调用 Start 时的同步上下文（界面线程）上触发。
/// </summary>
public class DownloadService : IDownloadService
{
    private static readonly HttpClient Http = new();

    private CancellationTokenSource? _cts;
    private Task? _task;
    private SynchronizationContext? _context;
    private string _url = string.Empty;
    private string _zipPath = string.Empty;
    private string _applyDir = string.Empty;
    private string _fileHash = string.Empty;
    private List<UpdateDbInfo> _dbs = new();

    public event Action<DownloadStatistics>? ProgressChanged;
    public event Action<DownloadStatus>? StatusChanged;
    public event Action? DownloadCompleted;

    public DownloadStatistics CurrentStatistics { get; } = new();

    public DownloadStatus Status { get; private set; } = DownloadStatus.None;

    /// <summary>
    /// 数据库密钥。当前没有 SQLCipher 版本的 SQLite，主程序以无密码方式打开数据库，
    /// 所以这里同样不使用密码。
    /// </summary>
    public string DbKey { get; set; } = string.Empty;

    public void Start(string url, string zipPath, string applyDir, string fileHash, List<UpdateDbInfo> dbs)
    {
        _cts?.Cancel();
        _url = url;
        _zipPath = zipPath;
        _applyDir = applyDir;
        _fileHash = fileHash;
        _dbs = dbs ?? new List<UpdateDbInfo>();
        Begin();
    }

    public void Start()
    {
        if (string.IsNullOrEmpty(_url) || Status > DownloadStatus.Paused) return;
        Begin();
    }

    public void Stop()
    {
        if (Status is not (DownloadStatus.Running or DownloadStatus.Paused)) return;
        _cts?.Cancel();
        SetStatus(Status == DownloadStatus.Running ? DownloadStatus.Paused : DownloadStatus.Stopped);
    }

    public void Restart()
    {
        if (string.IsNullOrEmpty(_url)) return;
        _cts?.Cancel();
        _task?.Wait();
        if (File.Exists(_zipPath)) File.Delete(_zipPath);
        Begin();
    }

    private void Begin()
    {
        _context = SynchronizationContext.Current;
        _cts = new CancellationTokenSource();
        var token = _cts.Token;
        CurrentStatistics.DownloadedBytes = 0;
        CurrentStatistics.TotalBytes = 0;
        CurrentStatistics.Progress = 0;
        CurrentStatistics.Speed = 0;
        SetStatus(DownloadStatus.Running);
        _task = Task.Run(() => RunAsync(token));
    }

    private async Task RunAsync(CancellationToken token)
    {
        try
        {
            await DownloadAsync(token);
            if (!VerifyFileHash(_zipPath, _fileHash))
            {
                File.Delete(_zipPath);
                Post(token, () => SetStatus(DownloadStatus.Failed));
                return;
            }

            token.ThrowIfCancellationRequested();
            ZipFile.ExtractToDirectory(_zipPath, _applyDir, overwriteFiles: true);
            UpdateDatabases();
            Post(token, () =>
            {
                SetStatus(DownloadStatus.Completed);
                DownloadCompleted?.Invoke();
            });
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            LogHelper.Info("Download paused: " + _url);
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex.ToString());
            Post(token, () => SetStatus(DownloadStatus.Failed));
        }
    }

    private async Task DownloadAsync(CancellationToken token)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_zipPath))!);
        var existing = File.Exists(_zipPath) ? new FileInfo(_zipPath).Length : 0;
        using var request = new HttpRequestMessage(HttpMethod.Get, _url);
        if (existing > 0) request.Headers.Range = new RangeHeaderValue(existing, null);
        using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        // 已下载完整的文件：服务器拒绝越界的续传请求
        if (existing > 0 && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable) return;
        response.EnsureSuccessStatusCode();
        // 服务器不支持续传时从头下载
        if (response.StatusCode != HttpStatusCode.PartialContent) existing = 0;

        var total = existing + (response.Content.Headers.ContentLength ?? 0);
        await using var input = await response.Content.ReadAsStreamAsync(token);
        await using var output = new FileStream(_zipPath, existing > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write);
        var buffer = new byte[81920];
        var done = existing;
        var clock = Stopwatch.StartNew();
        var lastReport = TimeSpan.Zero;
        var lastBytes = done;
        int read;
        while ((read = await input.ReadAsync(buffer, token)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, read), token);
            done += read;
            if (clock.Elapsed - lastReport < TimeSpan.FromMilliseconds(200)) continue;
            Report(token, done, total, (done - lastBytes) / 1024d / (clock.Elapsed - lastReport).TotalSeconds);
            lastReport = clock.Elapsed;
            lastBytes = done;
        }

        Report(token, done, total, 0);
    }

    /// <summary>
    /// 与主程序 DownloadClient 相同的校验方式：SHA-256，小写十六进制；未提供哈希时不校验
    /// </summary>
    private static bool VerifyFileHash(string path, string expectedHash)
    {
        if (string.IsNullOrEmpty(expectedHash)) return true;
        using var stream = File.OpenRead(path);
        var computed = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
        if (computed.Equals(expectedHash.ToLowerInvariant())) return true;
        LogHelper.Error($"Hash mismatch for {path}. Expected: {expectedHash}, Got: {computed}");
        return false;
    }

    /// <summary>
    /// 标记数据库需要由主程序执行更新（主程序启动时读取 IsUpdatedDbWithUpdateApp）
    /// </summary>
    private void UpdateDatabases()
    {
        foreach (var db in _dbs)
        {
            var path = Path.Combine(_applyDir, db.DbPath, db.DbName);
            if (!File.Exists(path))
            {
                LogHelper.Error("Database does not exist: " + path);
                continue;
            }

            using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
            connection.Open();
            using var cmd = connection.CreateCommand();
            cmd.CommandText = @"DELETE FROM app_metadata WHERE Key = 'IsUpdatedDbWithUpdateApp';
                        INSERT INTO app_metadata (Key, Value) VALUES ('IsUpdatedDbWithUpdateApp', 'False');";
            cmd.ExecuteNonQuery();
            LogHelper.Info("Database marked for update: " + path);
        }
    }

    private void Report(CancellationToken token, long done, long total, double speed)
    {
        Post(token, () =>
        {
            CurrentStatistics.DownloadedBytes = done;
            CurrentStatistics.TotalBytes = total;
            CurrentStatistics.Progress = total > 0 ? done * 100d / total : 0;
            CurrentStatistics.Speed = speed;
            ProgressChanged?.Invoke(CurrentStatistics);
        });
    }

    private void SetStatus(DownloadStatus status)
    {
        Status = status;
        StatusChanged?.Invoke(status);
    }

    /// <summary>在界面线程上执行；已取消的下载不再上报</summary>
    private void Post(CancellationToken token, Action action)
    {
        void Run()
        {
            if (!token.IsCancellationRequested) action();
        }

        if (_context is null) Run();
        else _context.Post(_ => Run(), null);
    }
}
