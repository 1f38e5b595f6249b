/*
 * Holds the user's backup settings as observable properties, which the toolkit's source generator
 * turns into public properties that raise change notifications. It also supplies the option lists
 * that the settings view binds to: three frequencies, seven week entries and 31 days of the month.
 * When BackupFrequency changes, its handler sets the two visibility flags that decide whether the
 * week list or the date picker is shown. The option lists are marked JsonIgnore, so
 * System.Text.Json writes only the settings themselves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Services;
using VelraNo.Utils;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using System.Resources;
using VelraNo.Helpers;

namespace VelraNo.Models;

public partial class BackupSettingsModel : ObservableObject
{
    /// <summary>
    /// The default directory is worked out once, when the object is created, from
    /// AppSettings.basePath and a relative name taken from daa.eqy.
    /// </summary>
    [ObservableProperty]
    private string _backupStorageDirectory = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.aJD());

    [ObservableProperty]
    private bool _automaticBackup;

    [ObservableProperty]
    private string _backupFrequency = daa.eqy.aua();

    /// <summary>
    /// Week stores a Value from WeekList (1 to 7) and Day stores a Value from DayList (1 to 31);
    /// both start at the first entry.
    /// </summary>
    [ObservableProperty]
    private int _week = 1;

    [ObservableProperty]
    private int _day = 1;

    [ObservableProperty]
    private string _frequencyTime = daa.eqy.bQR();

    [ObservableProperty]
    private bool _isShowWeekList;

    [ObservableProperty]
    private bool _isShowDatePicker;

    [ObservableProperty]
    private bool _autoCleanup;

    [ObservableProperty]
    private string _retentionDays = daa.eqy.sl();

    [ObservableProperty]
    private bool _isBackupConfig;

    [ObservableProperty]
    private bool _isBackupWebsite;

    [ObservableProperty]
    private bool _isBackupSsl;

    [ObservableProperty]
    private bool _isBackupMySql;

    [ObservableProperty]
    private bool _isBackupMariaDb;

    [ObservableProperty]
    private bool _isBackupPostgreSql;

    /// <summary>
    /// Each entry pairs translated display text with the stored value, and the third entry's value
    /// equals the default BackupFrequency.
    /// </summary>
    [JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> BackupFrequencyList { get; } = new ObservableCollection<ComboItemModel<string>>
    {
        new ComboItemModel<string>(LanguageManager.GetTranslatedText(daa.eqy.bQr()), daa.eqy.aub()),
        new ComboItemModel<string>(LanguageManager.GetTranslatedText(daa.eqy.bQS()), daa.eqy.auB()),
        new ComboItemModel<string>(LanguageManager.GetTranslatedText(daa.eqy.bQs()), daa.eqy.aua()),
    };

    [JsonIgnore]
    public ObservableCollection<ComboItemModel<int>> WeekList { get; } = new ObservableCollection<ComboItemModel<int>>
    {
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQT()), 1),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQt()), 2),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQU()), 3),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQu()), 4),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQV()), 5),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQv()), 6),
        new ComboItemModel<int>(LanguageManager.GetTranslatedText(daa.eqy.bQW()), 7),
    };

    [JsonIgnore]
    public ObservableCollection<ComboItemModel<int>> DayList { get; } = new ObservableCollection<ComboItemModel<int>>();

    /// <summary>
    /// DayList is filled here with 31 entries whose display text is the number itself, so entry 5
    /// shows "5" and stores 5.
    /// </summary>
    public BackupSettingsModel()
    {
        for (int i = 1; i <= 31; i++)
        {
            this.DayList.Add(new ComboItemModel<int>($"{i}",  i));
        }
    }

    /// <summary>
    /// The generated BackupFrequency setter calls this after the value changes. The field
    /// initializer does not call it, so both flags start false, which matches the default value's
    /// case. A value outside the three known ones leaves both flags as they were.
    /// </summary>
    partial void OnBackupFrequencyChanged(string value)
    {
        if (value == daa.eqy.aua())
        {
            this.IsShowWeekList = false;
            this.IsShowDatePicker = false;
        }
        else if (value == daa.eqy.auB())
        {
            this.IsShowWeekList = true;
            this.IsShowDatePicker = false;
        }
        else if (value == daa.eqy.aub())
        {
            this.IsShowWeekList = false;
            this.IsShowDatePicker = true;
        }
    }
}
