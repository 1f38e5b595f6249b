/*
 * Tracks one package's install state for display. Setting Status, DownloadSpeed or ErrorMessage
 * through the generated properties also raises change notifications for the computed properties
 * listed on each field, so bound views refresh them. StatusText looks up translated labels with
 * English fallbacks. DisplayNameWithStatus appends that text, or the speed while downloading, to
 * the package name, except when the task is pending or completed.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Models.Wizard
{
    /// <summary>
    /// Represents an installation task for a package
    /// </summary>
    public partial class PackageInstallTask : ObservableObject
    {
        public PackageRequirement Package { get; set; } = new();

        /// <summary>
        /// Status drives every computed property below, so each of them is notified here when it
        /// changes.
        /// </summary>
        [ObservableProperty] 
        [NotifyPropertyChangedFor(nameof(StatusText))]
        [NotifyPropertyChangedFor(nameof(StatusIcon))]
        [NotifyPropertyChangedFor(nameof(IsInProgress))]
        [NotifyPropertyChangedFor(nameof(DisplayNameWithStatus))]
        private PackageTaskStatus _status = PackageTaskStatus.Pending;

        /// <summary>
        /// Progress notifies only itself; no computed property reads it.
        /// </summary>
        [ObservableProperty] 
        private double _progress;

        /// <summary>
        /// The speed appears in both StatusText and DisplayNameWithStatus, but only while
        /// Downloading.
        /// </summary>
        [ObservableProperty] 
        [NotifyPropertyChangedFor(nameof(StatusText))]
        [NotifyPropertyChangedFor(nameof(DisplayNameWithStatus))]
        private string _downloadSpeed = string.Empty;

        /// <summary>
        /// StartedAt and CompletedAt are plain properties and raise no change notification.
        /// </summary>
        public DateTime? StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        
        [ObservableProperty] 
        [NotifyPropertyChangedFor(nameof(StatusText))]
        private string? _errorMessage;
        
        public bool IsInProgress => Status == PackageTaskStatus.Downloading || Status == PackageTaskStatus.Installing;

        /// <summary>
        /// Gets the icon for the current status
        /// </summary>
        public string StatusIcon => Status switch
        {
            PackageTaskStatus.Pending => "⏳",
            PackageTaskStatus.Downloading => "⬇️", 
            PackageTaskStatus.Installing => "⚙️",
            PackageTaskStatus.Completed => "✅",
            PackageTaskStatus.Failed => "❌",
            _ => "❓"
        };

        /// <summary>
        /// Each label comes from LanguageManager and falls back to English when the lookup returns
        /// null; e.g. Failed with ErrorMessage "timeout" and no translation gives "Failed:
        /// timeout", and Downloading with speed "2 MB/s" gives "Downloading 2 MB/s".
        /// </summary>
        public string StatusText => Status switch
        {
            PackageTaskStatus.Pending => LanguageManager.GetTranslatedText("Status_Pending") ?? "Pending",
            PackageTaskStatus.Downloading => (string.IsNullOrEmpty(DownloadSpeed) 
                ? LanguageManager.GetTranslatedText("Status_Downloading") ?? "Downloading"
                : $"{LanguageManager.GetTranslatedText("Status_Downloading") ?? "Downloading"} {DownloadSpeed}"),
            PackageTaskStatus.Installing => LanguageManager.GetTranslatedText("Status_Installing") ?? "Installing",
            PackageTaskStatus.Completed => LanguageManager.GetTranslatedText("Status_Completed") ?? "Completed",
            PackageTaskStatus.Failed => (string.IsNullOrEmpty(ErrorMessage) 
                ? LanguageManager.GetTranslatedText("Status_Failed") ?? "Failed"
                : $"{LanguageManager.GetTranslatedText("Status_Failed") ?? "Failed"}: {ErrorMessage}"),
            _ => "Unknown"
        };

        /// <summary>
        /// Gets the package name with status suffix
        /// </summary>
        public string DisplayNameWithStatus => Status switch
        {
            PackageTaskStatus.Pending => Package.DisplayName,
            PackageTaskStatus.Completed => Package.DisplayName,
            PackageTaskStatus.Downloading when !string.IsNullOrEmpty(DownloadSpeed) => 
                $"{Package.DisplayName} ({DownloadSpeed})",
            _ => $"{Package.DisplayName} ({StatusText})"
        };
    }
}
