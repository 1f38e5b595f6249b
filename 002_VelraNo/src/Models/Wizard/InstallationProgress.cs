/*
 * Holds the observable state of one wizard installation run: package counts, overall and
 * current-task progress, speed and time text, per-package tasks and log lines. Each annotated
 * field becomes a generated property that raises change notifications when set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace VelraNo.Models.Wizard
{
    /// <summary>
    /// Tracks installation progress for wizard
    /// </summary>
    public partial class InstallationProgress : ObservableObject
    {
        [ObservableProperty]
        private int _totalPackages;

        [ObservableProperty]
        private int _completedPackages;

        /// <summary>
        /// Nothing here derives it from the package counts, so whoever updates those must set this
        /// too.
        /// </summary>
        [ObservableProperty]
        private double _overallProgress;

        [ObservableProperty]
        private string _currentTask = string.Empty;

        [ObservableProperty]
        private double _currentProgress;

        [ObservableProperty]
        private string _downloadSpeed = string.Empty;

        [ObservableProperty]
        private string _remainingTime = string.Empty;

        [ObservableProperty]
        private ObservableCollection<PackageInstallTask> _installTasks = new();

        [ObservableProperty]
        private ObservableCollection<string> _logs = new();

        [ObservableProperty]
        private bool _showDetailedLogs = false;
    }
}
