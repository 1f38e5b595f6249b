using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Models;

/// <summary>
/// Downloads (or removes) one blob of an Ollama model: the manifest's config or one of its layers.
/// Blobs are kept the way Ollama keeps them: {models}/blobs/sha256-{hex}.
/// </summary>
public partial class OllamaModelLayerDownloadModel
{
    private static readonly HttpClient _httpClient = new() { Timeout = Timeout.InfiniteTimeSpan };

    private readonly string _modelName = string.Empty;

    private readonly OllamaRegistryLayer? _layer;

    private CancellationTokenSource? _cancellationTokenSource;

    public OllamaModelLayerDownloadModel(string modelName, OllamaRegistryLayer layer)
    {
        _modelName = modelName;
        _layer = layer;

        //  与 ollama pull 一样，用摘要前 12 位表示分层。
        var hex = layer.digest.Contains(':') ? layer.digest[(layer.digest.IndexOf(':') + 1)..] : layer.digest;
        LayerName = hex.Length > 12 ? hex[..12] : hex;
        StatusText = FileHelper.FormatBytes(layer.size);
    }

    //  {models}/blobs/sha256-{hex}
    private string BlobPath => Path.Combine(OllamaModelVersionModel.ollamaModelsPath, "blobs", _layer!.digest.Replace(':', '-'));

    private string BlobUrl => OllamaModelVersionModel.registryBlobUrl.Replace("[MODEL]", _modelName) + _layer!.digest;

    /// <summary>
    /// Downloads the blob unless it is already there; a cancelled download keeps its partial file and resumes later.
    /// </summary>
    public async Task StartDownload(CancellationToken cancellationToken)
    {
        if (_layer == null)
        {
            return;
        }

        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var token = _cancellationTokenSource.Token;

        var blobPath = BlobPath;
        var partialPath = blobPath + "-partial";

        if (File.Exists(blobPath) && new FileInfo(blobPath).Length == _layer.size)
        {
            ReportProgress(_layer.size, done: true);
            return;
        }

        PathConvertor.CreatePath(Path.GetDirectoryName(blobPath)!);

        try
        {
            long offset = File.Exists(partialPath) ? new FileInfo(partialPath).Length : 0;
            if (offset > _layer.size)
            {
                File.Delete(partialPath);
                offset = 0;
            }

            if (offset < _layer.size)
            {
                DebugLog.Log($"Downloading blob {_layer.digest} of {_modelName} from {offset} bytes");

                using var request = new HttpRequestMessage(HttpMethod.Get, BlobUrl);
                if (offset > 0)
                {
                    request.Headers.Range = new RangeHeaderValue(offset, null);
                }

                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();

                //  服务器不支持断点续传时从头下载。
                if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                {
                    offset = 0;
                }

                await using var input = await response.Content.ReadAsStreamAsync(token);
                await using var output = new FileStream(partialPath, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);

                var buffer = new byte[81920];
                var received = offset;
                var lastReport = DateTime.MinValue;
                int read;
                while ((read = await input.ReadAsync(buffer, token)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, read), token);
                    received += read;

                    if (DateTime.UtcNow - lastReport > TimeSpan.FromMilliseconds(250))
                    {
                        lastReport = DateTime.UtcNow;
                        ReportProgress(received, done: false);
                    }
                }
            }

            await VerifyDigestAsync(partialPath, token);
            File.Move(partialPath, blobPath, true);

            ReportProgress(_layer.size, done: true);
            DebugLog.Log($"Blob {_layer.digest} of {_modelName} downloaded");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            DebugLog.Log($"Download of blob {_layer.digest} of {_modelName} canceled");
            Dispatcher.UIThread.Post(() =>
            {
                IsDownloadProgressChanged = false;
                StatusText = LanguageManager.GetTranslatedText("Canceled");
            });
        }
    }

    /// <summary>
    /// Deletes the blob (and a partial download of it).
    /// </summary>
    public Task RemoveBlob()
    {
        if (_layer == null)
        {
            return Task.CompletedTask;
        }

        return Task.Run(() =>
        {
            foreach (var path in new[] { BlobPath, BlobPath + "-partial" })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    DebugLog.Log($"Removed blob {path}");
                }
            }
        });
    }

    public void CancelDownload()
    {
        _cancellationTokenSource?.Cancel();
    }

    //  sha256:{hex} 摘要必须与文件内容一致。
    private async Task VerifyDigestAsync(string path, CancellationToken token)
    {
        if (!_layer!.digest.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        await using var stream = File.OpenRead(path);
        var hash = Convert.ToHexString(await SHA256.HashDataAsync(stream, token)).ToLowerInvariant();
        if (!string.Equals("sha256:" + hash, _layer.digest, StringComparison.OrdinalIgnoreCase))
        {
            stream.Close();
            File.Delete(path);
            throw new InvalidDataException($"Digest mismatch for {_layer.digest}: got sha256:{hash}");
        }
    }

    private void ReportProgress(long received, bool done)
    {
        var total = _layer!.size;
        var progress = total > 0 ? Math.Min(100.0, received * 100.0 / total) : 100.0;
        var text = done ? FileHelper.FormatBytes(total) : $"{FileHelper.FormatBytes(received)} / {FileHelper.FormatBytes(total)}";

        Dispatcher.UIThread.Post(() =>
        {
            ProgressNum = done ? 100 : progress;
            IsDownloadProgressChanged = !done;
            StatusText = text;
        });
    }
}
