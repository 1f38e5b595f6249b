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

        // Opens a file with the desktop's default program (WebsiteNavButton: a site's log file)
        public static void OpenFile(string filePath)
        {
            UriHelper.OpenUriByUrl(filePath);
        }
    }
}
