using System;
using System.IO;
using System.Threading;
using VelraNo.Utils;

namespace VelraNo.ServiceProcessManager
{
    // First-run initialisation of MySQL/MariaDB rewrites my.ini temporarily. Before it does, the pristine
    // content is saved beside the file; if the app dies before the init restores it, the next start puts
    // it back (RestoreIfPending). During the init itself the restore is suppressed, because the init starts
    // the server through the service manager, which runs the pre-start hook again.
    public static class DatabaseConfigBackup
    {
        public const string BackupSuffix = ".velrano-init.bak";

        private static int _suppressCount;

        public static string GetBackupPath(string configPath) => configPath + BackupSuffix;

        public static void Save(string configPath, string originalContent)
        {
            try
            {
                File.WriteAllText(GetBackupPath(configPath), originalContent);
                DebugLog.Log($"[DatabaseConfigBackup] Saved pristine copy of {configPath}");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[DatabaseConfigBackup] Failed to save backup of {configPath}: {ex.Message}");
            }
        }

        public static bool RestoreIfPending(string configPath)
        {
            if (Volatile.Read(ref _suppressCount) > 0)
            {
                return false;
            }

            var backupPath = GetBackupPath(configPath);
            if (!File.Exists(backupPath))
            {
                return false;
            }

            try
            {
                File.Copy(backupPath, configPath, true);
                File.Delete(backupPath);
                DebugLog.Log($"[DatabaseConfigBackup] Restored {configPath} from an interrupted initialisation");
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[DatabaseConfigBackup] Failed to restore {configPath}: {ex.Message}");
                return false;
            }
        }

        public static void Discard(string configPath)
        {
            try
            {
                var backupPath = GetBackupPath(configPath);
                if (File.Exists(backupPath))
                {
                    File.Delete(backupPath);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[DatabaseConfigBackup] Failed to remove backup of {configPath}: {ex.Message}");
            }
        }

        public static IDisposable SuppressRestore()
        {
            Interlocked.Increment(ref _suppressCount);
            return new Suppression();
        }

        private sealed class Suppression : IDisposable
        {
            private int _disposed;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    Interlocked.Decrement(ref _suppressCount);
                }
            }
        }
    }
}
