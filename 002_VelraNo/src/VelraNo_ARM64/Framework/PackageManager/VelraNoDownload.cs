/*
 * Declares the chunk list that DownloadInMultipleChunks fills and CompleteDownload merges.
 */
namespace VelraNo.PackageManager
{
    public partial class DownloadClient
    {
        private readonly List<DownloadChunk> chunks = new List<DownloadChunk>();
    }
}
