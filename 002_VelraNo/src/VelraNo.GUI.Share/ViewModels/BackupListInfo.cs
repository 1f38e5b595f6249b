namespace VelraNo.ViewModels
{
    // One backup file in the list of a backup category (BackupCategoryViewModel.BackupList).
    public class BackupListInfo
    {
        public string FileName { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;
        public string FolderPath { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
    }
}
