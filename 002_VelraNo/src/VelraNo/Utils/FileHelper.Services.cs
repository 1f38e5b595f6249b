using System;
using System.IO;
using System.Threading;

namespace VelraNo.Utils
{
    public partial class FileHelper
    {
        /// <summary>
        /// Deletes a folder and everything in it, retrying when files are still locked (a process that just
        /// exited, an indexer). Read-only attributes are cleared first. Returns whether the folder is gone.
        /// </summary>
        public static bool RobustDeleteDirectory(string path, int maxRetries = 3)
        {
            for (int attempt = 1; attempt <= Math.Max(1, maxRetries); attempt++)
            {
                try
                {
                    if (!Directory.Exists(path))
                    {
                        return true;
                    }

                    foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    Directory.Delete(path, true);
                    return true;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    DebugLog.Log($"[FileHelper] Delete of {path} failed (attempt {attempt}/{maxRetries}): {ex.Message}");
                    Thread.Sleep(500 * attempt);
                }
            }

            return !Directory.Exists(path);
        }
    }
}
