/*
 * Describes one sub-navigation entry: a fixed icon name, title and category, plus observable state
 * flags and an optional page view. Plain page entries use the first constructor. Service entries
 * use the second, which sets the installed, status and enabled state. Derived properties combine
 * IsService, IsEnabled and StatusIcon. The generated partial change hooks re-raise notifications
 * for those derived properties, so bound views refresh when an input changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;
public partial class SubNavItemModel : ObservableObject
{
    private readonly string _iconName;
    private readonly string _title;
    private readonly string _category;

    [ObservableProperty]
    bool _isActive;

    [ObservableProperty]
    bool _isInstalled;

    [ObservableProperty]
    string _statusIcon;

    [ObservableProperty]
    bool _isEnabled;

    [ObservableProperty]
    object? _pageView;

    [ObservableProperty]
    bool _isShowStatus;

    [ObservableProperty]
    bool _isService;

    public string IconName => _iconName;

    public string Title => _title;

    public string Category => _category;

    /// <summary>
    /// Both running and stopped are decided only by comparing StatusIcon with fixed strings.
    /// </summary>
    public bool IsRunning => StatusIcon == "";

    public bool IsStopped => StatusIcon == "";

    /// <summary>
    /// True only when all three parts hold. For example, an entry that is a service and enabled,
    /// but whose status is not the running one, gives false. A disabled entry gives false whatever
    /// its status.
    /// </summary>
    public bool IsServiceRunning => IsService && IsEnabled && IsRunning;

    public bool IsServiceStopped => IsService && IsEnabled && IsStopped;

    public SubNavItemModel(string iconName, string title, string category, object? pageView = null, bool isShowStatus = false)
    {
        _iconName = iconName;
        _title = title;
        _category = category;
        PageView = pageView;
        IsShowStatus = isShowStatus;
    }

    public SubNavItemModel(string iconName, string title, string category, bool isInstalled, string statusIcon, bool isEnabled = false, bool isService = true, bool isShowStatus = false)
    {
        _iconName = iconName;
        _title = title;
        _category = category;
        IsInstalled = isInstalled;
        // Writes the generated backing fields directly, so the change hooks below do not run
        // during construction. IsInstalled and IsService go through their properties instead.
        _statusIcon = statusIcon;
        _isEnabled = isEnabled;
        IsService = isService;
        IsShowStatus = isShowStatus;
    }

    /// <summary>
    /// The toolkit calls this hook after the new StatusIcon value is stored, so the derived getters
    /// already see it.
    /// </summary>
    partial void OnStatusIconChanged(string value)
    {
        OnPropertyChanged(nameof(StatusIcon));
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(IsServiceRunning));
        OnPropertyChanged(nameof(IsServiceStopped));
    }

    /// <summary>
    /// IsEnabled feeds only the two service-state properties, so only those are re-raised.
    /// </summary>
    partial void OnIsEnabledChanged(bool value)
    {
        OnPropertyChanged(nameof(IsServiceRunning));
        OnPropertyChanged(nameof(IsServiceStopped));
    }

    partial void OnIsServiceChanged(bool value)
    {
        OnPropertyChanged(nameof(IsServiceRunning));
        OnPropertyChanged(nameof(IsServiceStopped));
    }
}
