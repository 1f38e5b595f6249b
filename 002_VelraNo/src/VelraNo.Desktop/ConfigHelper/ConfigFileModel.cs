/*
 * Describes one configuration file by name, folder and content, with BaseConfPath resolving the
 * "etc" folder through PathConvertor. GetFullFilePath joins folder and name, adding ".default"
 * when asked, so "a.conf" becomes "a.conf.default".
 */
using System.IO;
using VelraNo.Utils;

namespace VelraNo.ConfigHelper;

public class ConfigFile
{
    public static string BaseConfPath = PathConvertor.GetFullPath("etc");

    public ConfigFile()
    {
    }

    public ConfigFile(string fileName, string filePath, string fileContent)
    {
        this.FileName = fileName;
        this.FilePath = filePath;
        this.FileContent = fileContent;
    }

    public string FileName { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string FileContent { get; set; } = string.Empty;

    public string GetFullFilePath(bool editSuffix = false)
    {
        var fileName = this.FileName;
        fileName += editSuffix ? ".default" : string.Empty;

        return Path.Combine(this.FilePath, fileName);
    }
}
