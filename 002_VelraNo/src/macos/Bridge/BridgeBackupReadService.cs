/*
 * Reads backup state without changing anything. ListBackups scans each category subfolder of the
 * backup base directory and turns every file into a BackupRecord. GetSchedule loads the stored
 * backup settings JSON and hands it to ProjectSchedule, which derives the period, week or month
 * day, retention, a cron string and the next run time. ComposeCron and ComposeNextRun both call
 * ParseTime, so they use the same hour and minute. Missing, empty or unparsable settings produce a
 * disabled schedule rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge
{
    /// Read-only enumeration of the on-disk backup tree plus the persisted
    /// automatic-backup schedule.
    public static class BridgeBackupReadService
    {
        /// All backup files across the backup categories.
        /// Newest first.
        public static IReadOnlyList<BackupRecord> ListBackups()
        {
            var list = new List<BackupRecord>();
            var backupBase = ResolveBackupBaseDir();
            foreach (var category in BackupPathResolver.Categories)
            {
                var path = System.IO.Path.Combine(backupBase, category);
                // Categories without a folder are skipped, so a fresh install yields an empty list
                // rather than an error.
                if (!System.IO.Directory.Exists(path)) continue;

                foreach (var f in BackupPathResolver.EnumerateBackupFiles(path))
                {
                    var info = new System.IO.FileInfo(f);
                    list.Add(new BackupRecord
                    {
                        Id = info.Name,
                        Category = category,
                        CreatedAt = info.CreationTimeUtc,
                        Path = info.FullName,
                        Size = info.Length,
                    });
                }
            }
            // Sorting uses the file creation time in UTC across all categories together, so
            // records from different categories are interleaved by age.
            return list.OrderByDescending(r => r.CreatedAt).ToList();
        }

        /// Pull the persisted backup settings row and translate it into the
        /// `BackupSchedule` shape. Returns `Enabled = false` when the row is
        /// missing or cannot be parsed.
        public static BackupSchedule GetSchedule()
        {
            var raw = DatabaseHelper.GetSettingValueByName(daa.eqy.aJd());
            // A null or empty setting means no schedule has been saved, and it is reported as
            // disabled.
            if (string.IsNullOrEmpty(raw))
            {
                return new BackupSchedule { Enabled = false };
            }

            BackupSettingsModel settings;
            try
            {
                settings = JsonSerializer.Deserialize<BackupSettingsModel>(raw);
            }
            catch (Exception)
            {
                settings = null;
            }
            // Null arises either from a parse failure caught above or from JSON that is literally
            // null, and both are treated like a missing row.
            if (settings is null) return new BackupSchedule { Enabled = false };

            return ProjectSchedule(settings);
        }

        // ------------------------------------------------------------------- //
        // Implementation
        // ------------------------------------------------------------------- //

        private static string ResolveBackupBaseDir() => BackupPathResolver.ResolveBackupBaseDir();

        /// Builds the schedule (period, week day, month day, retention, cron
        /// expression and next run) from the stored backup settings.
        internal static BackupSchedule ProjectSchedule(BackupSettingsModel settings)
        {
            int? retention = null;
            // Retention is reported only when cleanup is on and the stored text is an integer:
            // "30" gives 30, while "30d" or disabled cleanup gives null.
            if (settings.AutoCleanup && int.TryParse(settings.RetentionDays, out var days))
            {
                retention = days;
            }

            // A null frequency is looked up as an empty string, and any frequency without a
            // mapping falls back to a default period.
            var everyPeriod = BridgeBackupScheduleMerge.FrequencyToPeriod
                .TryGetValue(settings.BackupFrequency ?? string.Empty, out var mapped)
                ? mapped
                : daa.eqy.aid();
            // WeekDay and MonthDay are filled only for their matching period and are left null
            // otherwise. LastRun is not tracked here, and NextRun is computed only when automatic
            // backup is enabled.
            var schedule = new BackupSchedule
            {
                Enabled = settings.AutomaticBackup,
                Cron = ComposeCron(settings),
                EveryPeriod = everyPeriod,
                WeekDay = everyPeriod == daa.eqy.aUx() ? BridgeBackupScheduleMerge.WeekNumberToName(settings.Week) : null,
                MonthDay = everyPeriod == daa.eqy.aUy() ? settings.Day : null,
                Retention = retention,
                LastRun = null,
                NextRun = settings.AutomaticBackup ? ComposeNextRun(settings) : null,
            };
            return schedule;
        }

        private static string ComposeCron(BackupSettingsModel settings)
        {
            var (hour, minute) = ParseTime(settings.FrequencyTime);
            // The frequency is lower-cased before matching. A null or unrecognised frequency falls
            // to the last arm, which uses only the minute and hour. Week % 7 folds a stored 7 onto
            // 0, so both values name the same day in the cron field.
            return settings.BackupFrequency?.ToLowerInvariant() switch
            {
                var f when f == daa.eqy.aVK() => $"{minute}{daa.eqy.pO()}{hour}{daa.eqy.aVL()}{settings.Week % 7}",
                var f when f == daa.eqy.aVk() => $"{minute}{daa.eqy.pO()}{hour}{daa.eqy.pO()}{settings.Day}{daa.eqy.aVl()}",
                _ => $"{minute}{daa.eqy.pO()}{hour}{daa.eqy.aVM()}",
            };
        }

        private static DateTime ComposeNextRun(BackupSettingsModel settings)
        {
            // Local time is used, so the hour and minute are read as local clock time.
            var now = DateTime.Now;
            var (hour, minute) = ParseTime(settings.FrequencyTime);
            switch (settings.BackupFrequency?.ToLowerInvariant())
            {
                case var f when f == daa.eqy.aVK():
                {
                    // 0 = Sunday, 7 = Sunday (alias). dotnet's DayOfWeek puts
                    // Sunday at 0.
                    var target = settings.Week == 7 ? 0 : settings.Week;
                    var candidate = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
                    // Adding 7 before the modulo keeps delta in 0..6 when the target day is
                    // earlier in the week. Example: now is Wednesday (3) at 10:00 and the target
                    // is Monday (1) at 03:00, so delta = (1 - 3 + 7) % 7 = 5, giving next Monday
                    // at 03:00.
                    var delta = (target - (int)now.DayOfWeek + 7) % 7;
                    candidate = candidate.AddDays(delta);
                    // When the target is today and the time has passed or is exactly now, delta is
                    // 0 and the run moves a full week ahead.
                    if (candidate <= now) candidate = candidate.AddDays(7);
                    return candidate;
                }
                case var f when f == daa.eqy.aVk():
                {
                    // Clamping to 1..28 keeps the DateTime constructor from throwing in short
                    // months, so a stored 31 runs on the 28th.
                    var day = Math.Clamp(settings.Day, 1, 28);
                    var candidate = new DateTime(now.Year, now.Month, day, hour, minute, 0);
                    // Example: with Day 15 and now on the 20th, the 15th of this month has already
                    // passed, so the run moves to the 15th of next month.
                    if (candidate <= now) candidate = candidate.AddMonths(1);
                    return candidate;
                }
                default:
                {
                    var candidate = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
                    // Any other frequency is treated as daily: today at the set time, or tomorrow
                    // if that time has passed.
                    if (candidate <= now) candidate = candidate.AddDays(1);
                    return candidate;
                }
            }
        }

        private static (int Hour, int Minute) ParseTime(string time)
        {
            if (!string.IsNullOrEmpty(time))
            {
                // Invariant culture makes "14:30" parse as (14, 30) whatever the user's locale.
                if (TimeSpan.TryParse(time, System.Globalization.CultureInfo.InvariantCulture, out var ts))
                {
                    return (ts.Hours, ts.Minutes);
                }
            }
            // Null, empty or unparsable times fall back to 03:00.
            return (3, 0);
        }
    }
}
