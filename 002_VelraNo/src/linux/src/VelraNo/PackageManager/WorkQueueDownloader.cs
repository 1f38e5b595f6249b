/*
 * Downloads one HTTP resource in parallel by cutting it into fixed-size byte ranges, queueing them
 * on an unbounded channel, and letting a set number of workers pull ranges and write each one at
 * its offset in a preallocated temp file. Each finished range is appended as "id:end" to a state
 * file beside the temp file, and on the next start those ids are skipped so an interrupted
 * download resumes; the state file is deleted after success. Workers share a running byte total, a
 * remaining-unit counter that completes the channel when it reaches zero, and a first-error slot
 * that StartDownloadAsync rethrows once every worker has ended. A failed range is queued again
 * until its retries run out, which completes the channel and fails the whole download. Progress is
 * throttled and posted to the Avalonia UI thread through ProgressChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Avalonia.Threading;
using VelraNo.Utils;

namespace VelraNo.PackageManager
{
    public class WorkQueueDownloader
    {
        /// <summary>
        /// Suffix added to the temp file path to form the state file, e.g. "x.zip.velrano-download"
        /// gets "x.zip.velrano-download.state".
        /// </summary>
        public const string StateFileExtension = ".state";

        private readonly string _fileUrl;
        private readonly string _savePath;
        private readonly string _tempFolder;
        private readonly string _tempFilePath;
        private readonly long _totalFileSize;
        private readonly DownloadOptions _options;
        private readonly HttpClient _httpClient;
        private readonly ChunkSpeedMonitor _speedMonitor;

        /// <summary>
        /// Created fresh in each StartDownloadAsync call; workers both read from it and write
        /// retried units back into it, so it has several readers and several writers.
        /// </summary>
        private Channel<DownloadWorkUnit> _workChannel;
        /// <summary>
        /// Includes the sizes of units skipped on resume, so progress starts from the bytes already
        /// on disk; changed only through Interlocked.
        /// </summary>
        private long _totalDownloaded = 0;
        /// <summary>
        /// Counts units not yet finished or skipped; a retried unit does not change it, so the
        /// channel closes only when every unit has really completed.
        /// </summary>
        private int _remainingUnits = 0;
        /// <summary>
        /// Total at the last progress report; it gates the 50 KiB reporting step and is the base
        /// for the speed figure.
        /// </summary>
        private long _lastReportedDownloaded = 0;
        private double _currentSpeed = 0;
        private DateTime _lastProgressUpdate = DateTime.Now;

        /// <summary>
        /// One read/write handle per worker id, opened lazily on first use and disposed in
        /// StartDownloadAsync's finally block.
        /// </summary>
        private readonly ConcurrentDictionary<int, FileStream> _fileStreamPool = new();
        /// <summary>
        /// Set by any worker that fails for good; checked only after all workers have ended.
        /// </summary>
        private volatile bool _hasError = false;
        /// <summary>
        /// Keeps the first failure only, so the rethrown exception is the one that started the
        /// shutdown.
        /// </summary>
        private Exception? _lastError = null;
        /// <summary>
        /// Filled only by LoadCompletedWorkUnits before any worker starts and only read afterwards,
        /// which is why workers look it up without a lock.
        /// </summary>
        private readonly HashSet<int> _completedIds = new();
        /// <summary>
        /// Serializes appends to the state file only; it does not guard _completedIds.
        /// </summary>
        private readonly object _completedIdsWriteLock = new();

        private string StateFilePath => _tempFilePath + StateFileExtension;

        public event EventHandler<DownloadProgressEventArgs> ProgressChanged;

        public WorkQueueDownloader(string fileUrl, string fileName, string tempFolder, long totalFileSize,
            HttpClient httpClient, DownloadOptions options)
        {
            _fileUrl = fileUrl;
            _savePath = fileName;
            _tempFolder = tempFolder;
            // The data goes to tempFolder/fileName.velrano-download, and the state file path is
            // built from this.
            _tempFilePath = Path.Combine(tempFolder, fileName + ".velrano-download");
            _totalFileSize = totalFileSize;
            _httpClient = httpClient;
            _options = options;
            _speedMonitor = new ChunkSpeedMonitor(_options.EnableSpeedMonitoring);
        }

        public async Task<bool> StartDownloadAsync(CancellationToken cancellationToken)
        {
            DebugLog.Log($"🔄 创建 {_options.WorkerThreadCount} 个工作线程，使用工作队列模式...",
                "[StartDownloadAsync]", "[WorkQueueDownloader]");

            try
            {
                // 加载已完成记录：_tempFilePath 不存在时 _completedIds 一定为空，直接跳过文件 I/O
                LoadCompletedWorkUnits();

                // Opened exclusively just to size the file, then disposed before workers open
                // their shared handles; the exclusive handle would block them if it stayed open.
                using (var fileStream = new FileStream(_tempFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    if (fileStream.Length != _totalFileSize)
                    {
                        // Preallocating lets each worker seek to any offset; an existing file of
                        // the right length keeps its bytes, which resumed units depend on.
                        fileStream.SetLength(_totalFileSize);
                    }
                }
                DebugLog.Log($"📁 临时文件已准备: {_tempFilePath}，大小: {FormatBytes(_totalFileSize)}",
                    "[StartDownloadAsync]", "[WorkQueueDownloader]");

                var workUnits = CreateWorkUnits();
                DebugLog.Log($"🎯 创建了 {workUnits.Count} 个工作单元",
                    "[StartDownloadAsync]", "[WorkQueueDownloader]");

                _workChannel = Channel.CreateUnbounded<DownloadWorkUnit>(new UnboundedChannelOptions
                {
                    SingleReader = false,
                    SingleWriter = false
                });

                // All units are queued before any worker starts, so a worker never sees an empty
                // but still open channel at the start.
                foreach (var workUnit in workUnits)
                {
                    await _workChannel.Writer.WriteAsync(workUnit, cancellationToken);
                }

                // Set after queueing and before workers run, so MarkUnitDone cannot hit zero
                // early; a zero-byte file yields no units, and the channel is completed here so
                // the workers' read loops end at once.
                _remainingUnits = workUnits.Count;
                if (_remainingUnits == 0)
                {
                    _workChannel.Writer.Complete();
                }

                var workerTasks = new List<Task>();
                for (int i = 0; i < _options.WorkerThreadCount; i++)
                {
                    int workerId = i;
                    var workerTask = Task.Run(() =>
                        WorkerLoopAsync(workerId, cancellationToken), cancellationToken);
                    workerTasks.Add(workerTask);
                }

                await Task.WhenAll(workerTasks);

                // Worker exceptions are caught inside WorkerLoopAsync and recorded rather than
                // failing WhenAll, so they surface here.
                if (_hasError)
                {
                    DebugLog.Log("❌ 多线程下载过程中发生错误", "[StartDownloadAsync]", "[WorkQueueDownloader]");
                    throw _lastError ?? new Exception("下载过程中发生未知错误");
                }

                if (_options.EnableSpeedMonitoring)
                {
                    DebugLog.Log(_speedMonitor.GetStatsSummary(), "[StartDownloadAsync]", "[WorkQueueDownloader]");
                }

                DebugLog.Log($"✅ 多线程下载完成！总下载量: {FormatBytes(_totalDownloaded)}",
                    "[StartDownloadAsync]", "[WorkQueueDownloader]");

                // Only reached on success; the cancel and error paths keep the state file for a
                // later resume.
                DeleteStateFile();
                return true;
            }
            catch (OperationCanceledException)
            {
                DebugLog.Log("⚠️ 下载已取消", "[StartDownloadAsync]", "[WorkQueueDownloader]");
                return false;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"❌ 多线程下载失败: {ex.Message}", "[StartDownloadAsync]", "[WorkQueueDownloader]");
                throw;
            }
            finally
            {
                // Runs on every exit path, so per-worker handles are released whether the download
                // succeeded, failed or was cancelled.
                foreach (var stream in _fileStreamPool.Values)
                {
                    stream?.Dispose();
                }
                _fileStreamPool.Clear();
            }
        }

        private async Task WorkerLoopAsync(int workerId, CancellationToken cancellationToken)
        {
            DebugLog.Log($"🔄 工作线程 {workerId} 开始启动", "[WorkerLoopAsync]", "[WorkQueueDownloader]");

            try
            {
                // The loop ends once the channel is completed and drained, either by MarkUnitDone
                // at zero or by an exhausted unit.
                await foreach (var workUnit in _workChannel.Reader.ReadAllAsync(cancellationToken))
                {
                    await ProcessWorkUnitAsync(workerId, workUnit, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                DebugLog.Log($"🛑 工作线程 {workerId} 被取消", "[WorkerLoopAsync]", "[WorkQueueDownloader]");
            }
            catch (Exception ex)
            {
                // An exhausted unit rethrows from ProcessWorkUnitAsync and ends up here, ending
                // this worker; the others drain what is left.
                DebugLog.Log($"❌ 工作线程 {workerId} 异常: {ex.Message}", "[WorkerLoopAsync]", "[WorkQueueDownloader]");
                _hasError = true;
                if (_lastError == null)
                {
                    _lastError = ex;
                }
            }

            DebugLog.Log($"🏁 工作线程 {workerId} 结束运行", "[WorkerLoopAsync]", "[WorkQueueDownloader]");
        }

        private async Task ProcessWorkUnitAsync(int workerId, DownloadWorkUnit workUnit, CancellationToken cancellationToken)
        {
            workUnit.MarkInProgress();

            try
            {
                DebugLog.Log($"🔄 工作线程 {workerId}: 开始处理工作单元 {workUnit}",
                    "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");

                // Resume path: the bytes are already in the temp file, so the unit counts toward
                // the total and the remaining count without any request.
                if (_completedIds.Contains(workUnit.Id))
                {
                    workUnit.MarkCompleted();
                    Interlocked.Add(ref _totalDownloaded, workUnit.Size);
                    MarkUnitDone();
                    DebugLog.Log($"✅ 工作线程 {workerId}: 跳过已完成的工作单元 {workUnit}",
                        "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");
                    return;
                }

                // Reusing the worker's own handle avoids opening the file per unit; handles are
                // never shared between workers, so each Seek affects only its owner.
                var fileStream = _fileStreamPool.GetOrAdd(workerId, _ => CreateFileStream(workerId));

                using var request = new HttpRequestMessage(HttpMethod.Get, _fileUrl);
                // The HTTP Range end is inclusive, matching CreateWorkUnits, e.g. start 0 and end
                // 1048575 request exactly 1 MiB.
                request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(workUnit.StartPosition, workUnit.EndPosition);

                // ResponseHeadersRead returns before the body arrives, so the range is streamed
                // through the buffer instead of being held in memory.
                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                response.EnsureSuccessStatusCode();

                using var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);

                fileStream.Seek(workUnit.StartPosition, SeekOrigin.Begin);

                var buffer = new byte[81920];
                long currentPosition = workUnit.StartPosition;

                int bytesRead;
                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                    currentPosition += bytesRead;
                    workUnit.BytesDownloaded += bytesRead;
                    var totalDownloaded = Interlocked.Add(ref _totalDownloaded, bytesRead);

                    if (_options.EnableSpeedMonitoring)
                    {
                        _speedMonitor.UpdateProgress(workUnit.OriginalChunkId, workUnit.BytesDownloaded);
                    }

                    // Reports after at least 51200 new bytes overall; ReportProgress may still
                    // skip the event if under 10 ms have passed.
                    if (totalDownloaded - _lastReportedDownloaded >= 50 * 1024)
                    {
                        ReportProgress();
                        _lastReportedDownloaded = totalDownloaded;
                    }
                }

                // The record is written only after the flush, so a listed id means its bytes
                // reached the file stream's target.
                await fileStream.FlushAsync(cancellationToken);

                workUnit.MarkCompleted();
                AppendCompletedWorkUnit(workUnit.Id, workUnit.EndPosition);
                MarkUnitDone();
                if (_options.EnableSpeedMonitoring)
                {
                    _speedMonitor.MarkCompleted(workUnit.OriginalChunkId);
                }

                DebugLog.Log($"✅ 工作线程 {workerId}: 完成工作单元 {workUnit}",
                    "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"❌ 工作线程 {workerId}: 处理工作单元 {workUnit} 失败: {ex.Message}",
                    "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");
                workUnit.MarkFailed();

                // A retried unit goes back on the channel without touching _remainingUnits, so the
                // channel stays open until it finally completes.
                if (workUnit.CanRetry)
                {
                    workUnit.IncrementRetry();
                    await _workChannel.Writer.WriteAsync(workUnit, cancellationToken);
                    DebugLog.Log($"🔄 工作线程 {workerId}: 重试工作单元 {workUnit}",
                        "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");
                }
                else
                {
                    DebugLog.Log($"💥 工作线程 {workerId}: 工作单元 {workUnit} 重试次数耗尽",
                        "[ProcessWorkUnitAsync]", "[WorkQueueDownloader]");
                    _hasError = true;
                    if (_lastError == null)
                    {
                        _lastError = ex;
                    }
                    // Completing the writer stops other workers from waiting for more units; they
                    // finish the ones already queued and exit.
                    _workChannel.Writer.TryComplete();
                    throw;
                }
            }
        }

        /// <summary>
        /// Cuts the file into WorkUnitSize pieces with inclusive ends. Example: 25 MiB at 1 MiB per
        /// unit gives ids 0 to 24; units 0 to 9 get chunk 0, 10 to 19 chunk 1, 20 to 24 chunk 2,
        /// and chunkCounter ends at 2.
        /// </summary>
        private List<DownloadWorkUnit> CreateWorkUnits()
        {
            var workUnits = new List<DownloadWorkUnit>();
            int globalId = 0;
            long position = 0;
            int chunkCounter = 0;

            while (position < _totalFileSize)
            {
                long unitSize = Math.Min(_options.WorkUnitSize, _totalFileSize - position);
                long endPosition = position + unitSize - 1;

                var workUnit = new DownloadWorkUnit(
                    globalId++,
                    position,
                    endPosition,
                    _fileUrl,
                    chunkCounter
                );

                workUnits.Add(workUnit);
                position += unitSize;

                // globalId is already incremented here, so the chunk id rises after every tenth
                // unit.
                if (globalId % 10 == 0)
                {
                    chunkCounter++;
                }
            }

            if (_options.EnableSpeedMonitoring)
            {
                // The speed monitor gets chunkCounter + 1 equal ranges, with the last one
                // stretched to the final byte to absorb the division remainder.
                for (int i = 0; i <= chunkCounter; i++)
                {
                    long chunkStart = i * (_totalFileSize / (chunkCounter + 1));
                    long chunkEnd = (i == chunkCounter) ? _totalFileSize - 1 : (i + 1) * (_totalFileSize / (chunkCounter + 1)) - 1;
                    _speedMonitor.InitializeChunk(i, chunkStart, chunkEnd);
                }
            }

            return workUnits;
        }

        // 获取下载文件路径
        public string GetFinalFilePath() => _tempFilePath;

        // ── 状态文件管理 ─────────────────────────────────────────────────────

        // 读取磁盘上已完成的工作单元记录，载入 _completedIds
        // 若临时文件已被删除/不存在，则状态文件已无意义（下载会从头开始重建临时文件），
        // 续传时若沿用这些 id，会把不存在的分块在文件里预填好的 0 记作"已完成"，下载结果会是截断的。
        private void LoadCompletedWorkUnits()
        {
            // Cleared first so a failed or skipped load always leaves an empty set, meaning a full
            // download.
            _completedIds.Clear();

            try
            {
                if (!File.Exists(StateFilePath))
                    return;

                if (!File.Exists(_tempFilePath))
                {
                    DeleteStateFile();
                    return;
                }

                foreach (var line in File.ReadAllLines(StateFilePath))
                {
                    var entry = ParseCompletedEntry(line);
                    if (entry.HasValue)
                    {
                        _completedIds.Add(entry.Value.Id);
                    }
                }

                // 状态文件孤立：临时文件被替换/截断（体积对不上总大小）。
                // 此时记录的 id 是针对别的一批分块划分的，在这批里相同 id 对应的偏移完全不同，
                // 沿用会把没真正写过的分块记作"已完成"，下载结果会是截断的。直接当作没有续传状态。
                if (_completedIds.Count > 0 && new FileInfo(_tempFilePath).Length < _totalFileSize)
                {
                    DebugLog.Log($"⚠️ 临时文件大小与总大小不符 ({new FileInfo(_tempFilePath).Length} / {_totalFileSize})，放弃续传状态，重新下载",
                        "[LoadCompletedWorkUnits]", "[WorkQueueDownloader]");
                    _completedIds.Clear();
                    DeleteStateFile();
                    return;
                }

                if (_completedIds.Count > 0)
                    DebugLog.Log($"📥 续传：已有 {_completedIds.Count} 个工作单元完成",
                        "[LoadCompletedWorkUnits]", "[WorkQueueDownloader]");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"⚠️ 读取已下载工作单元记录失败: {ex.Message}",
                    "[LoadCompletedWorkUnits]", "[WorkQueueDownloader]");
                _completedIds.Clear();
            }
        }

        // 解析一行完成记录，格式为 "{id}:{endPosition}"。格式非法的行返回 null。
        internal static CompletedWorkUnit? ParseCompletedEntry(string line)
        {
            // Examples: "12:13631487" gives (12, 13631487); "12" and ":5" give null because the
            // separator is missing or first; "-1:5" and "3:x" give null.
            if (string.IsNullOrWhiteSpace(line))
                return null;

            int sepIndex = line.IndexOf(':');
            if (sepIndex <= 0)
                return null;

            // 旧格式（纯 id、无 endPosition）按非法处理
            string idPart = line.Substring(0, sepIndex);
            string posPart = line.Substring(sepIndex + 1);

            if (!int.TryParse(idPart, out var id) || id < 0)
                return null;
            if (!long.TryParse(posPart, out var endPos) || endPos < 0)
                return null;

            // LoadCompletedWorkUnits keeps only the Id; the end position is parsed but only
            // checked to be a non-negative number.
            return new CompletedWorkUnit(id, endPos);
        }

        // 追加写一条已完成记录（id + endPosition），加锁保证多线程序列化写入
        private void AppendCompletedWorkUnit(int id, long endPos)
        {
            lock (_completedIdsWriteLock)
            {
                try
                {
                    // A failed append is logged and ignored, so that unit is simply downloaded
                    // again on the next resume.
                    File.AppendAllText(StateFilePath, $"{id}:{endPos}{Environment.NewLine}");
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"⚠️ 写入下载状态文件失败 (id={id}): {ex.Message}",
                        "[AppendCompletedWorkUnit]", "[WorkQueueDownloader]");
                }
            }
        }

        // 正常完成后删除状态文件（下载成功后无需保留）
        private void DeleteStateFile()
        {
            try
            {
                if (File.Exists(StateFilePath))
                    File.Delete(StateFilePath);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"⚠️ 删除状态文件失败: {ex.Message}",
                    "[DeleteStateFile]", "[WorkQueueDownloader]");
            }
        }

        /// <summary>
        /// Speed is bytes since the last report divided by the elapsed time; e.g. totals of 51200
        /// then 102400 bytes 0.5 s apart give 102400 B/s. This runs before the caller updates
        /// _lastReportedDownloaded, so the subtraction uses the previous report's total.
        /// </summary>
        private void ReportProgress()
        {
            var currentTime = DateTime.Now;
            var timeDiff = currentTime - _lastProgressUpdate;

            if (timeDiff.TotalMilliseconds > 10)
            {
                var bytesSinceLastUpdate = _totalDownloaded - Interlocked.Read(ref _lastReportedDownloaded);
                _currentSpeed = bytesSinceLastUpdate / timeDiff.TotalSeconds;
                _lastProgressUpdate = currentTime;

                var percentage = _totalFileSize > 0 ? (double)_totalDownloaded / _totalFileSize * 100 : 0;
                var eventArgs = new DownloadProgressEventArgs(_totalDownloaded, _totalFileSize, percentage, _currentSpeed);

                try
                {
                    // Posted to the Avalonia UI thread at background priority so handlers can
                    // touch the UI; if posting throws, the event is raised directly on the worker
                    // thread.
                    Dispatcher.UIThread.InvokeAsync(() => ProgressChanged?.Invoke(this, eventArgs), DispatcherPriority.Background);
                }
                catch
                {
                    ProgressChanged?.Invoke(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Divides by 1024 until under 1024 or at GB, e.g. 1536 gives "1.5 KB" and 2 TiB gives
        /// "2048 GB".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] sizes = {"B", "KB", "MB", "GB"};
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }
            return $"{len:0.##} {sizes[order]}";
        }

        private FileStream CreateFileStream(int workerId)
        {
            // FileMode.Open needs the file StartDownloadAsync preallocated, and
            // FileShare.ReadWrite lets all workers' handles stay open together.
            return new FileStream(_tempFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        /// <summary>
        /// The worker that brings the count to zero completes the channel, letting every worker's
        /// read loop end; TryComplete tolerates a channel already completed by an exhausted unit.
        /// </summary>
        private void MarkUnitDone()
        {
            if (Interlocked.Decrement(ref _remainingUnits) == 0)
            {
                _workChannel.Writer.TryComplete();
            }
        }

        // 完成记录值类型
        internal readonly record struct CompletedWorkUnit(int Id, long EndPos);
    }
}
