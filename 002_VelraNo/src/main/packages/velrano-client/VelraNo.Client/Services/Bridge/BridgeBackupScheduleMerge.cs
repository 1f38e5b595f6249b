/*
 * Turns a backup schedule update request into a stored backup settings model. ValidateCross checks
 * the request against fixed tables of periods and week-day names. It also checks that a week day
 * or month day comes only with the period that uses it, taking the period from the stored
 * frequency when the request gives none. Merge does no checking of its own and builds a new model
 * in which each null request field keeps the existing value, so ValidateCross must run first to
 * keep bad values out.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNo.Models;

namespace VelraNo.Services.Bridge;

public static class BridgeBackupScheduleMerge
{
    /// <summary>
    /// Six module values; Merge tests the request's module list against these same values, one per
    /// IsBackup flag.
    /// </summary>
    public static readonly string[] KnownModules;

    /// <summary>
    /// Lookups use the default case-sensitive comparer, so a request period must match a key
    /// exactly.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> PeriodToFrequency;

    /// <summary>
    /// Case-insensitive, so a stored frequency is recognised whatever its casing.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> FrequencyToPeriod;

    /// <summary>
    /// Order matters: position plus one is the stored week number.
    /// </summary>
    public static readonly string[] KnownWeekDays;

    static BridgeBackupScheduleMerge()
    {
        KnownModules = new[] { daa.eqy.Pt(), daa.eqy.aUz(), daa.eqy.auA(), daa.eqy.Pu(), daa.eqy.PV(), daa.eqy.Pv() };
        PeriodToFrequency = new Dictionary<string, string>
        {
            [daa.eqy.aid()] = daa.eqy.aua(),
            [daa.eqy.aUx()] = daa.eqy.auB(),
            [daa.eqy.aUy()] = daa.eqy.aub()
        };
        FrequencyToPeriod = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            [daa.eqy.aua()] = daa.eqy.aid(),
            [daa.eqy.auB()] = daa.eqy.aUx(),
            [daa.eqy.aub()] = daa.eqy.aUy()
        };
        KnownWeekDays = new[] { daa.eqy.auC(), daa.eqy.auc(), daa.eqy.auD(), daa.eqy.aud(), daa.eqy.auE(), daa.eqy.aue(), daa.eqy.auF() };
    }

    /// <summary>
    /// Example: the third name gives 3. An unknown name, compared case-sensitively, gives IndexOf's
    /// -1 plus one, so 0.
    /// </summary>
    public static int WeekNameToNumber(string weekDay)
    {
        return System.Array.IndexOf(KnownWeekDays, weekDay) + 1;
    }

    /// <summary>
    /// Numbers outside 1 to 7 yield null, including the 0 that WeekNameToNumber gives for an
    /// unknown name.
    /// </summary>
    public static string WeekNumberToName(int week)
    {
        if (week < 1 || week > 7)
        {
            return null;
        }
        return KnownWeekDays[week - 1];
    }

    /// <summary>
    /// Cross-field rules, applied to the post-merge view.
    /// </summary>
    public static string ValidateCross(BackupSettingsModel existing, BackupScheduleUpdateRequest update)
    {
        // Each failed check returns its message at once; a null result means the request passes.
        if (update.EveryPeriod != null && !PeriodToFrequency.ContainsKey(update.EveryPeriod))
        {
            return daa.eqy.aUW();
        }
        if (update.WeekDay != null && !KnownWeekDays.Contains(update.WeekDay))
        {
            return daa.eqy.aUw() + string.Join(daa.eqy.aHA(), KnownWeekDays);
        }
        if (update.MonthDay.HasValue && (update.MonthDay.Value < 1 || update.MonthDay.Value > 31))
        {
            return daa.eqy.aUX();
        }
        // If the request has no period, one is derived from the existing frequency. When that
        // frequency is null or unmapped, the effective period stays null, and any week day or
        // month day is then rejected.
        string effectivePeriod = update.EveryPeriod;
        if (effectivePeriod == null && existing.BackupFrequency != null && FrequencyToPeriod.TryGetValue(existing.BackupFrequency, out var existingPeriod))
        {
            effectivePeriod = existingPeriod;
        }
        // A week day is allowed only with the period from daa.eqy.aUx(), and a month day only with
        // the period from daa.eqy.aUy().
        if (update.WeekDay != null && effectivePeriod != daa.eqy.aUx())
        {
            return daa.eqy.aUY();
        }
        if (update.MonthDay.HasValue && effectivePeriod != daa.eqy.aUy())
        {
            return daa.eqy.aUZ();
        }
        return null;
    }

    public static BackupSettingsModel Merge(BackupSettingsModel existing, BackupScheduleUpdateRequest update)
    {
        bool? isBackupConfig = null;
        bool? isBackupWebsite = null;
        bool? isBackupSsl = null;
        bool? isBackupMySql = null;
        bool? isBackupMariaDb = null;
        bool? isBackupPostgreSql = null;
        // A supplied list replaces all six flags, so modules missing from it become false; a null
        // list keeps every flag.
        if (update.Modules != null)
        {
            isBackupConfig = update.Modules.Contains(daa.eqy.Pt());
            isBackupWebsite = update.Modules.Contains(daa.eqy.aUz());
            isBackupSsl = update.Modules.Contains(daa.eqy.auA());
            isBackupMySql = update.Modules.Contains(daa.eqy.Pu());
            isBackupMariaDb = update.Modules.Contains(daa.eqy.PV());
            isBackupPostgreSql = update.Modules.Contains(daa.eqy.Pv());
        }
        // An unknown period keeps the old frequency instead of failing.
        string backupFrequency = existing.BackupFrequency;
        if (update.EveryPeriod != null && PeriodToFrequency.TryGetValue(update.EveryPeriod, out var frequency))
        {
            backupFrequency = frequency;
        }
        // Example: retention 30 sets AutoCleanup true and stores "30", while 0 or less turns
        // AutoCleanup off but is still stored as text.
        return new BackupSettingsModel
        {
            BackupStorageDirectory = update.BackupFolder ?? existing.BackupStorageDirectory,
            AutomaticBackup = update.Enabled ?? existing.AutomaticBackup,
            BackupFrequency = backupFrequency,
            Week = ((update.WeekDay != null) ? WeekNameToNumber(update.WeekDay) : existing.Week),
            Day = update.MonthDay ?? existing.Day,
            FrequencyTime = (update.Time ?? existing.FrequencyTime),
            AutoCleanup = (!update.RetentionDays.HasValue) ? existing.AutoCleanup : (update.RetentionDays.Value > 0),
            RetentionDays = (!update.RetentionDays.HasValue) ? existing.RetentionDays : update.RetentionDays.Value.ToString(),
            IsBackupConfig = isBackupConfig ?? existing.IsBackupConfig,
            IsBackupWebsite = isBackupWebsite ?? existing.IsBackupWebsite,
            IsBackupSsl = isBackupSsl ?? existing.IsBackupSsl,
            IsBackupMySql = isBackupMySql ?? existing.IsBackupMySql,
            IsBackupMariaDb = isBackupMariaDb ?? existing.IsBackupMariaDb,
            IsBackupPostgreSql = isBackupPostgreSql ?? existing.IsBackupPostgreSql
        };
    }
}
