/*
 * Lets the user choose a new npm or yarn cache folder for the Node.js config page. SelectFolder
 * reads the target field from the clicked Button's Tag and opens a single-folder picker. It makes
 * the path end with a separator and stores it in ConfigModel. If the previous folder was set and
 * not empty, a ConfirmWindow asks the user, and on yes the matching npm or yarn config command is
 * fed to the terminal.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Core.Package;
using VelraNo.Extensions.Npm;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.ViewModels.Internal;
using VelraNo.Views;

namespace VelraNo.ViewModels;

public partial class NodejsConfigViewModel : BasePageViewModel
{
    /// <summary>
    /// The key joins _packageKey and ConfigModel.Key with "#", and is empty when ConfigModel is
    /// null.
    /// </summary>
    public override string Key =>
        ConfigModel == null ? string.Empty : $"{_packageKey}#{ConfigModel.Key}";

    [ObservableProperty]
    private NodejsConfigModel _configModel = new();

    [RelayCommand]
    private async Task SelectFolder(object? btn)
    {
        if (btn == null) return;
        // The argument must be a Button, since the cast throws on anything else; its string Tag
        // names the field to change.
        if (((Avalonia.Controls.Button)btn).Tag is string field)
        {
            var storageProvider = StorageProviderHelper.Instance;
            // Without a storage provider the picker can't open, so nothing changes.
            if (storageProvider == null)
                return;

            var options = new FolderPickerOpenOptions()
            {
                AllowMultiple = false,

            };
            var result = await storageProvider.OpenFolderPickerAsync(options);
            if (result?.Count > 0)
            {
                var item = result.First();
                var path = item.Path.LocalPath;
                // The path is made to end with a separator so that stored cache paths share one
                // form; on Windows the check is for a trailing backslash.
                if (!OperatingSystem.IsWindows() && !path.EndsWith(OS.PathSeparator))
                    path += OS.PathSeparator;
                else if (OperatingSystem.IsWindows() && !path.EndsWith("\\"))
                    path += OS.PathSeparator;
                var oldPath = string.Empty;
                // Tags other than these two leave ConfigModel unchanged and oldPath empty, so no
                // dialog follows.
                switch (field)
                {
                    case "NpmCachesPath":
                        oldPath = ConfigModel.NpmCachesPath;
                        ConfigModel.NpmCachesPath = path;
                        break;

                    case "YarnCachesPath":
                        oldPath = ConfigModel.YarnCachesPath;
                        ConfigModel.YarnCachesPath = path;
                        break;

                }

                // The prompt only appears when the old path is non-blank and its directory is not
                // empty.
                if (!string.IsNullOrWhiteSpace(oldPath) && !new DirectoryInfo(oldPath).IsEmptyDirectory())
                {
                    // 旧目录不为空则提供转移缓存的机会
                    var dlg = new ConfirmWindow("修改缓存路径", "希望复制旧路径中的缓存数据到新的缓存目录吗？")
                    {
                        ok = "确定",
                        cancel = "跳过",
                    };
                    // Closing the dialog yields null, which counts as no.
                    if (await dlg.ShowDialog<bool?>(StateHelper.CurrentWindow) ?? false)
                    {
                        // Backslashes are doubled inside the quoted path, so C:\npm\ is sent as
                        // C:\\npm\\; the command sets the tool's cache location to the new path.
                        if (string.Equals(field, "NpmCachesPath", StringComparison.OrdinalIgnoreCase))
                            TermPty.FeedText($"npm config set cache \"{path.Replace("\\", "\\\\")}\"" + StringUtils.EOL);
                        if (string.Equals(field, "YarnCachesPath", StringComparison.OrdinalIgnoreCase))
                            TermPty.FeedText($"yarn config set cache-folder \"{path.Replace("\\", "\\\\")}\""+ StringUtils.EOL);
                    }
                }
            }
        }
    }
}
