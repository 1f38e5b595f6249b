/*
 * Empties or deletes directory trees with a switch for read-only entries, and creates directories
 * on demand. EmptyDirectory and DeleteDirectory recurse into each other, so every subdirectory is
 * first emptied and then removed. With ignoreReadOnly false, read-only files are made writable and
 * deleted, and access errors propagate. With it true, read-only files are left in place, access
 * errors are swallowed, and a directory is only removed once nothing is left in it.
 */
using System;
using System.IO;

namespace VelraNo.Helpers
{
    /// <summary>
    /// 文件和目录操作的助手类
    /// </summary>
    public static class FileHepler
    {
        /// <summary>
        /// 清空指定目录中的所有文件和子目录
        /// </summary>
        /// <param name="directoryPath">要清空的目录路径</param>
        /// <param name="ignoreReadOnly">是否忽略只读文件和目录</param>
        /// <exception cref="ArgumentException">当路径为空或只包含空格时抛出</exception>
        /// <exception cref="DirectoryNotFoundException">当目录不存在时抛出</exception>
        /// <exception cref="UnauthorizedAccessException">当没有足够权限访问文件时抛出</exception>
        public static void EmptyDirectory(string directoryPath, bool ignoreReadOnly = false)
        {
            // These checks also run on every recursive call. A subdirectory that vanishes mid-walk
            // raises DirectoryNotFoundException, which passes through DeleteDirectory's
            // IOException handler to the caller.
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                throw new ArgumentException("目录路径不能为空或只包含空格", nameof(directoryPath));
            }

            if (!Directory.Exists(directoryPath))
            {
                throw new DirectoryNotFoundException($"指定的目录不存在: {directoryPath}");
            }

            try
            {
                foreach (var file in Directory.GetFiles(directoryPath))
                {
                    DeleteFile(file, ignoreReadOnly);
                }

                foreach (var dir in Directory.GetDirectories(directoryPath))
                {
                    DeleteDirectory(dir, ignoreReadOnly);
                }
            }
            catch (System.Security.SecurityException ex)
            {
                throw new UnauthorizedAccessException("没有足够权限访问文件: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 删除单个文件
        /// </summary>
        /// <param name="filePath">要删除的文件路径</param>
        /// <param name="ignoreReadOnly">是否忽略只读属性</param>
        private static void DeleteFile(string filePath, bool ignoreReadOnly)
        {
            try
            {
                var fileInfo = new FileInfo(filePath);
                if (fileInfo.IsReadOnly && ignoreReadOnly)
                {
                    // 如果文件是只读的而忽略了只读属性设置，则跳过
                    return;
                }

                // Only reached when read-only files are to be removed: the flag must be cleared or
                // Delete throws UnauthorizedAccessException.
                if (fileInfo.IsReadOnly)
                {
                    fileInfo.IsReadOnly = false;
                }
                fileInfo.Delete();
            }
            catch (UnauthorizedAccessException)
            {
                // In skip mode an access failure leaves the file and moves on; otherwise it
                // reaches the caller.
                if (!ignoreReadOnly)
                {
                    throw;
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除单个目录及其内容
        /// </summary>
        /// <param name="directoryPath">要删除的目录路径</param>
        /// <param name="ignoreReadOnly">是否忽略只读属性</param>
        private static void DeleteDirectory(string directoryPath, bool ignoreReadOnly)
        {
            try
            {
                EmptyDirectory(directoryPath, ignoreReadOnly);
                // In skip mode, leftover read-only files would make the non-recursive Delete
                // throw, so it is only attempted on an empty directory. Otherwise it always runs.
                if (!ignoreReadOnly || Directory.GetFileSystemEntries(directoryPath).Length == 0)
                {
                    Directory.Delete(directoryPath);
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (!ignoreReadOnly)
                {
                    throw;
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// 检查文件路径是否存在，如果不存在则创建
        /// </summary>
        /// <param name="path">目录路径</param>
        /// <returns>存在或创建成功的目录路径</returns>
        /// <exception cref="ArgumentException">路径为空或只包含空格时抛出</exception>
        /// <exception cref="IOException">创建目录时发生错误</exception>
        public static string CheckAndMkDir(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("路径不能为空或只包含空格", nameof(path));
            }

            try
            {
                // An existing path is returned unchanged. Any failure, including an invalid path,
                // is wrapped in IOException with the path in the message.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
            catch (Exception ex)
            {
                throw new IOException($"创建目录失败: {path}", ex);
            }
        }

    }
}
