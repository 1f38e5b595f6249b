/*
 * Builds absolute paths under AppSettings.basePath, either creating the directory or a file's
 * parent directory, and reformats paths into backslash form for config files through Convert. The
 * ForConfig methods pass one of the builders' results into Convert. Directory-creation failures
 * are only logged, so each builder still returns its path.
 */
using System;
using System.IO;

namespace VelraNo.Utils
{
    public class PathConvertor
    {
        public static string Convert(string pathString)
        {
            // Backslash form is for Windows config files; elsewhere paths stay as they are.
            if (!OperatingSystem.IsWindows()) return pathString;

            // A leading '/' or '\' marks a rooted path, and this flag decides which separator is
            // put back after recombining.
            bool isAbsoluteWithLeadingBackslash = pathString.StartsWith("\\") || pathString.StartsWith("/");
            bool hasTrailingBackslash = pathString.StartsWith(@"\") && !isAbsoluteWithLeadingBackslash;
            // A ':' as second character marks a drive letter, as in C:\data.
            bool hasDrivePattern = pathString.Length > 1 && pathString[1] == ':';

            // 判断是否以绝对路径形式开头（有盘符或以斜杠开头）
            bool isAbsolutePath = isAbsoluteWithLeadingBackslash || hasTrailingBackslash || hasDrivePattern;

            // 对路径进行组合处理
            string returnPath = Path.Combine(pathString.Replace("\\", "/").Replace("/", @"\").Replace("/", @"\").Split(@"\", StringSplitOptions.None)).Replace("/", @"\");

            // 如果原始路径是绝对路径，确保组合后保持绝对路径
            if (isAbsolutePath && (returnPath.Length <= 1 || returnPath[1] != ':'))
            {
                // Splitting on '\' turns a leading separator into an empty segment that
                // Path.Combine drops, so it is added again: "/share/dir" becomes "share\dir", and
                // the next branch prefixes '/', giving "/share\dir".
                if (isAbsoluteWithLeadingBackslash && !returnPath.StartsWith("/"))
                {
                    if (returnPath.StartsWith(@"\") == false)
                    {
                        returnPath = "/" + returnPath;
                    }
                    else
                    {
                        returnPath = @"\" + returnPath;
                    }
                }
                else if (hasTrailingBackslash && !returnPath.StartsWith(@"\"))
                {
                    returnPath = @"\" + returnPath;
                }
            }

            // Logs each converted path, only on Windows, since other systems returned earlier.
            DebugLog.Log($"Origin: {pathString}, Convert: {returnPath}");

            return returnPath;
        }

        // 获取相对于basePath的绝对路径
        public static string GetFullPath(params string[] paths)
        {
            // Null or no segments give an empty string rather than basePath itself.
            if (paths == null || paths.Length == 0)
            {
                return string.Empty;
            }

            // If the segments combine to a rooted path, Path.Combine discards basePath and returns
            // that rooted path.
            return Path.Combine(VelraNo.Services.AppSettings.basePath, Path.Combine(paths));
        }

        // 创建并获取绝对路径
        public static string CreateAndGetFullPath(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return string.Empty;
            }

            string fullPath = Path.Combine(VelraNo.Services.AppSettings.basePath, Path.Combine(paths));
            try
            {
                // CreateDirectory also makes missing parent folders; a failure is logged and the
                // path is returned anyway, so callers cannot tell whether the folder exists.
                if (!Directory.Exists(fullPath))
                {
                    Directory.CreateDirectory(fullPath);
                }
            }
            catch (System.Exception e)
            {
                DebugLog.Log($"Error creating directory: {e.Message}");
            }
            return fullPath;
        }

        // 创建并获取绝对路径，返回用于配置文件的路径格式
        public static string CreateAndGetFullPathForConfig(params string[] paths)
        {
            // Convert changes the string only on Windows; elsewhere this returns the same as
            // CreateAndGetFullPath.
            return Convert(CreateAndGetFullPath(paths));
        }

        // 创建文件路径（保证父目录存在）并返回绝对路径
        public static string CreateAndGetFullFilePath(params string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return string.Empty;
            }

            string fullFilePath = Path.Combine(VelraNo.Services.AppSettings.basePath, Path.Combine(paths));
            try
            {
                // Only the parent directory is created; the file itself is left for the caller to
                // write.
                string directoryPath = Path.GetDirectoryName(fullFilePath)!;
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch (System.Exception e)
            {
                DebugLog.Log($"Error while creating file path and directory : {e.Message}");
            }
            return fullFilePath;
        }

        // 创建文件路径并返回用于配置文件的格式
        public static string CreateAndGetFullFilePathForConfig(params string[] paths)
        {
            return Convert(CreateAndGetFullFilePath(paths));
        }

        // 仅获取绝对路径，返回用于配置文件的格式
        public static string GetFullPathForConfig(params string[] paths)
        {
            return Convert(GetFullPath(paths));
        }

        /// <summary>
        /// Unlike the builders, this takes a finished path as given, with no basePath prefix, and
        /// logs only when a new folder is made.
        /// </summary>
        public static void CreatePath(string finalPath)
        {
            try
            {
                if (!System.IO.Directory.Exists(finalPath))
                {
                    System.IO.Directory.CreateDirectory(finalPath);
                    DebugLog.Log("create directory: " + finalPath);
                }
            }
            catch (System.Exception ex)
            {
                DebugLog.Log("Error creating directory: " + ex.Message);
            }
        }
    }
}
