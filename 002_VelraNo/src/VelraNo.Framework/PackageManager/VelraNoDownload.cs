/*
 * Declares the chunk list appended by DownloadInMultipleChunks and concatenated in order by
 * CompleteDownload.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using VelraNo.PackageManager;

namespace VelraNo.PackageManager
{
    public partial class DownloadClient
    {
        private readonly List<DownloadChunk> chunks = new List<DownloadChunk>();
    }
}
