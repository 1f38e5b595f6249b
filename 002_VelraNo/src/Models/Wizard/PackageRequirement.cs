/*
 * Describes one installable package: its identity, the chosen version's download details, and
 * flags for required, uninstallable and VIP status. IsSelected, AvailableVersions and
 * SelectedVersion raise change notifications; the other properties are plain. Setting
 * SelectedVersion to a key of VersionMapping copies that entry's version, URL, file name and hash
 * into the matching properties, so the mapping must be filled before a version is chosen.
 * FriendlyName and FormattedSize are recomputed on each read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models.Wizard
{
    /// <summary>
    /// Represents a package requirement for installation
    /// </summary>
    public partial class PackageRequirement : ObservableObject
    {
        // Backing fields for non-observable properties
        private long _fileSize;
        private bool _isRequired;
        /// <summary>
        /// Packages can be uninstalled unless told otherwise; the other flags default to false.
        /// </summary>
        private bool _canUninstall = true;
        private bool _requiresVIP;

        public string Name { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string FriendlyName
        {
            get
            {
                // Extract the friendly name from DisplayName or Name
                // Examples: "PHP 8.3.11" -> "PHP", "MySQL 8.0.35" -> "MySQL", "Mailpit" -> "Mailpit"
                if (!string.IsNullOrEmpty(DisplayName) && DisplayName.Contains(' '))
                {
                    // Split keeps empty parts, so a DisplayName with a leading space yields an
                    // empty friendly name.
                    var parts = DisplayName.Split(' ');
                    if (parts.Length >= 1)
                    {
                        return parts[0]; // Take the first component as friendly name
                    }
                }
                
                // Fallback to DisplayName if no space found
                if (!string.IsNullOrEmpty(DisplayName))
                {
                    return DisplayName;
                }

                // Fallback to Name formatted
                if (!string.IsNullOrEmpty(Name))
                {
                    // Reached only with an empty DisplayName; upper-cases the first letter, e.g.
                    // "mailpit" becomes "Mailpit".
                    return char.ToUpper(Name[0]) + Name[1..];
                }

                // Name is null or empty here, so it is returned as is.
                return Name;
            }
        }
        public string MajorVersion { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        /// <summary>
        /// Plain get/set: changing it raises no notification for FileSize or FormattedSize.
        /// </summary>
        public long FileSize 
        { 
            get => _fileSize;
            set => _fileSize = value;
        }
        public string Hash { get; set; } = string.Empty;
        public bool IsRequired 
        { 
            get => _isRequired;
            set => _isRequired = value;
        }
        public bool CanUninstall 
        { 
            get => _canUninstall;
            set => _canUninstall = value;
        }
        public string Category { get; set; } = string.Empty;
        public bool RequiresVIP 
        { 
            get => _requiresVIP;
            set => _requiresVIP = value;
        }
        
        /// <summary>
        /// Keys are version strings compared exactly against SelectedVersion; an entry must exist
        /// before its version is selected.
        /// </summary>
        public Dictionary<string, VersionInfo> VersionMapping { get; set; } = new();
        
        [ObservableProperty]
        private bool _isSelected;
        
        [ObservableProperty]
        private ObservableCollection<string> _availableVersions = new();
        
        [ObservableProperty]
        private string _selectedVersion = string.Empty;

        /// <summary>
        /// Called by the generated SelectedVersion setter after the value changes. An empty or
        /// unmapped version leaves every copied field as it was. FileSize is never taken from the
        /// mapping, and the copied properties raise no notifications of their own.
        /// </summary>
        partial void OnSelectedVersionChanged(string value)
        {
            if (!string.IsNullOrEmpty(value) && VersionMapping.ContainsKey(value))
            {
                DebugLog.Log($"Package {FriendlyName} version changed to {value}", 
                    nameof(PackageRequirement), nameof(OnSelectedVersionChanged));
                    
                // The indexer cannot throw here because ContainsKey has just matched the key.
                var selectedVersionInfo = VersionMapping[value];
                
                MajorVersion = selectedVersionInfo.MajorVersion;
                Version = selectedVersionInfo.FullVersion;
                DownloadUrl = selectedVersionInfo.DownloadUrl;
                FileName = selectedVersionInfo.FileName;
                Hash = selectedVersionInfo.Hash;

                DebugLog.Log($"Updated MajorVersion to: {MajorVersion}", 
                    nameof(PackageRequirement), nameof(OnSelectedVersionChanged));
                DebugLog.Log($"Updated Version to: {Version}", 
                    nameof(PackageRequirement), nameof(OnSelectedVersionChanged));
                DebugLog.Log($"Updated FileName to: {FileName}", 
                    nameof(PackageRequirement), nameof(OnSelectedVersionChanged));
            }
        }

        /// <summary>
        /// Gets the formatted file size
        /// </summary>
        public string FormattedSize => FormatBytes(FileSize);
        
        /// <summary>
        /// Divides by powers of 1024 and keeps one decimal; e.g. 1536 gives "1.5 KB" and 5242880
        /// gives "5.0 MB". Anything below 1024, negatives included, is shown in whole bytes, and
        /// the decimal separator follows the current culture.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes < 1024) return $"{bytes} B";
            if (bytes < 1024 * 1024) return $"{bytes / 1024.0:F1} KB";
            if (bytes < 1024 * 1024 * 1024) return $"{bytes / (1024.0 * 1024):F1} MB";
            return $"{bytes / (1024.0 * 1024 * 1024):F1} GB";
        }
        
        /// <summary>
        /// Version information structure for VersionMapping
        /// </summary>
        public class VersionInfo
        {
            /// <summary>
            /// Mirrors the fields copied into the package by OnSelectedVersionChanged; FullVersion
            /// is copied into Version.
            /// </summary>
            public string MajorVersion { get; set; } = string.Empty;
            public string FullVersion { get; set; } = string.Empty;
            public string DownloadUrl { get; set; } = string.Empty;
            public string FileName { get; set; } = string.Empty;
            public string Hash { get; set; } = string.Empty;
        }
    }
}
