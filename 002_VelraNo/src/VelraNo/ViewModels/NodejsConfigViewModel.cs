/*
 * Loads, edits and saves the npm and Yarn settings of one Node.js version named by the service
 * name. InitPage reads the JSON-stored model from the settings database into ConfigModel for the
 * view to bind. ConfigSaved renders .npmrc and .yarnrc content from that model, writes both, and
 * stores the JSON back under the same key. ConfigReseted only swaps in defaults until the next
 * save.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using System;
using System.Threading.Tasks;
using VelraNo.Controls;
using VelraNo.Helpers;
using System.Text.Json;
using VelraNo.Dialog;
using VelraNo.ModelInterfaces;
using VelraNo.Models;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Threading;

namespace VelraNo.ViewModels
{
    public partial class NodejsConfigViewModel : ViewModelBase, IEditConfigViewModel
    {
        public string ServiceName { get; set; }
        private readonly string _name = "Nodejs";
        private readonly string _version;

        /// <summary>
        /// Kept false, so CanAdd reports false and the view offers no way to add another version.
        /// </summary>
        private readonly bool _isMultipleVersionSupported = false; 

        [ObservableProperty]
        private NodejsConfigModel _configModel;

        /// <summary>
        /// The service name must contain a space: the first word becomes _name and the second
        /// becomes _version, so "Nodejs 18.17.0" gives "Nodejs" and "18.17.0"; with no space the
        /// index [1] throws.
        /// </summary>
        public NodejsConfigViewModel(string serviceName)
        {
            ServiceName = serviceName;
            _name = ServiceName.Split(' ')[0];
            _version = ServiceName.Split(' ')[1];
        }

        public bool CanDelete { get { return false; } }
        public bool CanAdd { get { return _isMultipleVersionSupported; } }
        public bool CanStart { get { return false; } }
        public bool CanStop { get { return false; } }

        public bool CanRefresh { get { return true; } }
        public bool CanReset { get { return true; } }
        public bool CanSave { get { return true; } }

        [RelayCommand]
        public async Task SelectFolder(object targetPath)
        {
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
                // A cancelled picker returns no items and leaves the model unchanged; a folder
                // without a local path is stored as an empty string.
                string dir = results[0].TryGetLocalPath() ?? string.Empty;

                // The command parameter is matched by its string form; any value other than "Npm
                // Caches Path" sets the Yarn cache path.
                if (targetPath.ToString() == "Npm Caches Path") // Npm Caches Path
                    ConfigModel.NpmCachesPath = dir;
                else
                    ConfigModel.YarnCachesPath = dir;
            }
        }

        public void InitPage()
        {
            // The setting key must match the one ConfigSaved writes, for example
            // "Nodejs_18.17.0_config".
            var model = DatabaseHelper.GetSettingItemByName($"Nodejs_{_version}_config");
            // ConfigModel is assigned on the UI thread because bound controls observe it; if the
            // JSON fails to deserialize, the error is logged and the previous model stays.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                try
                {
                    if (model != null)
                    {
                        ConfigModel = JsonSerializer.Deserialize<NodejsConfigModel>(model.Value);
                    }
                    else
                    {
                        ConfigModel = new NodejsConfigModel();
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error deserializing section {_version} : {ex.Message}", "Nodejs", "Failed to load config");
                }
            });
        }

        public void ConfigReseted()
        {
            ConfigModel = new NodejsConfigModel();
        }

        public void ConfigSaved()
        {
            // Both renders are blocked on synchronously, so the npmrc file is written before the
            // yarnrc one and the database row is updated only after both writes.
            var npmrcContent = NodejsTemplateEngine.RenderNpmrcAsync("dev", _version, ConfigModel).GetAwaiter().GetResult();
            ConfFileWriter.SaveConfFile(npmrcContent, false);

            var yarnrcContent = NodejsTemplateEngine.RenderYarnrcAsync("dev", _version, ConfigModel).GetAwaiter().GetResult();
            ConfFileWriter.SaveConfFile(yarnrcContent, false);

            string jsonString = JsonSerializer.Serialize(ConfigModel);
            DatabaseHelper.UpsertSetting($"Nodejs_{_version}_config", jsonString);
            GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("ntm") ?? "Nodejs {0} config has been saved.", ServiceName));
        }
    }
}
