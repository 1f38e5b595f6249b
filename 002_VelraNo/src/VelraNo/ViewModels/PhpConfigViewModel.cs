/*
 * Backs the PHP settings form, which binds to the PhpConfigDataModel created in the constructor.
 * The commands act on that model or on the main window: a folder picker fills UploadTmpDir, the
 * error log path is copied to the clipboard, and documentation links open in the default browser.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using VelraNo.ConfigHelper;
using VelraNo.Configuration;
using VelraNo.Configuration.Template;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using System.IO;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Utils;

namespace VelraNo.ViewModels
{
    public partial class PhpConfigViewModel : ViewModelBase
    {
        private readonly DialogService _dialogService;

        /// <summary>
        /// Constructor
        /// </summary>
        public PhpConfigViewModel()
        {
            _dialogService = new DialogService();
            PhpConfigData = new PhpConfigDataModel();
            InitializeValidationRules();
        }

        [ObservableProperty]
        private PhpConfigDataModel _phpConfigData;

        /// <summary>
        /// Select Folder
        /// </summary>
        [RelayCommand]
        public async Task SelectFolder()
        {
            // Without a classic desktop lifetime there is no main window for the picker, so the
            // command returns without changes.
            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (lifetime is null)
                return;

            IStorageProvider storageProvider = TopLevel.GetTopLevel(lifetime.MainWindow).StorageProvider;

            var folderOptions = new FolderPickerOpenOptions
            {
                Title = "Select Path",
                AllowMultiple = false
            };

            var results = await storageProvider.OpenFolderPickerAsync(folderOptions);
            if (results.Count > 0)
            {
                // Cancelling leaves UploadTmpDir as it was; a chosen folder with no local path
                // sets it to an empty string.
                string dir = results[0].TryGetLocalPath() ?? string.Empty;
                PhpConfigData.UploadTmpDir = dir;
            }
        }

        [RelayCommand]
        public async Task ErrorLogPathCopy()
        {
            // With no desktop lifetime nothing is copied.
            var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            if (lifetime is null)
                return;

            // Copy error log path to clipboard
            await TopLevel.GetTopLevel(lifetime.MainWindow).Clipboard.SetTextAsync(PhpConfigData.ErrorLog);
        }

        [RelayCommand]
        public void OpenDocument(string url)
        {
            // Only absolute http or https URLs are opened; anything else is ignored without a
            // message. UseShellExecute hands the URL to the operating system's default handler
            // rather than starting it as a program.
            if (Uri.TryCreate(url, UriKind.Absolute, out var result) && 
                (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
            {
                // Open Document URL
                Process.Start(new ProcessStartInfo
                {
                    FileName = result.AbsoluteUri,
                    UseShellExecute = true,
                    CreateNoWindow = true
                });
            }
        }

        private void InitializeValidationRules()
        {
        }
    }
}
