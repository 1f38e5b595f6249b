/*
 * Plain data holder for one numbered byte range of a remote file, with its source URL and file
 * name; the constructor fills every field, and all of them stay settable.
 */
namespace VelraNo.PackageManager;

public class DownloadChunk
{
    public int Id { get; set; }

    public long Start { get; set; }

    public long End { get; set; }

    public string FileUrl { get; set; }

    public string FileName { get; set; }

    public DownloadChunk(int id, long start, long end, string fileUrl, string fileName)
    {
        Id = id;
        Start = start;
        End = end;
        FileUrl = fileUrl;
        FileName = fileName;
    }
}
