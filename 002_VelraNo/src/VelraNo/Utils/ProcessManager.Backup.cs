using VelraNo.Helpers;

namespace VelraNo.Utils
{
    public static partial class ProcessManager
    {
        // Opens a folder in the desktop's file manager (BackupCategoryViewModel.OpenBackupFolder)
        public static void OpenFolder(string folderPath)
        {
            UriHelper.OpenUriByUrl(folderPath);
        }
    }
}
