/*
 * Applies a partial update to the scheduled backup policy, which is stored as one JSON setting. It
 * loads the stored settings, checks the request against them, merges the two, writes the merged
 * object back, and returns a projection of it. The work runs inside Task.Run. Any exception
 * becomes a failure result carrying its message instead of a faulted task.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services.Bridge
{
    /// <summary>
    /// Service layer for configuring the scheduled backup policy.
    /// </summary>
    public static class BridgeBackupScheduleService
    {
        /// <summary>
        /// The whole settings object is serialized under this one key, which both the load and the
        /// upsert use.
        /// </summary>
        private const string SettingName = "backup_conf_data";

        public static Task<BackupScheduleUpdateResult> SetScheduleAsync(BackupScheduleUpdateRequest request)
        {
            return Task.Run(() =>
            {
                try
                {
                    var current = LoadSettings();

                    // Cross-field validation happens on the stored state
                    // together with the request.
                    var crossError = BridgeBackupScheduleMerge.ValidateCross(current, request);
                    // Validation runs before merging and saving, so a rejected request leaves the
                    // stored setting untouched.
                    if (crossError != null)
                        return BackupScheduleUpdateResult.BadArguments(crossError);

                    var merged = BridgeBackupScheduleMerge.Merge(current, request);
                    DatabaseHelper.UpsertSetting(SettingName, JsonSerializer.Serialize(merged));

                    // The reply is projected from the same merged object that was just saved.
                    return BackupScheduleUpdateResult.Ok(BridgeBackupReadService.ProjectSchedule(merged));
                }
                catch (Exception ex)
                {
                    return BackupScheduleUpdateResult.Fail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Loads the persisted settings: a missing setting or invalid JSON
        /// yields a default instance.
        /// </summary>
        private static BackupSettingsModel LoadSettings()
        {
            var raw = DatabaseHelper.GetSettingValueByName(SettingName);
            if (string.IsNullOrEmpty(raw))
                return new BackupSettingsModel();

            // A value that fails to parse, or that parses to JSON null, is handled like a missing
            // one. The next successful save then overwrites it.
            try
            {
                return JsonSerializer.Deserialize<BackupSettingsModel>(raw) ?? new BackupSettingsModel();
            }
            catch (Exception)
            {
                return new BackupSettingsModel();
            }
        }
    }
}
