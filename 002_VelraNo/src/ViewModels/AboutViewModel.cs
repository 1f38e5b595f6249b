using System.Diagnostics;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// About page: app name, version (clicking the version 10 times turns on debug mode, see AboutView) and the website link.
/// </summary>
public partial class AboutViewModel : ViewModelBase
{
    public string AppName => "VelraNo";

    /// <summary>Version of the running program.</summary>
    public string AppVersion { get; } =
        (Assembly.GetEntryAssembly() ?? typeof(AboutViewModel).Assembly).GetName().Version?.ToString() ?? string.Empty;

    /// <summary>The product website.</summary>
    public string WebsiteUrl => AppSettings.WebUrl;

    [RelayCommand]
    private void OpenWebsite()
    {
        OpenUrl(WebsiteUrl);
    }

    private static void OpenUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception e)
        {
            DebugLog.Log("AboutViewModel::OpenUrl failed: " + e.Message);
        }
    }
}
