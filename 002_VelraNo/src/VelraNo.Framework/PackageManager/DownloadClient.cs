/*
 * Downloads one remote file to a local path and reports progress, completion, errors and install
 * steps through events. StartDownload first asks the server for the size with GetFileSize and then
 * picks a path. With no size, the body is streamed straight into finalFilePath. In work-queue
 * mode, WorkQueueDownloader does the transfer and its output file is moved into place. Otherwise
 * the size is split into chunkCount ranged requests that fill .chunkN files, which
 * CompleteDownload joins in order and deletes. All paths share the byte counters and speed fields,
 * and the cancellation source exists only while StartDownload runs, so CancelDownload acts only
 * then.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using Avalonia.Threading;
using System.Security.Cryptography;
using VelraNo.Utils;
using VelraNo.Extensions;

namespace VelraNo.PackageManager
{
    /// <summary>
    /// Download client that supports single-stream, multi-chunk parallel and work queue downloads.
    /// Features HTTP/2 support, resume capability and speed monitoring.
    /// </summary>
    public partial class DownloadClient
    {
        /// <summary>
        /// One static client serves every DownloadClient instance and every request below, so all
        /// of them share its connection pool, its 5-minute timeout and its User-Agent header.
        /// </summary>
        private static readonly HttpClient httpClient = CreateOptimizedHttpClient();

        private readonly string fileUrl;
        private readonly string fileName;
        private readonly string finalFilePath;
        private readonly int chunkCount;
        /// <summary>
        /// Running count of bytes received; chunk progress callbacks add to it with Interlocked.Add
        /// from concurrent tasks, while the single-stream and work-queue paths assign it directly.
        /// </summary>
        private long totalBytesDownloaded;
        /// <summary>
        /// Expected size from GetFileSize, where 0 means unknown; the single-stream path overwrites
        /// it with the response's Content-Length and then with the bytes actually written, and
        /// CompleteDownload compares the file length against it.
        /// </summary>
        private long totalBytesToDownload;
        /// <summary>
        /// Time of the last speed sample; speed is the byte difference since that sample divided by
        /// the elapsed seconds.
        /// </summary>
        private DateTime lastSpeedCheckTime;
        private double lastSpeed = 0;
        private readonly string tempfFolderPath;
        /// <summary>
        /// Byte total at the previous speed sample, so the next sample can subtract it.
        /// </summary>
        private long lastReportedTotalBytes;
        /// <summary>
        /// Exists only during StartDownload: created at its start and disposed and set to null in
        /// its finally, which makes CancelDownload a no-op at any other time.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private readonly ChunkSpeedMonitor speedMonitor;
        private readonly DownloadOptions _options;
        /// <summary>
        /// Set only by the work-queue path to the file WorkQueueDownloader produced;
        /// CompleteDownload moves that file to finalFilePath when this is non-empty.
        /// </summary>
        private string? actualFinalFilePath = null;

        #region Events

        /// <summary>
        /// A speed sample is taken only when more than 10 ms have passed since the previous one, so
        /// the divisor in the speed formula is always above 0.01 seconds.
        /// </summary>
        private const int MinProgressReportIntervalMs = 10;
        /// <summary>
        /// 51200 bytes (50 KiB) must arrive after the last check before the time gate is even
        /// tested.
        /// </summary>
        private const long MinReportThresholdBytes = 51200;
        /// <summary>
        /// Byte total at the last threshold check; the single-stream loop and all chunk tasks
        /// advance this one field.
        /// </summary>
        private long lastProgressReportBytes = 0;

        /// <summary>
        /// Event fired when download progress changes.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        /// <summary>
        /// Event fired when download completes successfully.
        /// </summary>
        public event EventHandler<EventArgs> DownloadCompleted;

        /// <summary>
        /// Event fired when download encounters an error.
        /// </summary>
        public event EventHandler<ErrorEventArgs> DownloadError;

        /// <summary>
        /// Event fired when installation processing starts.
        /// </summary>
        public event EventHandler<InstallProcessingEventArgs> InstallProcessing;

        /// <summary>
        /// Event fired when installation is complete.
        /// </summary>
        public event EventHandler<EventArgs> InstallCompleted;

        /// <summary>
        /// Handler from the first constructor, passed to CompleteDownload on success; the second
        /// constructor leaves it null.
        /// </summary>
        public EventHandler<EventArgs> progressCallback;

        #endregion

        // Constructor with optional DownloadOptions parameter
        public DownloadClient(string fileUrl, string fileName, int chunkCount, string tempFolder, EventHandler<EventArgs> ExtracrtProgressHandler, DownloadOptions? options = null)
        {
            this.fileUrl = fileUrl;
            this.fileName = fileName;
            // finalFilePath and tempfFolderPath both sit under AppPath.RealSBRootPath() and
            // tempFolder, so chunk files, .tmp files and the finished file share one directory.
            this.finalFilePath = Path.Combine(AppPath.RealSBRootPath(), tempFolder, this.fileName);
            this.chunkCount = chunkCount;
            this.lastSpeedCheckTime = DateTime.Now;
            this.tempfFolderPath = Path.Combine(AppPath.RealSBRootPath(), tempFolder);
            this._options = options ?? DownloadOptions.Default;
            // The monitor is always created; the EnableSpeedMonitoring flag goes to its
            // constructor.
            this.speedMonitor = new ChunkSpeedMonitor(this._options.EnableSpeedMonitoring);

            // Directory.CreateDirectory does nothing when the folder exists, and the folder must
            // exist before any chunk file is opened for append.
            Directory.CreateDirectory(this.tempfFolderPath);

            // Each event gets an empty handler, so raising it never finds a null delegate even
            // with no outside subscriber.
            DownloadProgressChanged += (sender, e) => { };
            DownloadCompleted += (sender, e) => { };
            DownloadError += (sender, e) => { };
            InstallProcessing += (sender, e) => { };
            InstallCompleted += (sender, e) => { };
            this.progressCallback = ExtracrtProgressHandler;

            DebugLog.Log("Using " + (_options.UseWorkQueueMode ? "WorkQueueDownloader" : "ChunkDownloader"));
        }

        // Constructor with optional DownloadOptions parameter
        public DownloadClient(string fileUrl, string fileName, string finalFilePath, int chunkCount, DownloadOptions? options = null)
        {
            this.fileUrl = fileUrl;
            this.fileName = fileName;
            // Here the caller chooses finalFilePath freely, while chunk and .tmp files go under
            // the fixed .Temp folder, so the final file may be in another directory than its
            // chunks.
            this.finalFilePath = finalFilePath;
            this.chunkCount = chunkCount;
            this.lastSpeedCheckTime = DateTime.Now;
            this.tempfFolderPath = Path.Combine(AppPath.RealSBRootPath(), ".Temp");
            this._options = options ?? DownloadOptions.Default;
            this.speedMonitor = new ChunkSpeedMonitor(this._options.EnableSpeedMonitoring);

            Directory.CreateDirectory(this.tempfFolderPath);

            DownloadProgressChanged += (sender, e) => { };
            DownloadCompleted += (sender, e) => { };
            DownloadError += (sender, e) => { };
            InstallProcessing += (sender, e) => { };
            InstallCompleted += (sender, e) => { };

            DebugLog.Log("Using " + (_options.UseWorkQueueMode ? "WorkQueueDownloader" : "ChunkDownloader"));
        }

        /// <summary>
        /// Creates an optimized HttpClient with connection pooling and HTTP/2 support.
        /// </summary>
        private static HttpClient CreateOptimizedHttpClient()
        {
            // Up to 20 connections per server bounds how many chunk requests run on separate
            // connections at once; extra HTTP/2 connections may open when one reaches its stream
            // limit, and pooled connections are replaced after 5 minutes or closed after 2 idle
            // minutes.
            var handler = new SocketsHttpHandler
            {
                // Connection pool settings for reuse
                MaxConnectionsPerServer = 20,
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(2),

                // HTTP/2 support for multiplexing
                EnableMultipleHttp2Connections = true,

                // Response optimization
                ResponseDrainTimeout = TimeSpan.FromSeconds(10),
                ConnectTimeout = TimeSpan.FromSeconds(15)
            };

            // Timeout is 5 minutes per request; MaxResponseContentBufferSize caps only content
            // that is buffered whole, not the streamed reads used for downloads.
            var client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromMinutes(5),
                MaxResponseContentBufferSize = 1024 * 1024 * 1024 // 1GB
            };

            // Default request headers
            var systemInfo = new Utils.SystemInfo();

            // Set User-Agent header
            var userAgent = $"VelraNo/{systemInfo.AppVersion} ({systemInfo.AppBuildVersion}; {systemInfo.OsVersion}; {systemInfo.CpuArchitecture})";
            // TryAddWithoutValidation accepts the composed string without header syntax checks and
            // returns false instead of throwing if it cannot be added.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", userAgent);

            DebugLog.Log("Optimized HttpClient created");

            return client;
        }


        /// <summary>
        /// Starts the download process using single-stream, work queue or multi-chunk mode.
        /// </summary>
        public async Task StartDownload()
        {
            DebugLog.Log("Starting download");

            // Initialize cancellation token source for downloader
            cancellationTokenSource = new CancellationTokenSource();
            // The size decides the strategy, so GetFileSize must finish before any download
            // starts; its exceptions land in the catch below.
            try
            {
                // Get total file size first
                totalBytesToDownload = await GetFileSize(fileUrl);
                DebugLog.Log("Total file size to download: " + totalBytesToDownload + " bytes");

                // Zero is GetFileSize's answer when no Content-Length was given, and without a
                // size no byte ranges can be computed, so the body is read as one stream.
                if (totalBytesToDownload <= 0)
                {
                    DebugLog.Log("File size unknown, using single stream download");
                    await DownloadInSingleChunk(cancellationTokenSource.Token);
                }
                else if (_options.UseWorkQueueMode)
                {
                    // Work-queue mode is reached only when the size is known.
                    await StartDownloadUsingWorkQueueAsync(cancellationTokenSource.Token);
                }
                else
                {
                    await DownloadInMultipleChunks(cancellationTokenSource.Token);
                }

                // Check if the actual downloader's token was cancelled
                if (!cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // A cancellation that did not throw still skips CompleteDownload, so nothing
                    // is merged or moved and no completion events fire.
                    CompleteDownload(this.progressCallback);
                }
            }
            catch (Exception ex)
            {
                // Failures from every stage, including CompleteDownload and cancellation
                // exceptions, raise DownloadError and are then rethrown to the caller.
                DebugLog.Log("Error during download: " + ex);
                OnDownloadError(new ErrorEventArgs(ex));
                throw;
            }
            finally
            {
                // Ensure cancellation token source is disposed
                cancellationTokenSource?.Dispose();
                // Cleared so a later CancelDownload cannot touch the disposed source.
                cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Downloads the file in a single stream without chunking.
        /// </summary>
        private async Task DownloadInSingleChunk(CancellationToken cancellationToken)
        {
            // Used when the size is unknown: writes the response body straight into finalFilePath
            // with no chunk files, deleting any earlier file first.
            DebugLog.Log("[RAW_HTTP] Starting simple raw HTTP download");

            // Clean up any existing file
            if (File.Exists(finalFilePath))
                File.Delete(finalFilePath);

            // ResponseHeadersRead returns as soon as headers arrive, so the body is read below as
            // a stream instead of being buffered in memory.
            using var response = await httpClient.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();

            // Get content length from headers (trust server if available)
            var contentLength = response.Content.Headers.ContentLength;
            // A positive Content-Length on this GET replaces the unknown size so a percentage can
            // be shown; without it the percentage stays 0.
            if (contentLength.HasValue && contentLength.Value > 0)
            {
                totalBytesToDownload = contentLength.Value;
                DebugLog.Log($"[RAW_HTTP] Using Content-Length from server: {totalBytesToDownload} bytes");
            }

            using (var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken))
            using (var fileStream = new FileStream(finalFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // 81920-byte reads; each read is written before the next one starts.
                var buffer = new byte[81920];
                long currentBytes = 0;
                int bytesRead;

                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                    currentBytes += bytesRead;
                    totalBytesDownloaded = currentBytes;

                    // Example: with lastProgressReportBytes at 0, the first check happens on the
                    // read that brings currentBytes to 51200 or more.
                    if (currentBytes - lastProgressReportBytes >= MinReportThresholdBytes)
                    {
                        // Calculate speed
                        var currentTime = DateTime.Now;
                        var timeDiff = currentTime - lastSpeedCheckTime;

                        // If 10 ms have not passed, no event is sent, but lastProgressReportBytes
                        // still advances below, so that 50 KiB step goes unreported.
                        if (timeDiff.TotalMilliseconds > MinProgressReportIntervalMs)
                        {
                            var bytesDiff = currentBytes - lastReportedTotalBytes;
                            // Example: 102400 bytes since the last sample over 0.5 s gives 204800
                            // bytes per second.
                            lastSpeed = bytesDiff / timeDiff.TotalSeconds;
                            lastReportedTotalBytes = currentBytes;
                            lastSpeedCheckTime = currentTime;

                            // Example: 5242880 of 20971520 bytes gives 25; with an unknown size
                            // the percent is 0 and the reported total is currentBytes itself.
                            var progress = totalBytesToDownload > 0 ? (double)currentBytes / totalBytesToDownload * 100 : 0;
                            var progressArgs = new DownloadProgressEventArgs(
                                currentBytes,
                                totalBytesToDownload > 0 ? totalBytesToDownload : currentBytes, // Fallback to current if unknown
                                progress,
                                lastSpeed);

                            // NOTE
                            // OnDownloadProgressChanged is most called from Background Thread
                            // It is important to invoke the callback not from the main thread
                            Dispatcher.UIThread.InvokeAsync(() => OnDownloadProgressChanged(progressArgs), DispatcherPriority.Background);
                        }

                        lastProgressReportBytes = currentBytes;
                    }
                }

                await fileStream.FlushAsync(cancellationToken);
                // After the stream ends, the expected size becomes the byte count actually
                // written, so CompleteDownload's size check compares the file against this count.
                totalBytesToDownload = currentBytes;
                totalBytesDownloaded = currentBytes;
            }

            DebugLog.Log($"[RAW_HTTP] Download completed successfully! File size: {totalBytesToDownload} bytes");
        }

        /// <summary>
        /// Retrieves the file size from the remote server using HEAD request with GET fallback.
        /// </summary>
        private static async Task<long> GetFileSize(string url)
        {
            // Tries HEAD, then a header-only GET; a positive Content-Length from either is
            // returned, otherwise 0. A non-success status on HEAD throws from
            // EnsureSuccessStatusCode, so the GET fallback runs only when HEAD succeeds without a
            // usable length.
            DebugLog.Log("[RAW_HTTP] Pre-fetching file size using HEAD request");

            // use http HEAD request instead of GET to avoid downloading the whole file
            try
            {
                // First attempt: HEAD request
                using (var request = new HttpRequestMessage(HttpMethod.Head, url))
                using (HttpResponseMessage headResponse = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    headResponse.EnsureSuccessStatusCode();

                    var contentLength = headResponse.Content.Headers.ContentLength;
                    if (contentLength.HasValue && contentLength.Value > 0)
                    {
                        DebugLog.Log($"[RAW_HTTP] HEAD request succeeded: {contentLength.Value} bytes");
                        return contentLength.Value;
                    }
                    DebugLog.Log("[RAW_HTTP] HEAD request returned no content length, trying GET with headers only");
                }

                // HEAD request failed to get size, try GET with headers only as fallback
                using (HttpResponseMessage getResponse = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    // Disposing this response at the end of the block releases the unread body, so
                    // only the headers are used.
                    getResponse.EnsureSuccessStatusCode();
                    
                    var contentLength = getResponse.Content.Headers.ContentLength;
                    if (contentLength.HasValue && contentLength.Value > 0)
                    {
                        DebugLog.Log($"[RAW_HTTP] GET request succeeded: {contentLength.Value} bytes");
                        return contentLength.Value;
                    }
                }

                // Both HEAD and GET failed to provide size - this server doesn't support size detection
                DebugLog.Log($"[RAW_HTTP] Both HEAD and GET requests returned no content length for {url}");

                // Return 0 to indicate we don't know the size (work with stream anyway)
                return 0;
            }
            catch (HttpRequestException httpEx)
            {
                // Both catch blocks only log and rethrow, so StartDownload's catch raises
                // DownloadError.
                DebugLog.Log($"[RAW_HTTP] HTTP error checking file size: {httpEx.Message}");
                throw; // Re-throw to indicate network/server issue
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[RAW_HTTP] Error checking file size: {ex.Message}");
                throw; // Re-throw to indicate some other unexpected issue
            }
        }

        /// <summary>
        /// Downloads the file through the work queue downloader.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the download operation</param>
        private async Task StartDownloadUsingWorkQueueAsync(CancellationToken cancellationToken)
        {
            DebugLog.Log("[WORK_QUEUE_MODE] Starting work queue download");

            // The downloader receives the shared HttpClient, the temp folder and the known size;
            // its ProgressChanged events reach OnProgressReport.
            var downloader = new WorkQueueDownloader(fileUrl, fileName, tempfFolderPath, totalBytesToDownload, httpClient, _options);
            downloader.ProgressChanged += OnProgressReport;

            // A false result is turned into an exception so StartDownload's error path runs and
            // CompleteDownload is skipped.
            if (!await downloader.StartDownloadAsync(cancellationToken))
            {
                throw new Exception("Work queue download failed");
            }

            // Stored for CompleteDownload, which moves this file to finalFilePath.
            actualFinalFilePath = downloader.GetFinalFilePath();
            DebugLog.Log("[WORK_QUEUE_MODE] Download finished: " + actualFinalFilePath);
        }

        /// <summary>
        /// Downloads the file in multiple chunks in parallel.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the download operation</param>
        private async Task DownloadInMultipleChunks(CancellationToken cancellationToken)
        {
            DebugLog.Log("[WORK_QUEUE_MODE] Downloading in multiple chunks using work queue");

            // Example: 1000 bytes and chunkCount 3 give chunkSize 333 and remainder 1, so the
            // ranges are 0-332, 333-665 and 666-999. A chunkCount of 0 throws
            // DivideByZeroException here.
            var chunkSize = totalBytesToDownload / chunkCount;
            var remainder = totalBytesToDownload % chunkCount;

            // Create chunks
            for (int i = 0; i < chunkCount; i++)
            {
                var start = i * chunkSize;
                // The end offset is inclusive, matching HTTP Range semantics.
                var end = start + chunkSize - 1;
                if (i == chunkCount - 1)
                    end += remainder; // Distribute remainder bytes to the last chunk

                DownloadChunk chunk = new DownloadChunk(i, start, end, fileUrl, fileName);
                // Appended to the chunks list, whose order CompleteDownload later uses to
                // concatenate the chunk files.
                chunks.Add(chunk);

                // Each range is registered with the speed monitor before any transfer begins.
                speedMonitor.InitializeChunk(i, start, end);
            }

            // Calculate total progress
            totalBytesDownloaded = CalculateTotalProgress();

            // All chunk tasks are started before any is awaited, so the ranges are fetched
            // concurrently.
            var downloadTasks = new List<Task>();
            foreach (var chunk in chunks)
            {
                downloadTasks.Add(DownloadChunkAsync(chunk, cancellationToken));
            }

            // Task.WhenAll waits for every chunk; if any failed, awaiting it rethrows the first
            // failure after all tasks end.
            await Task.WhenAll(downloadTasks);

            DebugLog.Log(speedMonitor.GetStatsSummary());
        }

        // Method to cancel the download
        public void CancelDownload()
        {
            // Does nothing when no download is running, since the source is null then.
            cancellationTokenSource?.Cancel();
        }

        // Calculate total progress including all chunk sizes
        private long CalculateTotalProgress()
        {
            // Sums the lengths of the .chunkN files that already exist for the chunks in the list;
            // a missing file counts as 0, so leftover files from an earlier run count as received.
            DebugLog.Log("Calculating total progress from all chunks...");
            long totalProgress = 0;

            foreach (var chunk in chunks)
            {
                string tempFilePath = GetTempFilePath(chunk.Id);
                if (File.Exists(tempFilePath))
                {
                    totalProgress += new FileInfo(tempFilePath).Length;
                }
            }

            return totalProgress;
        }

        // Puts the downloaded file in place and raises the completion events
        private void CompleteDownload(EventHandler<EventArgs> callback)
        {
            DebugLog.Log("Updating progress...");

            // No work-queue file and no chunks means the single-stream path already wrote
            // finalFilePath, so only validation is left.
            if (string.IsNullOrEmpty(actualFinalFilePath) && chunks.Count == 0)
            {
                DebugLog.Log("File was downloaded directly, no merge needed");
            }
            else if (_options.UseWorkQueueMode && !string.IsNullOrEmpty(actualFinalFilePath))
            {
                DebugLog.Log("Moving downloaded file " + actualFinalFilePath + " to " + finalFilePath);
                // File.Move without an overwrite flag throws if the destination exists, so an old
                // final file is deleted first.
                if (File.Exists(finalFilePath))
                {
                    File.Delete(finalFilePath);
                }
                File.Move(actualFinalFilePath, finalFilePath);
                DebugLog.Log("Downloaded file moved");
            }
            else
            {
                DebugLog.Log("Merging chunk files...");
                // FileMode.Create truncates any existing final file; chunks are copied in list
                // order, which is Id order 0 to n-1, so the bytes land in range order.
                using (var outputStream = new FileStream(finalFilePath, FileMode.Create, FileAccess.Write))
                {
                    foreach (var chunk in chunks)
                    {
                        string chunkFilePath = GetTempFilePath(chunk.Id);
                        try
                        {
                            using (var inputStream = new FileStream(chunkFilePath, FileMode.Open, FileAccess.Read))
                            {
                                inputStream.CopyTo(outputStream);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"Error merging chunk {chunk.Id}: {ex.Message}");
                            // A failed copy stops the merge with an IOException; the finally below
                            // still deletes that chunk's file.
                            throw new IOException($"Failed to merge chunk {chunk.Id}: {ex.Message}", ex);
                        }
                        finally
                        {
                            try
                            {
                                // Each chunk file is deleted right after its copy, successful or
                                // not; a failed delete is only logged.
                                File.Delete(chunkFilePath);
                            }
                            catch (Exception ex)
                            {
                                DebugLog.Log($"Error deleting chunk file {chunk.Id}: {ex.Message}");
                            }
                        }
                    }
                }
                DebugLog.Log("All chunks merged");
            }

            // A missing or zero-length result throws InvalidDataException below, which
            // StartDownload turns into DownloadError.
            var fileInfo = new FileInfo(finalFilePath);

            // Validate the final file
            if (!fileInfo.Exists || fileInfo.Length == 0)
            {
                var errorMsg = "Downloaded file is missing or empty: " + finalFilePath;
                DebugLog.Log(errorMsg);
                throw new InvalidDataException(errorMsg);
            }

            // A size different from the expected total is only logged; the download still counts
            // as complete.
            if (totalBytesToDownload > 0 && fileInfo.Length != totalBytesToDownload)
            {
                DebugLog.Log($"Warning: expected file size {totalBytesToDownload} bytes, got {fileInfo.Length}");
            }

            DebugLog.Log($"Download completed successfully! File size: {fileInfo.Length} bytes");
            // These three events fire in this order, synchronously on the calling thread, after
            // the file has passed the checks above.
            OnDownloadCompleted();
            OnInstallProcessing(new InstallProcessingEventArgs(this.finalFilePath));
            OnInstallCompleted(EventArgs.Empty);
        }

        private void ReportTotalProgress()
        {
            // Called from chunk progress callbacks; computes speed and percent from the shared
            // totals and posts one progress event when more than 10 ms have passed since the last
            // sample.
            var currentTime = DateTime.Now;
            var timeDiff = currentTime - lastSpeedCheckTime;

            // Only update speed every POLLLING_TIME ms(in milliseconds) or more
            if (timeDiff.TotalMilliseconds > MinProgressReportIntervalMs)
            {
                long bytesDiff = totalBytesDownloaded - lastReportedTotalBytes;
                lastSpeed = bytesDiff / timeDiff.TotalSeconds;
                lastReportedTotalBytes = totalBytesDownloaded;
                lastSpeedCheckTime = currentTime;

                // Example: 3145728 of 12582912 bytes gives 25; in this path the size is always
                // positive, since chunk mode only runs for a known size.
                double progress = totalBytesToDownload > 0 ? (double)totalBytesDownloaded / totalBytesToDownload * 100 : 0;

                var progressArgs = new DownloadProgressEventArgs(totalBytesDownloaded, totalBytesToDownload, progress, lastSpeed);

                // Use dispatcher pattern for UI updates
                Dispatcher.UIThread.InvokeAsync(() => OnDownloadProgressChanged(progressArgs), DispatcherPriority.Background);
            }
        }

        private string GetTempFilePath(int chunkId)
        {
            // Example: fileName app.zip and chunk 2 give tempfFolderPath/app.zip.chunk2; the same
            // names are used for resume, merge and cleanup.
            return Path.Combine(tempfFolderPath, $"{fileName}.chunk{chunkId}");
        }

        /// <summary>
        /// The On... methods are protected virtual, so a subclass can override each to act before
        /// subscribers see the event.
        /// </summary>
        protected virtual void OnDownloadProgressChanged(DownloadProgressEventArgs e)
        {
            DownloadProgressChanged?.Invoke(this, e);
        }

        protected virtual void OnDownloadCompleted()
        {
            DownloadCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDownloadError(ErrorEventArgs e)
        {
            DownloadError?.Invoke(this, e);
        }

        protected virtual void OnInstallProcessing(InstallProcessingEventArgs e)
        {
            InstallProcessing?.Invoke(this, e);
        }

        protected virtual void OnInstallCompleted(EventArgs e)
        {
            InstallCompleted?.Invoke(this, e);
        }

        /// <summary>
        /// Cleans up residual download files and temporary files.
        /// </summary>
        public void DeleteResidualFiles()
        {
            // All deletions share one try, so the first failing delete stops the rest and is only
            // logged.
            try
            {
                // First delete the temporary .tmp file if it exists
                string tempProgressFilePath = Path.Combine(tempfFolderPath, this.fileName + ".tmp");
                if (File.Exists(tempProgressFilePath))
                {
                    File.Delete(tempProgressFilePath);
                }

                // Also delete any .tmp.tmp file that might exist from concurrent operations
                string tempTempPath = tempProgressFilePath + ".tmp";
                if (File.Exists(tempTempPath))
                {
                    File.Delete(tempTempPath);
                }

                // Then delete all chunk files
                for (int i = 0; i < chunkCount; i++)
                {
                    // Chunk names are derived from chunkCount alone, so this finds the files even
                    // when the chunks list is empty.
                    string chunkFilePath = GetTempFilePath(i);
                    if (File.Exists(chunkFilePath))
                    {
                        File.Delete(chunkFilePath);
                    }
                }

                // Finally delete the main file
                if (File.Exists(finalFilePath))
                {
                    // The finished file is deleted too, so calling this after a successful
                    // download removes the result.
                    File.Delete(finalFilePath);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("Error deleting residual files: " + ex.Message);
            }
        }

        /// <summary>
        /// Verifies the SHA256 hash of the downloaded file against an expected hash value.
        /// </summary>
        /// <param name="expectedHash">Expected SHA256 hash in lowercase hexadecimal format</param>
        /// <returns>True if hash matches or no hash validation is required; otherwise, false</returns>
        public async Task<bool> VerifyFileHashAsync(string? expectedHash)
        {
            // A null or empty expected hash skips the check and counts as a pass.
            if (string.IsNullOrEmpty(expectedHash))
            {
                return true;
            }

            string filePathToVerify = finalFilePath;

            if (!File.Exists(filePathToVerify))
            {
                DebugLog.Log($"File for hash verification not found: {filePathToVerify}");
                // A missing file fails verification rather than throwing.
                return false;
            }

            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(filePathToVerify))
            {
                // ComputeHashAsync reads the whole file from the stream.
                var computedHash = await sha256.ComputeHashAsync(stream);
                // BitConverter gives dash-separated uppercase pairs; removing the dashes and
                // lowering yields 64 lowercase hex characters.
                var computedHashString = BitConverter.ToString(computedHash).Replace("-", "").ToLowerInvariant();

                // The expected value is lowered as well, so the comparison ignores case but not
                // surrounding whitespace.
                if (!computedHashString.Equals(expectedHash.ToLowerInvariant()))
                {
                    var errorMsg = $"Hash mismatch for {fileName}. Expected: {expectedHash}, Got: {computedHashString}";
                    DebugLog.Log(errorMsg);
                    return false;
                }
            }

            DebugLog.Log($"Hash verification passed for {fileName}");
            return true;
        }


        private async Task DownloadChunkAsync(DownloadChunk chunk, CancellationToken cancellationToken)
        {
            // Fetches one inclusive byte range into its own .chunkN file, resuming after any bytes
            // the file already holds.
            DebugLog.Log($"Downloading chunk {chunk.Id} from {chunk.Start} to {chunk.End}");

            var tempFilePath = GetTempFilePath(chunk.Id);
            var rangeStart = chunk.Start;
            var rangeEnd = chunk.End;

            // Check if temp file exists for resume
            long existingBytes = 0;
            // Example: for range 333-665 with 100 bytes on disk, the request resumes at 433; with
            // 333 bytes, resumeStart is 666, past the end, so the chunk counts as done.
            if (File.Exists(tempFilePath))
            {
                existingBytes = new FileInfo(tempFilePath).Length;
                var resumeStart = chunk.Start + existingBytes;
                if (resumeStart <= rangeEnd)
                {
                    rangeStart = resumeStart;
                }
                else
                {
                    DebugLog.Log($"Chunk {chunk.Id} already completed");
                    // The existing file's length is added to the shared total before returning,
                    // and MarkCompleted is not called on this path.
                    Interlocked.Add(ref totalBytesDownloaded, existingBytes);
                    return; // Chunk already downloaded
                }
            }

            // FileMode.Append creates the file or positions at its end, so new bytes follow the
            // resumed ones; FileShare.None keeps other handles out while it is open.
            using (var fileStream = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write, FileShare.None))
            {
                try
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, fileUrl);
                    // RangeHeaderValue(from, to) sends bytes=from-to, with both ends inclusive.
                    request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(rangeStart, rangeEnd);
                    DebugLog.Log($"Chunk {chunk.Id} using Range: {request.Headers.Range}");

                    using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    // This response is used for the status check and the logged Content-Length;
                    // the bytes written to fileStream come from the DownloadAsync call below with
                    // the same range.
                    response.EnsureSuccessStatusCode();

                    var contentLength = response.Content.Headers.ContentLength;

                    // Bytes already counted for this chunk
                    long previousRead = existingBytes;
                    DebugLog.Log($"Chunk {chunk.Id} response - Content-Length: {contentLength}");

                    // Use extension method with progress tracking
                    var progressHandler = new Progress<long>(totalRead =>
                    {
                        // Each reported value is taken as a running count that started at
                        // existingBytes, and its delta from the previous value goes into the
                        // shared total atomically. Example: previous 100 and report 8292, so 8192
                        // bytes are added.
                        var bytesRead = totalRead - previousRead;
                        previousRead = totalRead;

                        // Update total properly
                        var newTotal = Interlocked.Add(ref totalBytesDownloaded, bytesRead);

                        // The monitor receives the raw reported value for this chunk.
                        speedMonitor.UpdateProgress(chunk.Id, totalRead);

                        // Report progress less frequently (every POLLLING_TIME for better speed calculation)
                        if (newTotal - lastProgressReportBytes >= MinReportThresholdBytes)
                        {
                            // The 50 KiB gate uses the one lastProgressReportBytes field for all
                            // chunks, so it applies to the combined total, and ReportTotalProgress
                            // still applies its 10 ms gate.
                            ReportTotalProgress();
                            lastProgressReportBytes = newTotal;
                        }
                    });

                    // Performs the ranged transfer into fileStream and reports progress through
                    // progressHandler.
                    await VelraNo.Extensions.HttpClientExtensions.DownloadAsync(httpClient, fileUrl, fileStream, progressHandler, cancellationToken, rangeStart, rangeEnd);
                }
                catch (HttpRequestException ex)
                {
                    DebugLog.Log($"HttpRequestException downloading chunk {chunk.Id}: {ex.Message}");

                    // Waits 2 seconds before rethrowing; no retry follows, so the failure still
                    // fails the WhenAll in DownloadInMultipleChunks.
                    await Task.Delay(2000);

                    throw;
                }
                catch (Exception ex)
                {
                    VelraNo.Utils.DebugLog.Log($"General error downloading chunk {chunk.Id}: {ex.Message}");
                    throw; // Re-throw unknown exceptions immediately
                }
            }

            // Reached only after the transfer completed without an exception.
            speedMonitor.MarkCompleted(chunk.Id);
            DebugLog.Log($"Chunk {chunk.Id} download completed");

        }

        // A method to handle progress updates from OnProgressReport event
        private void OnProgressReport(object? sender, DownloadProgressEventArgs e)
        {
            // Work-queue values replace the totals instead of being added, and the event is raised
            // directly on the thread that raised ProgressChanged, without the UI dispatcher.
            totalBytesDownloaded = e.BytesDownloaded;
            lastSpeed = e.DownloadSpeed;

            // Call the method responsible to refresh UI Progress based on Current Download Progress
            OnDownloadProgressChanged(e);
        }

    }
}
