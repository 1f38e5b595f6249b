/*
 * Writes a config file's content to disk and manages a temporary edit copy next to the working
 * file. GetFullFilePath(true) gives the edit path and GetFullFilePath(false) gives the working
 * path. SaveConfFile with editSuffix set writes the same path that CopyEditToWorkCopy reads from,
 * and CopyEditToWorkCopy then copies it over the working file and deletes it. All three methods
 * catch exceptions and log them instead of throwing.
 */
using VelraNo.Utils;

namespace VelraNo.ConfigHelper
{
    public class ConfFileWriter
    {
        /// <summary>
        /// 保存编辑内容到文件
        /// </summary>
        /// <param name="configFile">配置文件对象</param>
        /// <param name="editSuffix">是否保存到编辑文件</param>
        /// <returns>保存结果</returns>
        public static async Task<bool> SaveConfFile(ConfigFile configFile, bool editSuffix = false)
        {
            // Any failure, whether creating the directory or writing the file, is logged and
            // returns false, so callers must check the result.
            try
            {
                // 确保目录存在
                if (!Directory.Exists(configFile.FilePath))
                {
                    // FilePath is treated as a directory here, and CreateDirectory also creates
                    // any missing parent directories.
                    Directory.CreateDirectory(configFile.FilePath);
                }

                // UTF8Encoding(false) writes the text without a byte-order mark, and
                // WriteAllTextAsync replaces any existing content.
                await File.WriteAllTextAsync(configFile.GetFullFilePath(editSuffix), configFile.FileContent, new System.Text.UTF8Encoding(false));

                return true;
            }
            catch (Exception ex)
            {
                // 记录错误日志
                DebugLog.Log($"File copy error: {ex.Message}", ConstantsLibrary.SECTION_ConfSaveHelper_Save);
                return false;
            }
        }

        /// <summary>
        /// 复制编辑备份文件到工作文件
        /// </summary>
        /// <param name="configFile">配置文件对象</param>
        public static void CopyEditToWorkCopy(ConfigFile configFile)
        {
            // 获取原始编辑文件路径
            var sourceFilePath = configFile.GetFullFilePath(true);
            // 获取目标文件路径
            var targetFilePath = configFile.GetFullFilePath(false);
            try
            {
                // The copy overwrites the working file. The edit file is deleted only after the
                // copy succeeds, so if the copy fails the edit file stays in place.
                if (File.Exists(sourceFilePath))
                {
                    // 复制文件
                    File.Copy(sourceFilePath, targetFilePath, true);
                    // 删除源文件
                    File.Delete(sourceFilePath);
                }
                else
                {
                    // A missing edit file leaves the working file unchanged; it is only logged.
                    DebugLog.Log($"Copy orginFile not exists: {sourceFilePath}", ConstantsLibrary.SECTION_ConfSaveHelper);
                }
            }
            catch (Exception ex)
            {
                // 记录错误日志
                DebugLog.Log($"File copy error: {ex.Message}", ConstantsLibrary.SECTION_ConfSaveHelper);
            }
        }

        /// <summary>
        /// 清理编辑文件
        /// </summary>
        /// <param name="editFilePath">编辑文件路径</param>
        public static void ClearTmpEditConfFile(string editFilePath)
        {
            try
            {
                // An absent file is logged rather than treated as an error. Delete failures are
                // caught and logged, so the caller never sees an exception.
                if (File.Exists(editFilePath))
                {
                    File.Delete(editFilePath);
                }
                else
                {
                    DebugLog.Log($"Copy orginFile not exists: {editFilePath}", ConstantsLibrary.SECTION_ConfSaveHelper_ClearTmpFile);
                }
            }
            catch (Exception ex)
            {
                // 记录错误日志
                DebugLog.Log($"Error trying to clean edit temp file: {ex.Message}", ConstantsLibrary.SECTION_ConfSaveHelper_ClearTmpFile);
            }
        }

    }
}
