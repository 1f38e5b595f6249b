namespace VelraNo.ViewModels
{
    // Language keys (Assets/Strings/<lang>.json) of the Backup page's messages, and its log texts.
    public static class TranslationKeys
    {
        public const string backupSuccess = "Backup.BackupSuccess";
        public const string backupFailed = "Backup.BackupFailed";
        public const string restoreSuccess = "Backup.RestoreSuccess";
        public const string restoreFailed = "Backup.RestoreFailed";

        public const string restore_file_notfind = "Restore: backup file not found: ";
        public const string restore_file_error_empty_item = "Restore: no item name for ";
        public const string restore_file_error_empty_findWebsite = "Restore: no website named ";
        public const string restore_file_error_empty_packageFolderPath = "Restore: no folder to restore into for ";
    }
}
