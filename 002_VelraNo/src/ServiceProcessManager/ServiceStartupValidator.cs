/*
 * Checks, before a service starts, that its configured working directory and executable file exist
 * on disk.
 */
using System.IO;

namespace VelraNo.ServiceProcessManager
{
    public static class ServiceStartupValidator
    {
        /// <summary>
        /// 检查服务的关键启动路径是否存在。
        /// 如果 <see cref="ServiceConfig.WorkingDirectory"/> 或 <see cref="ServiceConfig.ActualExecutablePath"/>
        /// 指向不存在的路径，返回第一个缺失的路径；否则返回 null。
        /// </summary>
        public static string? FindMissingPackagePath(ServiceConfig config)
        {
            if (config == null) return null;
            // Blank or whitespace-only values count as unset and are skipped; the working
            // directory is checked first, so when both are missing only it is reported.
            if (!string.IsNullOrWhiteSpace(config.WorkingDirectory) && !Directory.Exists(config.WorkingDirectory))
                return config.WorkingDirectory;
            if (!string.IsNullOrWhiteSpace(config.ActualExecutablePath) && !File.Exists(config.ActualExecutablePath))
                return config.ActualExecutablePath;
            return null;
        }
    }
}
