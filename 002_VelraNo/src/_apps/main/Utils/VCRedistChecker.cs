using Microsoft.Win32;
using VelraNo.Models;
using VelraNo.Data;
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace VelraNo.Utils;

/// <summary>
/// Provides functionality to check if Visual C++ Redistributables are installed on Windows.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public static class VCRedistChecker
{
    /// <summary>
    /// Checks if a specific Visual C++ Redistributable is installed for the given architecture.
    /// </summary>
    /// <param name="keyNameFragment">The fragment of the registry key name specific to the VC version (e.g., "12.0").</param>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <param name="versionName">The user-friendly name of the version (e.g., "VC12").</param>
    /// <returns>True if the redistributable is detected, otherwise false.</returns>
    private static bool IsVCRedistInstalled(string keyNameFragment, VCRedistArchitecture architecture, string versionName)
    {
        // Off Windows, the dependency is always reported as installed, so callers are never
        // blocked.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) 
        {
            return true;
        }

        // Determine the architecture part of the registry key name
        string architPart = (architecture == VCRedistArchitecture.x64) ? "x64" : "x86";

        // Base path for the registry key. For 64-bit OS, x86 apps can focus on Wow6432Node.
        // For 64-bit OS, x64 apps use the native path.
        // For 32-bit OS, only x86 is possible.
        string subkeyName = (Environment.Is64BitOperatingSystem && architecture == VCRedistArchitecture.x86)
            ? $@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}"
            : $@"SOFTWARE\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}";
        
        // Determine registry view
        RegistryView viewToUse = RegistryView.Default; // Default for 32-bit OS
        // On a 64-bit OS the view is chosen explicitly, so the result depends on the architecture
        // being checked and not on the bitness of this process. With Default, a 32-bit process
        // would be redirected to the 32-bit view even when checking x64.
        if (Environment.Is64BitOperatingSystem)
        {
            // For 64-bit OS:
            // If checking for x64, use RegistryView.Registry64 and native path.
            // If checking for x86, use RegistryView.Registry32 and Wow6432Node path.
            viewToUse = (architecture == VCRedistArchitecture.x64) ? RegistryView.Registry64 : RegistryView.Registry32;
            // Adjust subkeyName for Wow6432Node if checking x86 on 64-bit OS
            if (architecture == VCRedistArchitecture.x86)
            {
                subkeyName = $@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}";
            }
            else
            {
                subkeyName = $@"SOFTWARE\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}";
            }
        }
        else // 32-bit OS
        {
            // A 32-bit OS has no x64 runtime, so this returns false before any registry access.
            if(architecture == VCRedistArchitecture.x64)
            {
                DebugLog.Log($"Cannot check for x64 redistributable {versionName} on a 32-bit operating system.", "VCRedist", "Info");
                return false; // Cannot be x64 on 32-bit OS
            }
            subkeyName = $@"SOFTWARE\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}";
        }

        // Registry errors such as denied access are logged and treated as not found. Execution
        // continues to the alternate-path check rather than returning.
        try
        {
            // OpenSubKey returns null for a missing key instead of throwing, so absence goes
            // through the null check, not the catch.
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, viewToUse))
            using (var runtimesKey = baseKey.OpenSubKey(subkeyName))
            {
                if (runtimesKey != null)
                {
                    // As in the 14.x check, only an integer 1 counts as installed. A missing value
                    // or any other type falls through to the alternate paths.
                    object? installedValue = runtimesKey.GetValue("Installed");
                    
                    // Check if the value is present and equals 1 (integer)
                    if (installedValue != null && installedValue is int && (int)installedValue == 1)
                    {
                        DebugLog.Log($"{versionName} ({architPart}) detected at {subkeyName}.", "VCRedist", "Info");
                        return true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Error checking for Visual C++ {versionName} ({architPart}) at {subkeyName}: {ex.Message}", "VCRedist", "Info");
        }

        // Additional check of alternative registry paths for x64 on a 64-bit OS.
        if ((keyNameFragment == "10.0" || keyNameFragment == "11.0" || keyNameFragment == "12.0") && architecture == VCRedistArchitecture.x64 && Environment.Is64BitOperatingSystem)
        {
            // This second pass only applies to 10.0, 11.0 and 12.0 checking x64 on a 64-bit OS.
            // Every path is opened in the 64-bit view, the first path with Installed == 1 returns
            // true, and an exception on one path moves on to the next.
            string[] vc14RegPaths = new string[]
            {
                // HKLM\SOFTWARE\Microsoft\VisualStudio\$VS_Version_Key$\VC\Runtimes\$x64or86$\Installed = 1
                $@"SOFTWARE\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}", // Native
                $@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}",
                $@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\{keyNameFragment}\VC\Runtimes\{architPart}"
            };

            foreach (var regPath in vc14RegPaths)
            {
                RegistryView viewForVC14 = RegistryView.Registry64; // Native 64-bit view
                try
                {
                    DebugLog.Log($"Checking registry path for {versionName} ({architPart}): {regPath} in view {viewForVC14}", "VCRedist", "Info");
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, viewForVC14))
                    using (var vcKey = baseKey.OpenSubKey(regPath))
                    {
                        if (vcKey != null)
                        {
                            object? installedValue = vcKey.GetValue("Installed");
                            if (installedValue != null && installedValue is int && (int)installedValue == 1)
                            {
                                DebugLog.Log($"{versionName} ({architPart}) detected at {regPath}.", "VCRedist", "Info");
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error checking for Visual C++ {versionName} ({architPart}) at {regPath}: {ex.Message}", "VCRedist", "Info");
                }
            }
        }
        

        // This is reached when the key is missing, when Installed is absent or not 1, or after a
        // caught exception on every path.
        DebugLog.Log($"{versionName} ({architPart}) not detected in registry paths.", "VCRedist", "Info");
        return false;
    }

    /// <summary>
    /// Checks if a Visual C++ 2015-2022 (VC14, v14.x) Redistributable is installed for the given architecture and meets a minimum build number.
    /// This function specifically targets the newer registry structure for v14.x.
    /// </summary>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <param name="minimumBuild">The minimum required build number. Defaults to 23026.</param>
    /// <returns>True if the VC++ 14.x Redistributable is detected and meets the build requirement, otherwise false.</returns>
    public static bool IsVC14PlusInstalled(VCRedistArchitecture architecture, uint minimumBuild = 23026)
    {
        string architPart = (architecture == VCRedistArchitecture.x64) ? "x64" : "x86";
        // The main key for VS2015/2017/2019/2022 redistributables
        string subkeyName = (Environment.Is64BitOperatingSystem && architecture == VCRedistArchitecture.x86)
            ? $@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\{architPart}"
            : $@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\{architPart}";
        
        // Determine registry view based on architecture and OS type
        RegistryView viewToUse = RegistryView.Default; // Default for 32-bit OS
        if (Environment.Is64BitOperatingSystem)
        {
            viewToUse = (architecture == VCRedistArchitecture.x64) ? RegistryView.Registry64 : RegistryView.Registry32;
        }
        else if (architecture == VCRedistArchitecture.x64) // 32-bit OS but checking for x64
        {
            // This returns false without logging, unlike the equivalent branch in
            // IsVCRedistInstalled.
            return false; // Cannot be x64 on 32-bit OS
        }


        try
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, viewToUse))
            using (var runtimesKey = baseKey.OpenSubKey(subkeyName))
            {
                if (runtimesKey != null)
                {
                    object? installedValue = runtimesKey.GetValue("Installed");
                    // Only a DWORD value of 1 counts. A REG_SZ "1" comes back from GetValue as a
                    // string and fails the int test.
                    if (installedValue != null && installedValue is int && (int)installedValue == 1)
                    {
                        object? versionValue = runtimesKey.GetValue("Version");
                        if (versionValue != null && versionValue is string versionString)
                        {
                            // Version string is like "v14.29.30133.0"
                            if (Version.TryParse(versionString.TrimStart('v', 'V'), out Version? installedVersion))
                            {
                                // Worked example: "v14.29.30133.0" is trimmed to "14.29.30133.0",
                                // giving Major 14 and Build 30133. Since 30133 >= 23026, the
                                // default minimum is met.
                                if (installedVersion.Major == 14 && (uint)installedVersion.Build >= minimumBuild)
                                {
                                    DebugLog.Log($"Visual C++ 14.x ({architPart}) detected. Version: {versionString}, Parsed Build: {installedVersion.Build}. Minimum required: {minimumBuild}.", "VCRedistChecker", "Info");
                                    return true;
                                }
                            }
                        }
                        // Fallback to checking the VsInstallerBuildNumber if Version string parsing fails or is not available
                        object? buildNumberValue = runtimesKey.GetValue("VsInstallerBuildNumber");
                        // This fallback runs whenever the Version check above did not return true,
                        // not only when parsing fails. A Version with a low build or a Major other
                        // than 14 can still pass here if VsInstallerBuildNumber is a DWORD at or
                        // above minimumBuild.
                        if (buildNumberValue != null && buildNumberValue is int buildNumber)
                        {
                             DebugLog.Log($"Visual C++ 14.x ({architPart}) detected. VsInstallerBuildNumber: {buildNumber}", "VCRedistChecker", "Info");
                            if ((uint)buildNumber >= minimumBuild)
                            {
                                return true;
                            }
                        }
                         // The key exists with Installed == 1, but neither check met the minimum.
                         // This returns false without reaching the "not detected" log below.
                         DebugLog.Log($"Visual C++ 14.x ({architPart}) detected, but version or build number does not meet criteria. Minimum build: {minimumBuild}.", "VCRedistChecker", "Info");
                         return false; // Detected, but criteria not met
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // After an exception this falls through to the "not detected" log and returns false.
            DebugLog.Log($"Error checking for Visual C++ 14.x ({architPart}): {ex.Message}", "VCRedistChecker", "Info");
        }
        DebugLog.Log($"Visual C++ 14.x ({architPart}) not detected. Minimum build: {minimumBuild}.", "VCRedistChecker", "Info");
        return false;
    }

    /// <summary>
    /// Checks if Visual C++ 2013 (VC12, v12.0) Redistributable is installed for the given architecture.
    /// </summary>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <returns>True if detected, otherwise false.</returns>
    public static bool IsVC12Installed(VCRedistArchitecture architecture)
    {
        // Registry key paths for VC 12.0:
        // Standard (x86 or x64 based on reg view): SOFTWARE\Microsoft\VisualStudio\12.0\VC\Runtimes\x[86|64]
        // Wow6432Node (x86 on x64 OS): SOFTWARE\Wow6432Node\Microsoft\VisualStudio\12.0\VC\Runtimes\x86 (checked within Registry32 view)
        
        return IsVCRedistInstalled("12.0", architecture, "VC12");
    }

    /// <summary>
    /// Checks if Visual C++ 2012 (VC11, v11.0) Redistributable is installed for the given architecture.
    /// </summary>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <returns>True if detected, otherwise false.</returns>
    public static bool IsVC11Installed(VCRedistArchitecture architecture)
    {
        return IsVCRedistInstalled("11.0", architecture, "VC11");
    }

    /// <summary>
    /// Checks if Visual C++ 2010 (VC10, v10.0) Redistributable is installed for the given architecture.
    /// </summary>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <returns>True if detected, otherwise false.</returns>
    public static bool IsVC10Installed(VCRedistArchitecture architecture)
    {
        return IsVCRedistInstalled("10.0", architecture, "VC10");
    }

    /// <summary>
    /// Checks if Visual C++ 2008 (VC9, v9.0) Redistributable is installed for the given architecture.
    /// </summary>
    /// <param name="architecture">The architecture to check (x86 or x64).</param>
    /// <returns>True if detected, otherwise false.</returns>
    public static bool IsVC9Installed(VCRedistArchitecture architecture)
    {
        return IsVCRedistInstalled("9.0", architecture, "VC9");
    }

    /// <summary>
    /// Checks if the required Visual C++ Redistributable version is installed for the current application architecture.
    /// </summary>
    /// <param name="version">The required Visual C++ Redistributable version.</param>
    /// <param name="minimumBuild">The minimum required build number (applicable to VC14+). Defaults to 23026.</param>
    /// <returns>True if the required redistributable is installed, otherwise false.</returns>
    public static bool CheckDependencies(VCRedistVersion version, uint? minimumBuild = null)
    {
        VCRedistArchitecture currentAppArchitecture;
        // This uses the process architecture, not the OS architecture. A 32-bit process on a
        // 64-bit OS therefore checks the x86 redistributable, and Arm processes throw.
        var processArch = RuntimeInformation.ProcessArchitecture;
        if (processArch == Architecture.X64)
        {
            currentAppArchitecture = VCRedistArchitecture.x64;
        }
        else if (processArch == Architecture.X86)
        {
            currentAppArchitecture = VCRedistArchitecture.x86;
        }
        else
        {
            // Other architectures (ARM, etc.) are not supported.
            throw new NotSupportedException("VC++ Redistributable checking is only currently supported for x86 and x64 application architectures.");
        }

        // A null minimumBuild becomes 23026, matching the default of IsVC14PlusInstalled. An
        // undefined enum value throws instead of returning false.
        return version switch
        {
            VCRedistVersion.VC9 => IsVC9Installed(currentAppArchitecture),
            VCRedistVersion.VC10 => IsVC10Installed(currentAppArchitecture),
            VCRedistVersion.VC11 => IsVC11Installed(currentAppArchitecture),
            VCRedistVersion.VC12 => IsVC12Installed(currentAppArchitecture),
            VCRedistVersion.VC14Plus => IsVC14PlusInstalled(currentAppArchitecture, minimumBuild ?? 23026),
            _ => throw new ArgumentOutOfRangeException(nameof(version), version, null),
        };
    }

    /// <summary>
    /// Checks the required VC++ Redistributable version for a given software version.
    /// </summary>
    /// <param name="category">The software category (e.g., "php").</param>
    /// <param name="majorVersion">The software major version (e.g., "8.4"). Can be null.</param>
    /// <returns>A VCRedistDependencyResult indicating whether the dependency is met and any relevant error message.</returns>
    public static VCRedistDependencyResult CheckSoftwareVcRequirements(string category, string? majorVersion)
    {
        // Lookup order: first an entry matching both category and majorVersion, then an entry for
        // the category with a null MajorVersion. A null majorVersion can never match the first
        // query. When entries are duplicated, the first one in list order wins.
        VCRedistDependencyModel? vcRequirement;

        // First, try to find a specific dependency for the category and major version
        vcRequirement = VCRedistDependencyData.Dependencies
            .FirstOrDefault(d => d.Category.Equals(category, StringComparison.OrdinalIgnoreCase) &&
                               d.MajorVersion != null &&
                               d.MajorVersion.Equals(majorVersion, StringComparison.OrdinalIgnoreCase));

        // If no specific version match, look for a general requirement for the category
        if (vcRequirement == null)
        {
            vcRequirement = VCRedistDependencyData.Dependencies
                .FirstOrDefault(d => d.Category.Equals(category, StringComparison.OrdinalIgnoreCase) &&
                                   d.MajorVersion == null);
        }

        if (vcRequirement != null)
        {
            // When no build number is configured, CheckDependencies falls back to 23026 for
            // VC14Plus. The build number has no effect for the older versions.
            bool isDependencyMet = vcRequirement.RequiredVcBuildNumber.HasValue
                ? CheckDependencies(vcRequirement.RequiredVcVersion, vcRequirement.RequiredVcBuildNumber.Value)
                : CheckDependencies(vcRequirement.RequiredVcVersion);

            // The failure result carries the same text in ErrorMessage as in the log, so callers
            // can show it directly.
            if (!isDependencyMet)
            {
                DebugLog.Log(vcRequirement.VcName + " is required but not installed or does not meet the minimum version.", "PHP3", "Info");
                return new VCRedistDependencyResult
                {
                    Success = false,
                    ErrorMessage = vcRequirement.VcName + " is required but not installed or does not meet the minimum version.",
                    VcName = vcRequirement.VcName
                };
            }

            DebugLog.Log(vcRequirement.VcName + " is installed and meets requirements.", "PHP3", "Info");
            return new VCRedistDependencyResult { Success = true, VcName = vcRequirement.VcName };
        }

        // When no rule exists for the category, the result is Success with no VcName. A
        // NotSupportedException from CheckDependencies on a non-x86/x64 process is not caught and
        // propagates to the caller.
        DebugLog.Log($"{category} {majorVersion ?? "N/A"} does not have a specific VC++ dependency defined, or no VC++ found.", "PHP3", "Info");
        return new VCRedistDependencyResult { Success = true };
    }
}
