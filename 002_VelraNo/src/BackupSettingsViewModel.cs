using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ViewModels
{
    /// <summary>
    /// Backup settings sub-page of the Backup page (BackupSettingsView): the backup folder and the automatic-backup schedule,
    /// stored as JSON in the setting backup_conf_data. BackupViewModel's Save and Reset call SaveConfig and ConfigReseted.
    /// </summary>
    public partial class BackupSettingsViewModel : ViewModelBase
    {
        [ObservableProperty]
        private BackupSettingsModel _model = Load();

        private static BackupSettingsModel Load()
        {
            try
            {
                var raw = DatabaseHelper.GetSettingValueByName(BackupPathResolver.SettingName);
                if (!string.IsNullOrEmpty(raw))
                    return JsonSerializer.Deserialize<BackupSettingsModel>(raw) ?? new BackupSettingsModel();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"BackupSettingsViewModel: stored settings unreadable: {ex.Message}");
            }
            return new BackupSettingsModel();
        }

        public void SaveConfig()
        {
            DatabaseHelper.UpsertSettingByKeyName(BackupPathResolver.SettingName, JsonSerializer.Serialize(Model));
            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("Backup.SettingsSaved"));
        }

        public void ConfigReseted()
        {
            // the stored settings into the shown Model (a new Model under the shown page empties its combo boxes, which write null back)
            var stored = Load();
            foreach (var property in typeof(BackupSettingsModel).GetProperties().Where(p => p.CanWrite))
                property.SetValue(Model, property.GetValue(stored));
        }
    }
}
