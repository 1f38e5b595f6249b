/*
 * Holds the bindable state of one service row: version strings, status text and icon, visibility
 * flags for each action button, download and install progress, and the commands those buttons run.
 * Each [ObservableProperty] field becomes a generated public property that raises PropertyChanged
 * when its value changes, so a bound view refreshes on every assignment. The class has no logic of
 * its own, and every command is a nullable slot that something outside must assign.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;

using VelraNo.Views;

namespace VelraNo.Models
{
    public partial class ServiceItemModel : ObservableObject
    {
        [ObservableProperty] private string _version = string.Empty;
        [ObservableProperty] private string _latestVersion = string.Empty;

        /// <summary>
        /// Commands stay null until assigned from outside the model.
        /// </summary>
        [ObservableProperty] private IAsyncRelayCommand? _upgradeServiceCommand;
        /// <summary>
        /// Unlike the other strings, the status starts as the literal "restart" rather than empty.
        /// </summary>
        [ObservableProperty] private string _serviceStatus = "restart";

        [ObservableProperty] private string _serviceStatusString = string.Empty;

        [ObservableProperty] private string _serviceStatusIcon = string.Empty;

        [ObservableProperty] private string _serviceStatusSvgColorString = string.Empty;
        [ObservableProperty] private bool _isPidVisible;
        [ObservableProperty] private string _pid = string.Empty;
        /// <summary>
        /// The object parameter accepts whatever CommandParameter the view passes.
        /// </summary>
        [ObservableProperty] private IAsyncRelayCommand<object>? _enableToggleCommand;
        [ObservableProperty] private bool _isEnabled;
        [ObservableProperty] private bool _isEnableToggleVisible;
        [ObservableProperty] private string _toggleToolTip = string.Empty;
        [ObservableProperty] private IAsyncRelayCommand<string>? _startServiceCommand;
        [ObservableProperty] private bool _isStartServiceButtonVisible;
        [ObservableProperty] private IAsyncRelayCommand<string>? _stopServiceCommand;
        [ObservableProperty] private bool _isStopServiceButtonVisible;
        [ObservableProperty] private IAsyncRelayCommand<string>? _restartServiceCommand;
        [ObservableProperty] private bool _isRestartServiceButtonVisible;
        [ObservableProperty] private IRelayCommand<string>? _viewServiceLogCommand;
        [ObservableProperty] private bool _isLogButtonVisible;
        [ObservableProperty] private IAsyncRelayCommand? _startDownloadCommand;
        [ObservableProperty] private bool _isDownloading;
        [ObservableProperty] private bool _isInstallButtonVisible;
        [ObservableProperty] private IAsyncRelayCommand<object>? _unInstallServiceCommand ;
        [ObservableProperty] private bool _isUninstallButtonVisible;
        [ObservableProperty] private string _statusText = string.Empty;
        [ObservableProperty] private IRelayCommand? _cancelDownloadCommand;
        [ObservableProperty] private bool _isDownloadProgressChanged;
        /// <summary>
        /// Nullable, so "no value" stays distinct from a progress of 0.
        /// </summary>
        [ObservableProperty] private double? _progress;
        [ObservableProperty] private bool _isInstalling;
        [ObservableProperty] private string _installStatusText = string.Empty;
        [ObservableProperty] private bool _isInstallProgressChanged;
        /// <summary>
        /// Kept separate from download Progress, so download and install can report independently.
        /// </summary>
        [ObservableProperty] private double? _installProgress;
    }
}
