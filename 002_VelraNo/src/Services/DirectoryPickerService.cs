/*
 * Opens the platform folder picker over the given window and returns the chosen folder as a local
 * filesystem path. It returns null when the window has no storage provider, the provider cannot
 * pick folders, or nothing is chosen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace VelraNo.Services
{
    /// <summary>
    /// Avalonia implementation of folder picker service
    /// </summary>
    public class AvaloniaFolderPickerService
    {
        private readonly Avalonia.Controls.Window _parentWindow;

        public AvaloniaFolderPickerService(Avalonia.Controls.Window parentWindow)
        {
            _parentWindow = parentWindow;
        }

        public async Task<string?> PickFolderAsync(string title = "Select Folder")
        {
            // The pattern both rejects a null provider and binds it for the checks below.
            if (_parentWindow.StorageProvider is not { } storageProvider)
                return null;

            if (!storageProvider.CanPickFolder)
                return null;

            var options = new FolderPickerOpenOptions
            {
                SuggestedStartLocation = null,
                AllowMultiple = false,
                Title = title
            };

            var result = await storageProvider.OpenFolderPickerAsync(options);
            // A cancelled dialog can yield null or an empty list; with AllowMultiple off, only the
            // first entry matters.
            var folder = result?.FirstOrDefault();
            if (folder == null) return null;

            // Use the provider's native path mapping before falling back to Uri.
            var localPath = folder.TryGetLocalPath();
            // A null or whitespace local path falls back to the URI's LocalPath.
            return string.IsNullOrWhiteSpace(localPath)
                ? folder.Path.LocalPath
                : localPath;
        }
    }
}
