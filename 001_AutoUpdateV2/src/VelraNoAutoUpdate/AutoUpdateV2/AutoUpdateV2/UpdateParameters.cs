/*
 * Process-wide store for the four update settings. Main fills them from the command line before
 * the app starts, MainViewViewModel reads them, and each value stays empty until assigned.
 */
namespace AutoUpdate;

public static class UpdateParameters
{
    private static string _currentVersion = string.Empty;

    private static string _mainAppName = string.Empty;

    private static string _mainAppPath = string.Empty;

    private static string _updateInfoPath = string.Empty;
    
    public static string CurrentVersion
    {
        get => _currentVersion;
        set => _currentVersion = value;
    }

    public static string MainAppName
    {
        get => _mainAppName;
        set => _mainAppName = value;
    }

    public static string MainAppPath
    {
        get => _mainAppPath;
        set => _mainAppPath = value;
    }

    public static string UpdateInfoPath
    {
        get => _updateInfoPath;
        set => _updateInfoPath = value;
    }
}
