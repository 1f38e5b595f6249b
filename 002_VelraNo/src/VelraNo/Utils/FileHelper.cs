/*
 * Deletes directory trees and files, clearing read-only flags first, and formats byte counts for
 * display. DeleteDirectory and DeleteFilesInDirectory call each other to walk the tree depth
 * first, and failures are logged rather than thrown.
 */
using System;
using System.IO;

namespace VelraNo.Utils
{
    /// <summary>
    /// 文件操作工具类
    /// </summary>
    public partial class FileHelper
    {
        /// <summary>
        /// 删除目录及其所有内容
        /// </summary>
        /// <param name="targetDir">要删除的目录路径</param>
        public static void DeleteDirectory(string targetDir)
        {
            try
            {
                if (!Directory.Exists(targetDir))
                {
                    DebugLog.Log("C#_目录不存在_#: " + targetDir);
                    return;
                }

                // Contents must go first because Directory.Delete with recursive false fails on a
                // non-empty directory. A subdirectory that fails is only logged, so its parent
                // then fails here too and is logged again.
                DeleteFilesInDirectory(targetDir);
                Directory.Delete(targetDir, false);
                DebugLog.Log("C#_目录删除成功_#: " + targetDir);
            }
            catch (Exception ex)
            {
                DebugLog.Log("C#_目录删除失败_#: " + ex.Message);
            }
        }

        /// <summary>
        /// 删除指定目录中的所有文件和子目录
        /// </summary>
        /// <param name="targetDir">要删除内容的目录路径</param>
        private static void DeleteFilesInDirectory(string targetDir)
        {
            foreach (string file in Directory.GetFiles(targetDir))
            {
                DeleteFile(file);
            }

            foreach (string subDir in Directory.GetDirectories(targetDir))
            {
                DeleteDirectory(subDir);
            }
        }

        /// <summary>
        /// 删除文件，包括只读文件
        /// </summary>
        /// <param name="file">要删除的文件路径</param>
        public static void DeleteFile(string file)
        {
            FileInfo fileInfo = new FileInfo(file);
            // File.Delete refuses read-only files, so resetting attributes to Normal lets them be
            // removed.
            fileInfo.Attributes = FileAttributes.Normal;
            File.Delete(file);
        }

        /// <summary>
        /// 将字节大小转为可读格式（KB、MB、GB、TB）
        /// </summary>
        /// <param name="bytes">字节大小</param>
        /// <returns>格式化后的文件大小</returns>
        public static string FormatBytes(long bytes)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB" };
            int order = 0;
            double len = bytes;
            while (order < sizes.Length - 1 && bytes >= 1024)
            {
                // len takes the fractional value of this step, while bytes keeps only the integer
                // part for the loop test. For example, 1536 gives len 1.5 and order 1 and prints
                // "1.5 KB". Values stop at TB however large.
                len = bytes / 1024.0;
                order++;
                bytes /= 1024;
            }
            return string.Format("{0:0.##} {1}", len, sizes[order]);
        }
    }
}
