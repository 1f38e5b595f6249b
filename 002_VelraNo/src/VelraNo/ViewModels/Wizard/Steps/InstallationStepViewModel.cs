/*
 * Runs the wizard step that downloads and installs every package the user selected, then stores
 * default settings for them. Entering the step calls StartInstallationAsync. It creates one
 * progress row per package, then runs InstallPackageWithProgressAsync for each package on the
 * thread pool, with a semaphore allowing three at a time. Each worker takes its package from
 * download through extraction. Rows, counters and the observable flags are changed on the UI
 * thread through the Avalonia dispatcher. After every worker finishes, the step reports success,
 * refreshes services, broadcasts a change message and writes missing settings. Cancel, Retry, Next
 * and Previous are enabled or disabled by IsInstalling, IsCompleted, HasError and CanGoBack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ApiClient;
using VelraNo.Helpers;
using VelraNo.Models.Wizard;
using VelraNo.PackageManager;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Concurrent;

namespace VelraNo.ViewModels.Wizard.Steps
{
    /// <summary>
    /// Installation step ViewModel - Manages package installation process execution and displays installation progress
    /// Includes download management, installation progress tracking, error handling, and completion status display
    /// </summary>
    public partial class InstallationStepViewModel : WizardStepViewModel
    {
        #region Observable Properties

        /// <summary>
        /// Installation progress information including overall progress and individual task status
        /// </summary>
        [ObservableProperty]
        private InstallationProgress _progress = new();
        
        /// <summary>
        /// Whether installation is currently in progress
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
        [NotifyCanExecuteChangedFor(nameof(RetryCommand))]
        [NotifyPropertyChangedFor(nameof(ShowInstallTasks))]
        private bool _isInstalling;
        
        /// <summary>
        /// Whether installation has completed (regardless of success or failure)
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        [NotifyCanExecuteChangedFor(nameof(CancelCommand))]
        private bool _isCompleted;
        
        /// <summary>
        /// Whether installation encountered errors
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        [NotifyCanExecuteChangedFor(nameof(RetryCommand))]
        [NotifyPropertyChangedFor(nameof(ShowInstallTasks))]
        private bool _hasError;
        
        #endregion

        /// <summary>
        /// The task list stays visible while installing and after a failure; both flags carry
        /// NotifyPropertyChangedFor, so the view re-reads this whenever either changes.
        /// </summary>
        public bool ShowInstallTasks => IsInstalling || HasError;
        
        /// <summary>
        /// Wizard state object containing selected packages list
        /// </summary>
        public WizardState WizardState { get; set; }
        #region Fields
        
        /// <summary>
        /// Cancellation token source for managing async installation operation lifecycle
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        
        /// <summary>
        /// Semaphore to limit concurrent downloads/installs to 3 (MaxParallelDownload)
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(3, 3);

        /// <summary>
        /// Track names of tasks that failed during installation
        /// </summary>
        private readonly List<string> _failedTaskNames = new();
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the installation step ViewModel
        /// Sets page title, description, and button states
        /// </summary>
        public InstallationStepViewModel()
        {
            // When a lookup returns null, the hard-coded text is used instead; Title and
            // Description both use the same translation key.
            Title = LanguageManager.GetTranslatedText("Downloading and Installing") ?? "下载和安装";
            Description = LanguageManager.GetTranslatedText("Downloading and Installing") ?? "正在下载和安装所选组件...";
            // Both navigation directions start closed; the success path, the empty-selection path
            // and the error catch blocks each reopen one of them.
            CanGoBack = false;
            CanGoNext = false; // Disable next button initially until installation completes
        }

        #endregion

        #region Lifecycle method implementation

        /// <summary>
        /// Called when entering installation step
        /// Starts automatic installation process
        /// </summary>
        public override async Task OnEnterAsync()
        {
            // Installation starts as soon as the step is entered, and the awaited task only
            // finishes after installation has succeeded, failed or been cancelled.
            DebugLog.Log("Installation step: Entering installation step");
            await StartInstallationAsync();
        }

        #endregion

        #region Installation core method

        /// <summary>
        /// Installation progress
        /// Execute complete package installation process including progress tracking, error handling, and state management
        /// </summary>
        private async Task StartInstallationAsync()
        {
            // With nothing to install, the step counts as completed at once and no ping, temp
            // directory or worker is created.
            if (WizardState == null || WizardState.SelectedPackages.Count == 0)
            {
                DebugLog.Log("[INSTALLATION DEBUG] No packages selected or WizardState is null, skipping installation");
                IsCompleted = true;
                CanGoNext = true; // Allow user to proceed to next step when no packages are selected
                return;
            }

            // Resetting these flags here also covers a Retry run; their attributes re-query
            // Cancel, Retry and Next, so Cancel becomes available from this point.
            IsInstalling = true;
            IsCompleted = false;
            HasError = false;
            ErrorMessage = string.Empty;
            
            // The same lock guards the read in the general catch block, so clearing and reading
            // the failed-name list never overlap.
            lock (_failedTaskNames)
            {
                _failedTaskNames.Clear();
            }
            
            // A new source is created on every run, so a token cancelled by an earlier run does
            // not stop a retry; Cancel reads whichever source is current.
            _cancellationTokenSource = new CancellationTokenSource();
            DebugLog.Log($"[INSTALLATION DEBUG] Starting installation of {WizardState.SelectedPackages.Count} packages");
            
            try
            {
                // Report installation started via Ping API
                _ = Task.Run(async () =>
                {
                    try
                    {
                        DebugLog.Log("Reporting install start ping");
                        // The start ping is fire-and-forget: it is discarded and not awaited, so
                        // installation goes on at once, and its own try/catch keeps a network
                        // failure from surfacing as an unobserved exception.
                        var response = await ApiRequestManager.Shared.PingAsync(PING_ACTION_INSTALL);
                        if (response.IsSuccess)
                        {
                            DebugLog.Log("Install start ping reported successfully");
                        }
                        else
                        {
                            DebugLog.Log($"Failed to report install start: {response.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"Error reporting install start: {ex.Message}");
                    }
                });

                // Initialize installation progress
                Progress.TotalPackages = WizardState.SelectedPackages.Count;
                // Overall progress is later derived as CompletedPackages divided by TotalPackages,
                // so TotalPackages must be set before any worker posts an update.
                Progress.CompletedPackages = 0;
                Progress.CurrentTask = LanguageManager.GetTranslatedText("WIZARD_PREPARING_INSTALLATION") ?? "Prepare Installation...";
                
                // Create temporary download directory
                var tempDir = Path.Combine(AppSettings.basePath, DIRECTORY_DATA, DIRECTORY_TEMP);
                // All packages download into one shared folder, and each file gets its own name
                // made from the package name and version.
                Directory.CreateDirectory(tempDir);

                // Pre-create installTask objects for each package
                Progress.InstallTasks.Clear();
                // Rows are added to the observable collection on the UI thread before any worker
                // starts, so each worker only changes fields on an existing row. If two packages
                // share a Name, both rows are added, but the dictionary keeps the later one, and
                // both workers report to that row.
                var taskObjects = new Dictionary<string, PackageInstallTask>();
                
                foreach (var package in WizardState.SelectedPackages)
                {
                    var installTask = new PackageInstallTask
                    {
                        Package = package,
                        Status = PackageTaskStatus.Pending,
                        Progress = 0
                    };
                    
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        Progress.InstallTasks.Add(installTask);
                    });
                    
                    taskObjects[package.Name] = installTask;
                }

                // Process downloads and installs in parallel with semaphore and cancellation support
                var tasks = new List<Task>();
                // The captured local is incremented with Interlocked by concurrent workers; each
                // posted UI update reads its value at the time the update runs, not at the time it
                // was posted.
                int completedCounter = 0; // Shared counter for completed packages

                foreach (var package in WizardState.SelectedPackages)
                {
                    // Only checked between scheduling calls. Returning here skips WhenAll for
                    // workers already scheduled; the finally still clears IsInstalling, and
                    // neither IsCompleted nor HasError is set.
                    if (_cancellationTokenSource.Token.IsCancellationRequested)
                    {
                        DebugLog.Log("Installation was canceled by the user.");
                        return;
                    }

                    // Schedule a task to download & install this package
                    var installTaskWrapped = Task.Run(async () =>
                    {
                        // Wait for a slot in the semaphore, supporting cancellation
                        await _semaphore.WaitAsync(_cancellationTokenSource.Token);
                        // The try starts only after WaitAsync has returned, so a wait cancelled
                        // before a slot was taken never calls Release, and the semaphore count
                        // stays correct.
                        try
                        {
                            // The row was created in the first loop; looking it up by Name links
                            // this worker's progress to the visible entry.
                            var installTask = taskObjects[package.Name];
                            await InstallPackageWithProgressAsync(package, tempDir, installTask, _cancellationTokenSource.Token);
                            
                            // Increment completed packages counter
                            Interlocked.Increment(ref completedCounter);

                            // Example: with four packages, the third to finish posts
                            // CompletedPackages 3 and OverallProgress 3 / 4 * 100 = 75.
                            Dispatcher.UIThread.Post(() =>
                            {
                                Progress.CompletedPackages = completedCounter;
                                Progress.OverallProgress = (double)completedCounter / Progress.TotalPackages * 100;
                            });
                        }
                        finally
                        {
                            // Releasing in finally frees the slot even when the install throws, so
                            // the next waiting package can start; at most three run at once
                            // because the semaphore was built with a count of 3.
                            _semaphore.Release();
                        }
                    }, _cancellationTokenSource.Token);

                    // Passing the token to Task.Run means a worker not yet started when Cancel is
                    // pressed ends as cancelled without running. When the list is awaited with
                    // WhenAll, a faulted worker's exception is thrown ahead of a cancellation,
                    // which decides which catch block below runs.
                    tasks.Add(installTaskWrapped);
                }

                // Wait for all downloads / installs to complete
                await Task.WhenAll(tasks);
                
                // Cleanup temporary directory (optional)
                try
                {
                    // Reached only when every worker succeeded, so downloaded archives are deleted
                    // only on success; a failed or cancelled run leaves them in the temp folder. A
                    // delete error is logged and does not fail the install.
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Cleanup of temporary directory failed: {ex.Message}");
                }

                // CanGoNext is set after IsCompleted, so the re-query that IsCompleted triggers
                // still sees CanGoNext as false; the explicit NotifyCanExecuteChanged below makes
                // Next pick up both values.
                IsCompleted = true;
                CanGoNext = true;
                Progress.CurrentTask = LanguageManager.GetTranslatedText("Installation completed!") ?? "Installation completed!";
                Progress.OverallProgress = 100;
                NextCommand.NotifyCanExecuteChanged();
                
                DebugLog.Log("All package download and install completed successfully");
                
                // Report installation success via Ping API
                try
                {
                    DebugLog.Log("Reporting install success ping");
                    // The success ping is awaited, unlike the start ping, so service refresh and
                    // settings only run after it returns or throws; a failure here is only logged.
                    var response = await ApiRequestManager.Shared.PingAsync(PING_ACTION_INSTALL_SUCCESS);
                    if (response.IsSuccess)
                    {
                        DebugLog.Log("Install success ping reported successfully");
                    }
                    else
                    {
                        DebugLog.Log($"Failed to report install success: {response.Message}");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error reporting install success: {ex.Message}");
                }

                DebugLog.Log(string.Empty);
                DebugLog.Log("[INSTALLATION DEBUG] StartInstallationAsync completed successfully");

                // Reflesh service after all InstallAsync completed
                // This will (re)start all services and also update the ServiceListViewModel
                try
                {
                    DebugLog.Log("[INSTALLATION DEBUG] Calling RefreshServiceList to start/refresh all services");
                    // Runs after all packages are extracted, so services are refreshed against the
                    // newly installed files; any exception is logged and the step still counts as
                    // complete.
                    AppSettings.Instance.RefreshServiceList();
                    DebugLog.Log("[INSTALLATION DEBUG] RefreshServiceList completed successfully");
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[INSTALLATION DEBUG] RefreshServiceList failed: {ex.Message}");
                }

                // Send a message
                // This will trigger view content re-loading
                try
                {
                    DebugLog.Log("[INSTALLATION DEBUG] Sending ServiceChangedMessage");
                    // The sender is held through a WeakReference, so receivers of the message do
                    // not keep this step alive.
                    WeakReferenceMessenger.Default.Send(new ServiceChangedMessage()
                    {
                        Sender = new WeakReference(this)
                    });
                    DebugLog.Log("[INSTALLATION DEBUG] ServiceChangedMessage sent successfully");
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[INSTALLATION DEBUG] Failed to send ServiceChangedMessage: {ex.Message}");
                }

                // Final completion confirmation
                DebugLog.Log("[INSTALLATION DEBUG] All installation processes completed");
                DebugLog.Log(string.Empty);

                // Default settings are written last, after the service refresh and the change
                // message, so those two run before the new defaults are in the database or on
                // AppSettings.
                DebugLog.Log("All package download and install completed successfully");

                // Store default settings for the installed packages
                InitializeDefaultPackageSettings();
            }
            catch (OperationCanceledException)
            {
                DebugLog.Log("[INSTALLATION DEBUG] Installation has been canceled");
                
                HasError = true;
                CanGoBack = true; // allow the user to navigate back on error
                PreviousCommand.NotifyCanExecuteChanged();
                RetryCommand.NotifyCanExecuteChanged();
                // Cancellation is reported as an error so that Retry and Previous open up. The
                // explicit Retry re-query runs while IsInstalling is still true, so the command
                // stays disabled until the finally clears IsInstalling and re-queries it again.
                ErrorMessage = LanguageManager.GetTranslatedText("Installation was canceled by the user.") ?? "Installation was canceled by the user.";
                Progress.CurrentTask = LanguageManager.GetTranslatedText("Installation was canceled by the user.") ?? "Installation was canceled by the user.";
                // Send ping event - cancellation
                WizardStepViewModel.SendPing("wizard_install_canceled", null);
            }
            catch (Exception ex)
            {
                // This block catches any failure, including the first package error that WhenAll
                // passes on; it opens Previous and Retry the same way as the cancel path.
                DebugLog.Log($"[INSTALLATION DEBUG] Exception during StartInstallationAsync: {ex.Message}");
                HasError = true;
                CanGoBack = true; // allow the user to navigate back on error
                PreviousCommand.NotifyCanExecuteChanged();
                RetryCommand.NotifyCanExecuteChanged();
                ErrorMessage = string.Format(LanguageManager.GetTranslatedText("WIZARD_INSTALLATION_FAILED") ?? "Installation failed: {0}", ex.Message);
                // The status line takes the translated template up to its first colon. For
                // example, "Installation failed: {0}" shows as "Installation failed".
                Progress.CurrentTask = LanguageManager.GetTranslatedText("WIZARD_INSTALLATION_FAILED")?.Split(':')[0] ?? "Installation Failed.";
                // Send ping event - installation failed
                string errorMsg;
                // The ping reports the recorded failed package names joined with commas, and only
                // falls back to the exception text when the list is empty.
                lock (_failedTaskNames)
                {
                    errorMsg = _failedTaskNames.Count > 0 
                        ? string.Join(",", _failedTaskNames) 
                        : ex.Message;
                }
                WizardStepViewModel.SendPing("wizard_install_failure", errorMsg);
            }
            finally
            {
                // Runs on every exit path, including the early return; clearing IsInstalling
                // re-queries Cancel and Retry and updates ShowInstallTasks.
                IsInstalling = false;
            }
        }

        #endregion

        #region Package installation and download methods

        /// <summary>
        /// Download and install a package
        /// </summary>
        /// <param name="package"></param>
        private async Task InstallPackageWithProgressAsync(PackageRequirement package, string tempDir, PackageInstallTask installTask, CancellationToken cancellationToken)
        {
            // A row moves from Downloading to Installing to Completed, or to Failed at any point.
            // Every change is posted to the UI thread because this method runs on a pool thread.
            Dispatcher.UIThread.Post(() =>
            {
                installTask.Status = PackageTaskStatus.Downloading;
                installTask.StartedAt = DateTime.Now;
            });
            
            DownloadClient? downloadClient = null;
            string? downloadFailureError = null;
            bool downloadCompleted = false;
            bool downloadFailed = false;
            
            try
            {
                // For example, a package named php with version 8.3.1 downloads to "php-8.3.1.tmp"
                // inside the shared temp folder.
                var tempFilePath = Path.Combine(tempDir, $"{package.Name}-{package.Version}.tmp");

                // Real download with progress tracking
                downloadClient = new DownloadClient(package.DownloadUrl, Path.GetFileName(tempFilePath), tempFilePath, 10);
                // A separate local is captured for the cancel callback so the lambda uses a
                // variable that is never reassigned or null.
                var client = downloadClient;
                
                downloadClient.DownloadCompleted += (sender, e) => 
                {
                    downloadCompleted = true;
                    DebugLog.Log($"Download complete event received for {package.Name}");
                };
                
                // Flag to track if download failed via events
                downloadClient.DownloadError += (sender, e) => 
                {
                    // These locals are set from DownloadClient event handlers and read after
                    // StartDownload returns and in the finally block; that is how failures that
                    // arrive through events turn into exceptions.
                    downloadFailed = true;
                    downloadFailureError = e.GetException()?.Message ?? "Download failed";
                    DebugLog.Log($"Download failure event received for {package.Name}: {downloadFailureError}");
                };

                // Cancel the running download when the installation is canceled
                using var cancellationRegistration = cancellationToken.Register(() =>
                {
                    // The registration is disposed when the try block exits, so a cancel that
                    // arrives during cleanup no longer calls CancelDownload.
                    DebugLog.Log($"Canceling download for {package.Name}");
                    client.CancelDownload();
                });

                // Each progress event posts the percentage and a formatted speed, such as "1.5
                // KB/s", to this package's row.
                var progressHandler = new EventHandler<DownloadProgressEventArgs>((sender, e) =>
                {
                    // Update UI using Dispatcher
                    Dispatcher.UIThread.Post(() =>
                    {
                        installTask.Progress = e.ProgressPercentage;
                        installTask.DownloadSpeed = FormatFileSize(e.DownloadSpeed);
                    });
                });

                downloadClient.DownloadProgressChanged += progressHandler;
                try
                {
                    DebugLog.Log($"Download URL for package {package.Name}: {package.DownloadUrl}");
                    await downloadClient.StartDownload();
                }
                finally
                {
                    // Unsubscribing in finally stops any progress events raised after
                    // StartDownload has returned, or has thrown, from updating the row.
                    downloadClient.DownloadProgressChanged -= progressHandler;
                }

                // Check if download failed
                if (downloadFailed || !File.Exists(tempFilePath))
                {
                    // A download counts as failed when the error event fired or when no file
                    // exists at the expected path, even if StartDownload returned normally.
                    throw new Exception($"Failed to download {package.Name}: {downloadFailureError ?? "File not found after download"}");
                }

                DebugLog.Log($"Download done: {package.Name}");
                DebugLog.Log($"Installing {package.Name}...");
                
                // The same progress bar is reused for extraction, so it is reset to zero and the
                // speed text is cleared.
                Dispatcher.UIThread.Post(() =>
                {
                    installTask.Status = PackageTaskStatus.Installing;
                    installTask.Progress = 0;
                    installTask.DownloadSpeed = string.Empty;
                });
                
                // The callback can fire often. A log line is written when the truncated percentage
                // is a multiple of 20: 40.7 becomes 40 and logs, 41.2 does not, and repeated
                // events at the same value log again.
                await new PackageInstaller(package.Name, package.MajorVersion, package.Version).InstallPackage(tempFilePath, (sender, e) =>
                {
                    if (e != null)
                    {
                        Dispatcher.UIThread.Post(() => installTask.Progress = e.ProgressPercentage);

                        if ((int)e.ProgressPercentage % 20 == 0)
                        {
                            DebugLog.Log($"Extraction progress: {e.ProgressPercentage:F0}%");
                        }
                    }
                });

                Dispatcher.UIThread.Post(() =>
                {
                    installTask.Status = PackageTaskStatus.Completed;
                    installTask.Progress = 100;
                    installTask.CompletedAt = DateTime.Now;
                });
            }
            catch (OperationCanceledException)
            {
                // The row is marked failed with the cancel text and the exception is rethrown, so
                // WhenAll ends in cancellation rather than a fault.
                Dispatcher.UIThread.Post(() =>
                {
                    installTask.Status = PackageTaskStatus.Failed;
                    installTask.ErrorMessage = LanguageManager.GetTranslatedText("Installation was canceled by the user.") ?? "Canceled";
                });
                throw;
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the row is marked, so WhenAll faults and the
                // caller's general catch shows the message.
                Dispatcher.UIThread.Post(() =>
                {
                    installTask.Status = PackageTaskStatus.Failed;
                    installTask.ErrorMessage = ex.Message;
                });
                throw;
            }
            finally
            {
                // Clean up download client
                if (downloadClient != null)
                {
                    // Wait for download to complete or cancel if needed
                    if (!downloadCompleted && !downloadFailed && !cancellationToken.IsCancellationRequested)
                    {
                        // Only entered when neither download event has fired and no cancellation
                        // was requested. It polls up to DOWNLOAD_TIMEOUT_SECONDS times, waiting
                        // DOWNLOAD_TIMEOUT_CHECK_INTERVAL between checks, and stops early once
                        // either event flag is set.
                        DebugLog.Log($"Waiting for download to complete for {package.Name}");
                        // Wait a reasonable amount of time for download to complete
                        int attempts = 0;
                        while (!downloadCompleted && !downloadFailed && attempts < DOWNLOAD_TIMEOUT_SECONDS)
                        {
                            // The delay takes the token, so a cancel during this wait throws
                            // OperationCanceledException out of the finally block.
                            await Task.Delay(DOWNLOAD_TIMEOUT_CHECK_INTERVAL, cancellationToken);
                            attempts++;
                        }

                        // This check runs even when the loop ended because the failure flag was
                        // set, so a failed download is also asked to cancel.
                        if (!downloadCompleted)
                        {
                            DebugLog.Log($"Download timeout for {package.Name}, canceling download");
                            try
                            {
                                // Attempt to cancel the download
                                downloadClient.CancelDownload();
                            }
                            catch (Exception ex)
                            {
                                DebugLog.Log($"Error canceling download: {ex.Message}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculate file hash for verification
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>SHA256 hash</returns>
        private async Task<string> CalculateFileHashAsync(string filePath)
        {
            // The SHA-256 algorithm and the file stream are both disposed when the method returns,
            // after the hash has been awaited.
            using var sha256 = SHA256.Create();
            using var fileStream = File.OpenRead(filePath);
            
            // ComputeHash reads the whole stream synchronously, so it runs on a pool thread to
            // keep the caller's thread free.
            var hash = await Task.Run(() => sha256.ComputeHash(fileStream));
            // BitConverter produces dash-separated upper-case pairs such as "AB-01"; removing the
            // dashes and lower-casing gives "ab01".
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
        #endregion

        #region Utilitly

        /// <summary>
        /// Format a download speed (bytes per second) for display
        /// </summary>
        /// <param name="bytes">Bytes per second</param>
        /// <returns>Formatted speed text</returns>
        private string FormatFileSize(double bytes)
        {
            // Thresholds are powers of 1024. For example, 500 gives "500 B/s", 1536 gives "1.5
            // KB/s" and 3145728 gives "3.0 MB/s".
            if (bytes < 1024)
            {
                return $"{bytes:F0} B/s";
            }

            if (bytes < 1024 * 1024)
            {
                return $"{bytes / 1024:F1} KB/s";
            }

            return $"{bytes / (1024 * 1024):F1} MB/s";
        }

        /// <summary>
        /// Store default settings for every selected package whose setting has not been set yet
        /// </summary>
        private void InitializeDefaultPackageSettings()
        {
            // Applies only to the packages in this wizard run. Each package has its own try/catch,
            // so one failing package does not stop the others.
            if (WizardState == null || WizardState.SelectedPackages.Count == 0)
            {
                return;
            }

            DebugLog.Log(string.Empty);
            DebugLog.Log("[SETTINGS DEBUG] Initializing default package settings");
            DebugLog.Log($"Packages: {WizardState.SelectedPackages.Count} selected");

            foreach (var package in WizardState.SelectedPackages)
            {
                try
                {
                    DebugLog.Log(string.Empty);
                    DebugLog.Log("[SETTINGS DEBUG] Processing package");
                    DebugLog.Log($"Package name: {package.Name}");
                    DebugLog.Log($"Display name: {package.DisplayName}");
                    DebugLog.Log($"Version: {package.Version}");
                    DebugLog.Log($"Major version: {package.MajorVersion}");

                    // Packages whose lowercased name matches none of the known names get an empty
                    // key and are skipped.
                    var settingKey = GetSettingsKeyPrefixFromPackageName(package.Name);
                    DebugLog.Log($"Setting key: {settingKey}");
                    if (string.IsNullOrEmpty(settingKey))
                    {
                        DebugLog.Log("Package does not require a setting key");
                        continue;
                    }

                    string currentValue = DatabaseHelper.GetSettingByKeyName(settingKey);
                    DebugLog.Log($"Before setting - value: {currentValue ?? "null"}");

                    // An existing non-empty value is never overwritten. If Nginx and Caddy are
                    // both selected, the first one processed writes the shared web-server key, and
                    // the second sees it as already set and skips it.
                    if (string.IsNullOrEmpty(currentValue))
                    {
                        // Web servers store their display name, and every other package stores its
                        // major version.
                        var defaultValue = GetDefaultSettingValue(package.Name, package.MajorVersion);
                        DebugLog.Log($"Default value: {defaultValue}");

                        DatabaseHelper.UpsertSettingByKeyName(settingKey, defaultValue);
                        DebugLog.Log($"Set settings: {settingKey} = {defaultValue}");

                        // The value is read back only so the log shows what the database now
                        // holds.
                        string afterValue = DatabaseHelper.GetSettingByKeyName(settingKey);
                        DebugLog.Log($"After setting - value: {afterValue ?? "null"}");

                        // The in-memory AppSettings property is updated too, so it matches the
                        // database without a reload.
                        SetAppSettingsProperty(settingKey, defaultValue);
                        DebugLog.Log($"AppSettings set settings: {settingKey} = {defaultValue}");
                    }
                    else
                    {
                        DebugLog.Log($"Setting already exists: {currentValue}");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Failed to initialize package setting: {ex.Message}");
                    DebugLog.Log($"Stack trace: {ex.StackTrace}");
                }
            }

            DebugLog.Log("[INSTALLATION DEBUG] All installation processes completed");
            DebugLog.Log(string.Empty);
        }

        /// <summary>
        /// Extract package corresponding Settings Key by package name
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <returns>Setting key, return empty string if not found</returns>
        private string GetSettingsKeyPrefixFromPackageName(string packageName)
        {
            // The name is lower-cased first, so only constants equal to a lowercased name can
            // match.
            var name = packageName.ToLower();

            // Several names share one key: nodejs and node both give NODE, java and openjdk both
            // give JAVA, and all three web servers give WEB_SERVER.
            switch (name)
            {
                case PackageNames.PHP: return SettingsKeys.PHP;
                case PackageNames.PYTHON: return SettingsKeys.PYTHON;
                case PackageNames.NODEJS:
                case PackageNames.NODE: return SettingsKeys.NODE;
                case PackageNames.GO: return SettingsKeys.GO;
                case PackageNames.JAVA:
                case PackageNames.OPENJDK: return SettingsKeys.JAVA;
                case PackageNames.RUBY: return SettingsKeys.RUBY;
                case PackageNames.MYSQL: return SettingsKeys.MYSQL;
                case PackageNames.MARIADB: return SettingsKeys.MARIADB;
                case PackageNames.POSTGRESQL: return SettingsKeys.POSTGRESQL;
                case PackageNames.MONGODB: return SettingsKeys.MONGODB;
                case PackageNames.REDIS: return SettingsKeys.REDIS;
                case PackageNames.APACHE:
                case PackageNames.NGINX:
                case PackageNames.CADDY: return SettingsKeys.WEB_SERVER;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Default setting value for a package: the web server name for web servers, otherwise the major version
        /// </summary>
        /// <param name="packageName">Package name</param>
        /// <param name="majorVersion">Major version of the package</param>
        /// <returns>Default setting value</returns>
        private string GetDefaultSettingValue(string packageName, string majorVersion)
        {
            // Matching is done on the lowercased name. For example, "NGINX" returns "Nginx", while
            // "php" with major version "8" returns "8".
            switch (packageName.ToLower())
            {
                case PackageNames.NGINX: return "Nginx";
                case PackageNames.APACHE: return "Apache";
                case PackageNames.CADDY: return "Caddy";
                default: return majorVersion;
            }
        }

        /// <summary>
        /// Setting key to AppSettings property
        /// </summary>
        /// <param name="settingKeyPrefix">Setting key</param>
        /// <param name="version">Version information</param>
        private void SetAppSettingsProperty(string settingKeyPrefix, string version)
        {
            // Any reflection error, including a value the property's type cannot accept, is caught
            // and logged so the settings loop continues.
            try
            {
                DebugLog.Log($"[CATALINA DEBUG] Setting AppSettings property for key: {settingKeyPrefix}, version: {version}");
                
                // Most keys map to the property named key plus PROPERTY_NAME_SUFFIX_VERSION; the
                // web server, PHP and Node keys use fixed names instead.
                var propertyName = settingKeyPrefix + PROPERTY_NAME_SUFFIX_VERSION;
                
                // Handle special names
                if (settingKeyPrefix == SettingsKeys.WEB_SERVER)
                {
                    propertyName = PROPERTY_NAME_WEBSERVER;
                }
                else if (settingKeyPrefix == SettingsKeys.PHP)
                {
                    propertyName = PROPERTY_NAME_PHP;
                }
                else if (settingKeyPrefix == SettingsKeys.NODE)
                {
                    propertyName = PROPERTY_NAME_NODE;
                }

                DebugLog.Log($"[CATALINA DEBUG] Property name: {propertyName}");
                
                // Get the type of AppSettings class
                var appSettingsType = typeof(AppSettings);
                // The property is found by name at run time, so a name that matches no public
                // property only logs and sets nothing.
                var propertyInfo = appSettingsType.GetProperty(propertyName);

                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    // The value is written to the shared AppSettings.Instance, so this change is
                    // visible everywhere the instance is used.
                    propertyInfo.SetValue(AppSettings.Instance, version);
                    DebugLog.Log($"[CATALINA DEBUG] Property set successfully");
                }
                else if (propertyInfo == null)
                {
                    DebugLog.Log($"[CATALINA DEBUG] Property {propertyName} not found in AppSettings class");
                }
                else
                {
                    DebugLog.Log($"[CATALINA DEBUG] Property {propertyName} found but cannot write");
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[CATALINA DEBUG] Failed to set AppSettings property: {ex.Message}");
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Validate installation step completion
        /// </summary>
        public override Task<bool> ValidateAsync()
        {
            // An unfinished install is checked before an error, so a run that is still going
            // reports not-complete rather than failed.
            if (!IsCompleted)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("Installation is not complete yet.") ?? "Installation is not complete yet.";
                return Task.FromResult(false);
            }

            // Reached only when IsCompleted is true; a completed run with HasError set still fails
            // validation.
            if (HasError)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("Installation failed. Please retry or go back.") ?? "Installation failed. Please retry or go back.";
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Implement cancel command - Cancel current installation operation
        /// Cancel running tasks through CancellationToken and update UI state
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteCancel))]
        private void Cancel()
        {
            // Only signals the token. Downloads stop through their registered callbacks, and the
            // flags are set in StartInstallationAsync's catch once the workers end.
            _cancellationTokenSource?.Cancel();
            DebugLog.Log("Installation step: User canceled installation");
            Progress.CurrentTask = LanguageManager.GetTranslatedText("Installation was canceled by the user.") ?? "Installation was canceled by the user.";
        }
        
        /// <summary>
        /// Determine whether cancel command can be executed
        /// Only in the process of installation but not yet completed
        /// </summary>
        /// <returns>True if installation is running and not completed</returns>
        private bool CanExecuteCancel()
        {
            // IsInstalling and IsCompleted both re-query this command when they change, so it is
            // enabled only while a run is in progress.
            return IsInstalling && !IsCompleted;
        }
        
        /// <summary>
        /// Implement next step command
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteNext))]
        private void Next()
        {
            DebugLog.Log("Installation step: Proceeding to next step");
            // RequestNext may have no handler, in which case nothing happens.
            RequestNext?.Invoke();
        }
        
        /// <summary>
        /// Determine whether next command can be executed
        /// </summary>
        /// <returns>True if installation is completed without errors and navigation is allowed</returns>
        private bool CanExecuteNext()
        {
            // Requires completion, no error and CanGoNext. CanGoNext has no notify attribute here,
            // which is why the success path calls NotifyCanExecuteChanged itself.
            return IsCompleted && !HasError && (CanGoNext);
        }
        
        /// <summary>
        /// Implement previous step command
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecutePrevious))]
        private void Previous()
        {
            DebugLog.Log("Installation step: Returning to previous step");
            RequestPrevious?.Invoke();
        }
        
        /// <summary>
        /// Determine whether previous command can be executed
        /// </summary>
        /// <returns>True if user can navigate to previous step</returns>
        private bool CanExecutePrevious()
        {
            // Reads only CanGoBack, which stays false until an error or cancel sets it, and then
            // the command is re-queried explicitly.
            return CanGoBack;
        }
        #endregion

        #region Retry Command

        /// <summary>
        /// Implement retry command
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteRetry))]
        private async Task Retry()
        {
            // The flags and counters are reset before the run restarts. StartInstallationAsync
            // then clears and rebuilds the task rows and creates a new cancellation source.
            DebugLog.Log("Installation step: Retrying installation");
            HasError = false;
            IsCompleted = false;
            IsInstalling = false;
            ErrorMessage = string.Empty;
            
            // Reset installation progress
            Progress.CompletedPackages = 0;
            // Clearing overall progress here keeps the bar from showing the previous run's value
            // before the first worker posts an update.
            Progress.OverallProgress = 0;
            Progress.CurrentProgress = 0;
            
            // Awaiting keeps the command busy until the new run has succeeded, failed or been
            // cancelled.
            await StartInstallationAsync();
        }
        
        /// <summary>
        /// Determine whether retry command can be executed
        /// </summary>
        /// <returns>True if installation has failed and is not currently running</returns>
        private bool CanExecuteRetry()
        {
            // True only after a failure and once IsInstalling has been cleared, so Retry cannot
            // start a second run while one is active.
            return HasError && !IsInstalling;
        }

        #endregion
    }
}
