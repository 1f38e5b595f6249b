namespace FlyWithLove
{
    /// <summary>
    /// BackupManager 的日志与异常文本（{0}、{1} 为日志参数位置）
    /// </summary>
    internal static class Texts
    {
        public const string BackupManager_BackupManager_Backup_directory_created___0_ = "Backup directory created: {0}";

        public const string BackupManager_FullBackup_Failed___0_ = "Full backup failed: {0}";
        public const string BackupManager_DatabaseBackup_Failed___0_ = "Database backup failed: {0}";
        public const string BackupManager_FileSystemBackup_Failed___0_ = "File system backup failed: {0}";
        public const string BackupManager_ConfigurationBackup_Failed___0_ = "Configuration backup failed: {0}";

        public const string BackupManager_Backing_up_external_hook_database = "Backing up external hook database";
        public const string BackupManager_Backing_up_internal_database = "Backing up internal database";
        public const string BackupManager_Could_not_resolve_database_path = "Could not resolve database path";
        public const string BackupManager_Hook_database_prepared_for_copy = "Hook database prepared for copy";
        public const string BackupManager_Copied_database_file__0__to__1_ = "Copied database file {0} to {1}";
        public const string BackupManager_Copied_WAL_file___0_ = "Copied WAL file: {0}";
        public const string BackupManager_Copied_SHM_file___0_ = "Copied SHM file: {0}";
        public const string BackupManager_Database_backed_up_to___0_ = "Database backed up to: {0}";
        public const string BackupManager_Backed_up_config_file___0_ = "Backed up config file: {0}";

        public const string BackupManager_path_cannot_be_empty = "path cannot be empty";
        public const string BackupManager_backupId_cannot_be_empty = "backupId cannot be empty";

        public const string BackupManager_Restoring_backup__0_ = "Restoring backup {0}";
        public const string BackupManager_Backup__0__restored_successfully = "Backup {0} restored successfully";
        public const string BackupManager_Failed_to_restore_backup___0_ = "Failed to restore backup: {0}";
        public const string BackupManager_Failed_to_load_backup_info_from__0_ = "Failed to load backup info from {0}";
        public const string BackupManager_Failed_to_list_backups = "Failed to list backups";
        public const string BackupManager_Deleting_backup___0_ = "Deleting backup: {0}";
        public const string BackupManager_Backup_not_found___0_ = "Backup not found: {0}";
        public const string BackupManager_Backup__0__deleted_successfully = "Backup {0} deleted successfully";
        public const string BackupManager_Failed_to_delete_backup___0_ = "Failed to delete backup: {0}";
        public const string BackupManager_Cleaning_up_old_backups__keeping__0_ = "Cleaning up old backups, keeping {0}";
        public const string BackupManager_Cleanup_completed__deleted__0__old_backups = "Cleanup completed, deleted {0} old backups";
        public const string BackupManager_Failed_to_cleanup_old_backups = "Failed to cleanup old backups";
        public const string BackupManager_Failed_to_validate_backup___0_ = "Failed to validate backup: {0}";
        public const string BackupManager_Database_path_not_found_in_connection_string = "Database path not found in connection string";
        public const string BackupManager_FileSystem_restore_requires_original_path_information = "FileSystem restore requires original path information";

        // 带备份ID（及路径/大小）的进度文本；备份位于 <BaseDir>/app/backup/migration/<backupId>
        public static string BackupManager_FullBackup__backupId__GetBackupDataPath() => "Full backup {0}: " + GetBackupDataPath();
        public static string BackupManager_DatabaseBackup_GetBackupDataPath() => "Creating database backup {0} in " + GetBackupDataPath();
        public static string BackupManager_DatabaseBackup__backupId__GetBackupDataPath() => "Database backup {0} created in " + GetBackupDataPath() + ", size {1} bytes";
        public static string BackupManager_FileSystemBackup__path__GetBackupDataPath() => "Creating file system backup {0} of {1} in " + GetBackupDataPath();
        public static string BackupManager_FileSystemBackup__backupId__GetBackupDataPath() => "File system backup {0} created in " + GetBackupDataPath() + ", size {1} bytes";
        public static string BackupManager_ConfigurationBackup_GetBackupDataPath() => "Creating configuration backup {0} in " + GetBackupDataPath();
        public static string BackupManager_ConfigurationBackup__backupId__GetBackupDataPath() => "Configuration backup {0} created in " + GetBackupDataPath();

        private static string GetBackupDataPath()
        {
            // 与 BackupManager 的默认备份目录一致
            return System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, Terms.app, Terms.backup, Terms.migration)
                .Replace("{", "{{").Replace("}", "}}");
        }
    }
}
