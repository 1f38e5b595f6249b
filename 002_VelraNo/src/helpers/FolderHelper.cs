namespace VelraNo.Helpers
{
    public static class FolderHelper
    {
        /// <summary>Copies a folder (with its sub-folders when <paramref name="recursive"/>) into <paramref name="destination"/>,
        /// which is created even when the source is missing (the Backup page zips it afterwards).</summary>
        public static void CopyFolder(string source, string destination, bool recursive, bool overwrite)
        {
            Directory.CreateDirectory(destination);
            if (!Directory.Exists(source))
                return;
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
            if (!recursive)
                return;
            foreach (var dir in Directory.GetDirectories(source))
                CopyFolder(dir, Path.Combine(destination, Path.GetFileName(dir)), recursive, overwrite);
        }

        /// <summary>Asks for a folder with the main window's picker (SslViewModel.ExportCertificate); null when cancelled.</summary>
        public static async Task<string?> SelectFolderPath()
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is not Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
                return null;
            return await new VelraNo.Services.AvaloniaFolderPickerService(window).PickFolderAsync();
        }
    }
}
