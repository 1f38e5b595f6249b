using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.PackageManager;
using VelraNo.Helpers;
using VelraNo.ConfigHelper;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// A collection of static methods for switching software pipeline versions
/// </summary>
public static class VersionSwitchService
{
    /// <summary>
    /// Mapping table of software names to settings keys
    /// </summary>
    private static readonly Dictionary<string, string> SoftwareToSettingsKeyMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { PackageConstants.PHP, SettingNameConstants.ProjectPhp },
        { PackageConstants.NodeJS, SettingNameConstants.ProjectNodejs },
        { PackageConstants.Python, SettingNameConstants.ProjectPython },
        { PackageConstants.Ruby, SettingNameConstants.ProjectRuby },
        { PackageConstants.Java, SettingNameConstants.ProjectJava }
    };

    /// <summary>
    /// Asynchronously switches the version of a specified software package
    /// </summary>
    /// <param name="package">Software name (e.g., ruby, java)</param>
    /// <param name="majorVersion">Target main version (e.g., 4.0)</param>
    /// <returns>Operation status</returns>
    public static async Task<VersionSwitchResult> SwitchVersionAsync(string package, string majorVersion)
    {
        package = package.ToLowerInvariant();

        // A null service list counts as empty and yields NotInstalled. Names match ignoring case,
        // but MajorVersion must match exactly, so "4.0" and "4.00" differ.
        var installedService = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .Any(s => s.ServiceName.Equals(package, StringComparison.OrdinalIgnoreCase)
                      && s.MajorVersion == majorVersion
                      && s.IsInstalled);

        if (!installedService)
        {
            return VersionSwitchResult.NotInstalled;
        }

        // The steps run in order, and an exception part way through does not undo the earlier
        // ones. For example, the stored setting stays even if the link or config step fails.
        try
        {
            // Packages missing from the map skip the stored setting but still get the link, config
            // and PATH steps.
            if (SoftwareToSettingsKeyMap.TryGetValue(package, out var settingKey))
            {
                DatabaseHelper.UpsertSetting(settingKey, majorVersion);
            }

            await new PackageInstaller(package, majorVersion, null).CreatePackageCurrentSymbolicLink(true);

            await ConfHelper.GenerateConfForService(package, majorVersion, string.Empty, true);

            SystemPathManager.UpdateSystemEnvironment(DatabaseHelper.GetPathPriorityMode());

            if (package == PackageConstants.PHP)
            {
                await UpdateAllWebsiteConfigsAndRestartAsync();
            }

            return VersionSwitchResult.Ok;
        }
        catch (Exception ex)
        {
            // Every exception becomes a Fail result carrying its message, so callers never see the
            // exception itself.
            return VersionSwitchResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Regenerate the config files of all enabled websites and restart the web server
    /// </summary>
    private static async Task UpdateAllWebsiteConfigsAndRestartAsync()
    {
        var allWebsites = DatabaseHelper
            .GetAllWebsites()
            .Where(w => w.IsEnabled);

        foreach (var website in allWebsites)
        {
            await HostManager.ProcessWebsiteConfigFileAsync(website);
        }

        // The web server restarts once, after every enabled site's config has been processed.
        await HostManager.RestartWebServerAsync();
    }
}
