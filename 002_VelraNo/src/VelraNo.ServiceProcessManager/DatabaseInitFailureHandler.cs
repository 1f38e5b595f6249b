using System;
using System.IO;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // After a failed first-run initialisation: removes the half-initialised data directory, moves the
    // previous data directory back if the init had renamed it away, and builds the result for the caller
    // (its message is the DatabaseInitFailureReport body).
    public static class DatabaseInitFailureHandler
    {
        public static ServiceOperationResult CleanupAndBuildResult(string serviceName, string dataDirectory,
            string? backupPath, ServiceOperationResult initResult)
        {
            bool residueLeft = false;
            try
            {
                if (Directory.Exists(dataDirectory))
                {
                    Directory.Delete(dataDirectory, true);
                    DebugLog.Log($"[DatabaseInit] Removed incomplete data directory of '{serviceName}': {dataDirectory}");
                }
            }
            catch (Exception ex)
            {
                residueLeft = true;
                DebugLog.Log($"[DatabaseInit] Failed to remove incomplete data directory {dataDirectory}: {ex.Message}");
            }

            string? keptBackup = null;
            if (!string.IsNullOrEmpty(backupPath) && Directory.Exists(backupPath))
            {
                try
                {
                    if (residueLeft)
                    {
                        throw new IOException("the data directory is still in use");
                    }
                    Directory.Move(backupPath, dataDirectory);
                    DebugLog.Log($"[DatabaseInit] Restored previous data directory of '{serviceName}' from {backupPath}");
                }
                catch (Exception ex)
                {
                    keptBackup = backupPath;
                    DebugLog.Log($"[DatabaseInit] Previous data directory kept at {backupPath}: {ex.Message}");
                }
            }

            var message = DatabaseInitFailureReport.Build(serviceName, dataDirectory, keptBackup,
                initResult.ErrorMessage, residueLeft);
            DebugLog.Log($"[DatabaseInit] {message}");
            return ServiceOperationResult.Fail(message, initResult.ServiceStandardError);
        }
    }
}
