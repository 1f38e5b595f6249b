using System.Text.Json;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.Utils
{
    /// <summary>
    /// Where backups live: &lt;backup folder of the backup settings&gt;/&lt;category&gt;/file, with a "&lt;file&gt;.item" sidecar
    /// holding the category and the item (website, tool folder, database server) the file was made from.
    /// Used by BackupCategoryViewModel and the two database backup helpers.
    /// </summary>
    public static class BackupPathResolver
    {
        // setting that holds BackupSettingsModel as JSON (BackupSettingsViewModel)
        public const string SettingName = "backup_conf_data";

        private const string SidecarExt = ".item";

        // category folders (the CategoryTypeFixed names, lower case) plus the database servers' folders
        public static string[] Categories => new[] { "config", "website", "extratools", "mariadb", "mysql", "postgresql", "redis" };

        public static string ResolveBackupBaseDir()
        {
            try
            {
                var raw = DatabaseHelper.GetSettingValueByName(SettingName);
                if (!string.IsNullOrEmpty(raw))
                {
                    var dir = JsonSerializer.Deserialize<BackupSettingsModel>(raw)?.BackupStorageDirectory;
                    if (!string.IsNullOrEmpty(dir)) return dir;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"BackupPathResolver: backup settings unreadable: {ex.Message}");
            }
            return PathConvertor.GetFullPath(AppSettings.basePath, "backup");
        }

        public static string ResolveCategoryDir(string backupBase, string category)
        {
            return Path.Combine(backupBase, (category ?? string.Empty).ToLowerInvariant());
        }

        public static IEnumerable<string> EnumerateBackupFiles(string folderPath)
        {
            return Directory.EnumerateFiles(folderPath).Where(f => !IsSidecarFile(f)).OrderByDescending(File.GetCreationTime);
        }

        // "<item>_<ticks>.zip" → "<item>"
        public static string ParseItemNameFromFileName(string fileName)
        {
            var name = Path.GetFileNameWithoutExtension(fileName);
            var cut = name.LastIndexOf('_');
            return cut > 0 ? name[..cut] : name;
        }

        // the item named in the sidecar, else the one in the file name
        public static string ResolveItemName(string filePath)
        {
            var sidecar = filePath + SidecarExt;
            if (File.Exists(sidecar))
            {
                var lines = File.ReadAllLines(sidecar);
                if (lines.Length >= 2 && !string.IsNullOrEmpty(lines[1])) return lines[1];
            }
            return ParseItemNameFromFileName(Path.GetFileName(filePath));
        }

        public static string SanitizeFileNameComponent(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) || c == '_' ? '-' : c).ToArray()).Trim();
        }

        public static void WriteSidecar(string backupFilePath, string category, string itemName)
        {
            File.WriteAllLines(backupFilePath + SidecarExt, new[] { category ?? string.Empty, itemName ?? string.Empty });
        }

        public static void DeleteSidecar(string backupFilePath)
        {
            if (File.Exists(backupFilePath + SidecarExt)) File.Delete(backupFilePath + SidecarExt);
        }

        public static bool IsSidecarFile(string path)
        {
            return path.EndsWith(SidecarExt, StringComparison.OrdinalIgnoreCase);
        }
    }
}
