/*
 * Unpacks an archive file into a target directory on a thread-pool thread. It counts bytes and
 * files as entries are written and can report throttled progress through an optional handler,
 * posted to the Avalonia UI thread. Extract7ZipFile opens the archive once to total the
 * non-directory entries, then walks them with a SharpCompress reader and writes each through
 * ExtractEntryWithRetry. When a write fails with an "already exists" IOException, that method
 * moves the existing file aside and tries again. VerifyExtraction then counts the files under the
 * target directory, and the call throws when that count falls short. Failures are logged through
 * DebugLog and rethrown, and the overload taking an EventHandler<EventArgs> wraps that handler and
 * passes no cancellation token.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Archives;
using System.Linq;

namespace VelraNo.Utils
{
    /// <summary>
    /// 解压进度事件参数
    /// </summary>
    public class ExtractionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 已解压的字节数
        /// </summary>
        public long ExtractedBytes { get; set; }

        /// <summary>
        /// 总字节数
        /// </summary>
        public long TotalBytes { get; set; }

        /// <summary>
        /// 解压进度百分比(0-100)
        /// </summary>
        public double ProgressPercentage { get; set; }

        /// <summary>
        /// 当前处理的文件名
        /// </summary>
        public string CurrentFileName { get; set; } = string.Empty;

        /// <summary>
        /// 已解压的文件数
        /// </summary>
        public int ExtractedFileCount { get; set; }

        /// <summary>
        /// 总文件数
        /// </summary>
        public int TotalFileCount { get; set; }
    }

    /// <summary>
    /// Every member is static and each call keeps its own counters in locals, so concurrent
    /// extractions share no state held by this class.
    /// </summary>
    public class SevenZipHelper
    {
        /// <summary>
        /// 解压 7Z 文件 (使用 SharpCompress)
        /// 带进度支持和超时保护
        /// </summary>
        /// <param name="zipFilePath">7Z 文件路径</param>
        /// <param name="targetPath">解压目标路径</param>
        /// <param name="progressCallback">进度回调函数（可选）</param>
        /// <param name="cancellationToken">取消令牌（可选，用于防止卡死）</param>
        /// <returns>解压成功返回 true，失败返回 false</returns>
        public static async Task<bool> Extract7ZipFile(string zipFilePath, string targetPath,
            EventHandler<ExtractionProgressEventArgs>? progressCallback = null,
            CancellationToken cancellationToken = default)
        {
            // 在后台线程执行解压操作
            return await Task.Run(() =>
            {
                // 检查文件是否存在
                if (!File.Exists(zipFilePath))
                {
                    // Both input checks run inside Task.Run, so a missing or empty file shows up
                    // as a faulted task when awaited rather than as a synchronous throw; they sit
                    // outside the try below and are not logged by it. A token that is already
                    // canceled keeps the delegate from starting at all.
                    throw new FileNotFoundException("7Z 文件不存在: " + zipFilePath);
                }

                // 检查文件大小
                var fileInfo = new FileInfo(zipFilePath);
                // A zero-length file is rejected before SharpCompress is asked to recognise its
                // format.
                if (fileInfo.Length == 0)
                {
                    throw new InvalidDataException("7Z 文件大小为 0: " + zipFilePath);
                }

                DebugLog.Log("开始解压文件: " + zipFilePath, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                DebugLog.Log("文件大小: " + FormatFileSize(fileInfo.Length), nameof(Extract7ZipFile), nameof(SevenZipHelper));
                DebugLog.Log("解压目标路径: " + targetPath, nameof(Extract7ZipFile), nameof(SevenZipHelper));

                // From here on, exceptions are logged in detail by the general catch and then
                // rethrown unchanged, while cancellation has its own catch that logs a single
                // line.
                try
                {
                    // 确保目标目录存在
                    if (!Directory.Exists(targetPath))
                    {
                        // CreateDirectory also creates any missing parent directories.
                        Directory.CreateDirectory(targetPath);
                    }

                    // 尝试使用 SharpCompress 解压
                    using var archive = ArchiveFactory.OpenArchive(zipFilePath);

                    // 计算总文件大小和文件数
                    var totalSize = archive.Entries
                        .Where(e => !e.IsDirectory)
                        .Sum(e => e.Size);

                    // totalSize just above sums the sizes declared in the entry headers of
                    // non-directory entries, and this count uses the same filter; together they
                    // drive the percentage and the last-file check in the progress logic.
                    var totalFileCount = archive.Entries.Count(e => !e.IsDirectory);

                    // These running totals advance only after an entry has been written, so a
                    // reported count never includes an entry whose write threw.
                    long extractedSize = 0;
                    int extractedFileCount = 0;

                    DebugLog.Log($"压缩包中包含的文件数: {totalFileCount}", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("总大小: " + FormatFileSize(totalSize), nameof(Extract7ZipFile), nameof(SevenZipHelper));

                    // 记录解压开始时间和进度跟踪
                    var startTime = DateTime.Now;
                    // lastReportTime and lastReportedProgress carry the throttle state across loop
                    // iterations; because both start at the beginning, the first report comes
                    // after 1% of progress, after 500 ms, or at the last file.
                    var lastReportTime = startTime;
                    double lastReportedProgress = 0;
                    
                    // 使用 IReader 来实际提取文件内容
                    // 对于 7Z 或 solid archive，需要使用 ExtractAllEntries 而不是逐个读取
                    using (var reader = archive.Type == ArchiveType.SevenZip || archive.IsSolid
                        ? archive.ExtractAllEntries()
                        : ReaderFactory.OpenReader(zipFilePath))
                    {
                        // The reader above is either a sequential pass over the already open
                        // archive (7Z or solid) or a second reader opened on the same path, and it
                        // is disposed before verification starts. MoveToNextEntry returns false
                        // after the last entry.
                        while (reader.MoveToNextEntry())
                        {
                            // Cancellation is checked once per entry, before that entry is
                            // written, so an entry already being written is not interrupted and
                            // files written so far stay in the target directory.
                            cancellationToken.ThrowIfCancellationRequested();
                            if (!reader.Entry.IsDirectory)
                            {
                                // extractedFileCount counts files already done, so the 1st, 101st,
                                // 201st file and so on are logged.
                                if (extractedFileCount % 100 == 0) // 每100个文件输出一次日志
                                {
                                    DebugLog.Log($"正在解压: {reader.Entry.Key} ({FormatFileSize(reader.Entry.Size)})", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                                }

                                // 提取文件（使用带重试机制的方法）
                                ExtractEntryWithRetry(reader, targetPath, 3);

                                // This adds the size declared in the entry header, not a size
                                // measured on disk.
                                extractedSize += reader.Entry.Size;
                                extractedFileCount++;

                                // 触发进度事件
                                if (progressCallback != null)
                                {
                                    // Example: totalSize 2,000,000 and extractedSize 30,000 give
                                    // 1.5. An archive whose files all declare size 0 reports 0
                                    // throughout instead of dividing by zero.
                                    var progressPercentage = totalSize > 0 ? (double)extractedSize / totalSize * 100 : 0;
                                    var currentTime = DateTime.Now;
                                    var timeSinceLastReport = (currentTime - lastReportTime).TotalMilliseconds;

                                    // 只在以下情况触发进度回调：
                                    // 1. 进度变化超过1%
                                    // 2. 距离上次报告超过500ms
                                    // 3. 最后一个文件
                                    if (Math.Abs(progressPercentage - lastReportedProgress) >= 1.0 ||
                                        timeSinceLastReport >= 500 ||
                                        extractedFileCount == totalFileCount)
                                    {
                                        // Example: last report at 3.0% and now 3.4% after 200 ms
                                        // is skipped, but 4.0%, or 500 ms elapsed, fires. The
                                        // final file fires because extractedFileCount then equals
                                        // totalFileCount.
                                        lastReportTime = currentTime;
                                        lastReportedProgress = progressPercentage;

                                        // The args object is built here, so the queued handler
                                        // sees the values of this moment while the loop keeps
                                        // updating the counters.
                                        var progressArgs = new ExtractionProgressEventArgs
                                        {
                                            ExtractedBytes = extractedSize,
                                            TotalBytes = totalSize,
                                            ProgressPercentage = progressPercentage,
                                            CurrentFileName = reader.Entry.Key!,
                                            ExtractedFileCount = extractedFileCount,
                                            TotalFileCount = totalFileCount
                                        };

                                        // 确保在 UI 线程上调用事件
                                        try
                                        {
                                            // InvokeAsync queues the handler at Background
                                            // priority and is not awaited, so extraction does not
                                            // wait for the UI, and the handler receives a null
                                            // sender. The catch only sees exceptions raised while
                                            // queuing, in which case the handler runs directly on
                                            // this worker thread.
                                            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                            {
                                                progressCallback?.Invoke(null, progressArgs);
                                            }, Avalonia.Threading.DispatcherPriority.Background);
                                        }
                                        catch
                                        {
                                            // 如果 Dispatcher 不可用，直接调用
                                            progressCallback?.Invoke(null, progressArgs);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // startTime was taken after the archive was opened and totalled, so the
                    // elapsed time covers the reader pass only.
                    var totalElapsed = DateTime.Now - startTime;
                    DebugLog.Log($"使用 SharpCompress 解压完成，耗时: {totalElapsed.TotalSeconds:F2}秒", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log($"成功解压 {extractedFileCount} 个文件，总大小: {FormatFileSize(extractedSize)}", nameof(Extract7ZipFile), nameof(SevenZipHelper));

                    // 验证解压完整性
                    if (!VerifyExtraction(targetPath, extractedFileCount))
                    {
                        // VerifyExtraction has already logged its reason; the file count is taken
                        // again here only to put it in the exception message.
                        var actualFileCount = Directory.Exists(targetPath)
                            ? Directory.GetFiles(targetPath, "*", SearchOption.AllDirectories).Length
                            : 0;
                        throw new InvalidDataException($"解压验证失败: 期望 {extractedFileCount} 个文件，实际 {actualFileCount} 个文件。目标路径: {targetPath}");
                    }

                    // This is the only return; every failure leaves through an exception.
                    return true;
                }
                catch (OperationCanceledException)
                {
                    DebugLog.Log("解压操作被取消", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    // When raised by the same token passed to Task.Run, the rethrown
                    // OperationCanceledException lets an awaiting caller see the task as canceled.
                    throw;
                }
                catch (Exception e)
                {
                    DebugLog.Log("解压失败", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("错误类型: " + e.GetType().Name, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("错误消息: " + e.Message, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("源文件: " + zipFilePath, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("目标路径: " + targetPath, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    if (e.InnerException != null)
                    {
                        DebugLog.Log("内部异常: " + e.InnerException.Message, nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    }
                    DebugLog.Log("堆栈跟踪:", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log(e.StackTrace ?? "无堆栈信息", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    DebugLog.Log("==============================", nameof(Extract7ZipFile), nameof(SevenZipHelper));
                    // throw; keeps the original stack trace for the caller after the log lines
                    // above.
                    throw;
                }
            }, cancellationToken);
        }

        /// <summary>
        /// 验证解压完整性
        /// </summary>
        /// <param name="targetPath">解压目标路径</param>
        /// <param name="expectedFileCount">期望的文件数量</param>
        /// <returns>验证通过返回 true</returns>
        private static bool VerifyExtraction(string targetPath, int expectedFileCount = 0)
        {
            // Counts every file under targetPath recursively, including files there before
            // extraction, and fails only on a shortfall: expected 10 with 12 found passes, 8 found
            // fails. An expected count of 0 skips the comparison, but an empty directory still
            // fails, so an archive with no files ends in an InvalidDataException. Any exception
            // while scanning is logged and returned as false.
            try
            {
                if (!Directory.Exists(targetPath))
                {
                    DebugLog.Log("目标路径不存在: " + targetPath, nameof(VerifyExtraction), nameof(SevenZipHelper));
                    return false;
                }

                // 统计实际文件数量
                var actualFileCount = Directory.GetFiles(targetPath, "*", SearchOption.AllDirectories).Length;

                DebugLog.Log($"验证解压完整性: 实际文件数 {actualFileCount}", nameof(VerifyExtraction), nameof(SevenZipHelper));

                // 如果指定了期望文件数,检查是否匹配
                if (expectedFileCount > 0 && actualFileCount < expectedFileCount)
                {
                    DebugLog.Log($"文件图不完整: 期望 {expectedFileCount}, 实际 {actualFileCount}", nameof(VerifyExtraction), nameof(SevenZipHelper));
                    return false;
                }

                // 至少应该有一个文件
                if (actualFileCount == 0)
                {
                    DebugLog.Log("解压后没有文件", nameof(VerifyExtraction), nameof(SevenZipHelper));
                    return false;
                }

                DebugLog.Log("解压验证通过", nameof(VerifyExtraction), nameof(SevenZipHelper));
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log("验证解压时发生异常: " + ex.Message, nameof(VerifyExtraction), nameof(SevenZipHelper));
                return false;
            }
        }

        /// <summary>
        /// 带重试机制的文件提取方法
        /// </summary>
        /// <param name="reader">SharpCompress 读取器</param>
        /// <param name="targetPath">目标路径</param>
        /// <param name="maxRetries">最大重试次数</param>
        private static void ExtractEntryWithRetry(IReader reader, string targetPath, int maxRetries = 3)
        {
            // ExtractFullPath keeps the entry's folder structure under targetPath, and Overwrite
            // lets existing files be replaced.
            var options = new ExtractionOptions
            {
                ExtractFullPath = true,
                Overwrite = true
            };

            int retryCount = 0;
            Exception? lastException = null;
            // The key is read once, before any attempt, and used for logging, the permission path
            // and the rename fallback.
            var fileName = reader.Entry.Key;

            // retryCount only rises in the filtered catch below, whose filter stops matching once
            // retryCount reaches maxRetries. With maxRetries 3 there are at most four write
            // attempts, and a fourth "already exists" failure escapes through the general catch.
            while (retryCount <= maxRetries)
            {
                try
                {
                    // On non-Windows systems a written tar entry gets its mode, masked to the low
                    // 12 bits, applied to the file at targetPath joined with the key, but only
                    // when bit 0x100 of the mode is set; other entry types keep the mode the write
                    // produced.
                    reader.WriteEntryToDirectory(targetPath, options);

                    // Unix：保留包内的权限位（tar 的 mode），安装的可执行文件才能启动
                    if (!OperatingSystem.IsWindows() && reader.Entry is SharpCompress.Common.Tar.TarEntry tarEntry && (tarEntry.Mode & 0x100) != 0)
                        File.SetUnixFileMode(Path.Combine(targetPath, fileName!), (UnixFileMode)(tarEntry.Mode & 0xFFF));

                    return; // 成功，直接返回
                }
                catch (IOException ex) when (ex.Message.Contains("already exists") && retryCount < maxRetries)
                {
                    // Only IOExceptions whose message contains "already exists", and only while
                    // retries remain, land here; any other exception goes to the general catch.
                    lastException = ex;
                    retryCount++;

                    var retryMsg = VelraNo.Helpers.LanguageManager.GetTranslatedText("文件 {0} 被占用,准备重试 ({1}/{2})") ?? "文件 {0} 被占用,准备重试 ({1}/{2})";
                    DebugLog.Log("警告: " + string.Format(retryMsg, fileName, retryCount, maxRetries), nameof(ExtractEntryWithRetry), nameof(SevenZipHelper));

                    // 尝试获取文件并重命名(兜底处理)
                    try
                    {
                        // A null key gives a path ending in "unknown", which normally does not
                        // exist, so nothing is moved.
                        var problemFilePath = Path.Combine(targetPath, fileName ?? "unknown");
                        // When no file is found, nothing is moved and no wait happens, and the
                        // loop tries the write again at once.
                        if (File.Exists(problemFilePath))
                        {
                            // Example: a blocking file lib/a.so becomes lib/a.so.bk. An existing
                            // a.so.bk is deleted first, and if that delete fails, a name ending in
                            // .bak_ plus a yyyyMMddHHmmss stamp is used instead.
                            var backupPath = problemFilePath + ".bk";

                            // 如果备份文件已存在,添加时间戳
                            if (File.Exists(backupPath))
                            {
                                // 先尝试删除旧的备份文件
                                try
                                {
                                    File.Delete(backupPath);
                                }
                                catch
                                {
                                    // 删除失败则使用时间戳
                                    backupPath = $"{problemFilePath}.bak_{DateTime.Now:yyyyMMddHHmmss}";
                                }
                            }

                            // 执行重命名
                            File.Move(problemFilePath, backupPath);

                            var renamedMsg = VelraNo.Helpers.LanguageManager.GetTranslatedText("已将旧文件重命名为 {0}") ?? "已将旧文件重命名为 {0}";
                            DebugLog.Log("警告: " + string.Format(renamedMsg, backupPath), nameof(ExtractEntryWithRetry), nameof(SevenZipHelper));

                            // 等待一段时间后继续重试
                            System.Threading.Thread.Sleep(100 * retryCount);
                            // The back-off grows with the attempt number: 100, 200, then 300 ms
                            // for retries 1 to 3.
                            continue;
                        }
                    }
                    catch (Exception renameEx)
                    {
                        var renameFailMsg = VelraNo.Helpers.LanguageManager.GetTranslatedText("重命名文件失败: {0}") ?? "重命名文件失败: {0}";
                        DebugLog.Log("警告: " + string.Format(renameFailMsg, renameEx.Message), nameof(ExtractEntryWithRetry), nameof(SevenZipHelper));
                        // 继续重试
                        System.Threading.Thread.Sleep(200 * retryCount);
                        // A failed delete-free rename is logged and waited out at twice the
                        // back-off, 200 to 600 ms, before the next write attempt.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // 其他异常直接抛出
                    DebugLog.Log("警告: 提取文件异常: " + fileName + ", 错误: " + ex.Message, nameof(ExtractEntryWithRetry), nameof(SevenZipHelper));
                    // Rethrown unchanged after logging, so Extract7ZipFile's catch logs the same
                    // exception again with full details.
                    throw;
                }
            }

            // 如果所有重试都失败了
            var errorTitle = VelraNo.Helpers.LanguageManager.GetTranslatedText("无法提取文件: {0}") ?? "无法提取文件: {0}";
            // Each text is looked up through LanguageManager and falls back to the built-in
            // Chinese string when the lookup returns null.
            var suggestionTitle = VelraNo.Helpers.LanguageManager.GetTranslatedText("解决建议") ?? "解决建议";
            var suggestion1 = VelraNo.Helpers.LanguageManager.GetTranslatedText("| 1. 请关闭可能正在使用该文件的程序") ?? "| 1. 请关闭可能正在使用该文件的程序";
            var suggestion2 = VelraNo.Helpers.LanguageManager.GetTranslatedText("| 2. 清空解压目录并重新下载") ?? "| 2. 清空解压目录并重新下载";
            var suggestion3 = VelraNo.Helpers.LanguageManager.GetTranslatedText("| 3. 重启系统后重试") ?? "| 3. 重启系统后重试";
            var suggestion4 = VelraNo.Helpers.LanguageManager.GetTranslatedText("| 4. 检查文件权限") ?? "| 4. 检查文件权限";
            var errorDetailsFormat = VelraNo.Helpers.LanguageManager.GetTranslatedText("错误详情: {0}") ?? "错误详情: {0}";

            // 构建多行错误文本
            var errorMsg = $"{string.Format(errorTitle, fileName)}\n\n" +
                          $"{suggestionTitle}\n\n{suggestion1}\n{suggestion2}\n{suggestion3}\n{suggestion4}\n\n" +
                          $"{string.Format(errorDetailsFormat, lastException?.Message)}";

            var failedMsgFormat = VelraNo.Helpers.LanguageManager.GetTranslatedText("解压文件失败: {0}") ?? "解压文件失败: {0}";
            DebugLog.Log("警告: " + string.Format(failedMsgFormat, fileName), nameof(ExtractEntryWithRetry), nameof(SevenZipHelper));
            // The thrown IOException carries the multi-line message with the four suggestions and
            // keeps the last caught exception as InnerException, which Extract7ZipFile's catch
            // logs.
            throw new IOException(errorMsg, lastException);
        }

        /// <summary>
        /// 格式化字节大小为人类可读格式
        /// </summary>
        private static string FormatFileSize(long bytes)
        {
            // Divides by 1024 until the value is below 1024 or the unit is GB, the largest listed.
            // Examples: 1536 bytes gives 1.50 KB, and 5 TB stays in GB as 5120.00 GB. Negative
            // sizes are never divided and print in B.
            string[] sizes = { "B", "KB", "MB", "GB" };
            double len = bytes;
            int order = 0;

            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }

            return $"{len:F2} {sizes[order]}";
        }

        /// <summary>
        /// 解压 7Z 文件 (使用 SharpCompress) - 向后兼容的重载
        /// </summary>
        public static async Task Extract7ZipFile(string zipFilePath, string targetPath,
            EventHandler<EventArgs>? progressCallback)
        {
            // ExtractionProgressEventArgs derives from EventArgs, so the given handler can be
            // wrapped as the new handler type, with sender and args passed through unchanged.
            EventHandler<ExtractionProgressEventArgs>? newProgressCallback = null;
            if (progressCallback != null)
            {
                newProgressCallback = (sender, args) => progressCallback(sender, args);
            }

            // This overload passes no cancellation token and discards the bool result; exceptions
            // still propagate to the caller.
            await Extract7ZipFile(zipFilePath, targetPath, newProgressCallback, CancellationToken.None);
        }
    }
}
