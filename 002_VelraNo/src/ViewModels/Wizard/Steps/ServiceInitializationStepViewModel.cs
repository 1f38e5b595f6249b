/*
 * Holds observable models for service-initialization progress and its task items, plus the view
 * model for the wizard's welcome step. On a ServiceInitTask, setting Status re-raises change
 * notifications for the icon and label properties derived from it, so bound views stay current.
 * Entering the welcome step starts a background ping without awaiting it. It then fetches the
 * package/version list once and caches it in the shared WizardState. The IsLoading flag and the
 * existing-cache check keep repeated visits from reloading or overlapping. The Start command asks
 * the wizard to advance through RequestNext.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models.Wizard;
using VelraNo.Utils;

namespace VelraNo.ViewModels.Wizard.Steps
{
    /// <summary>
    /// Service initialization progress
    /// </summary>
    public partial class ServiceInitProgress : ObservableObject
    {
        [ObservableProperty]
        private int _totalTasks;

        [ObservableProperty]
        private int _completedTasks;

        [ObservableProperty] private string _currentTask = string.Empty;

        [ObservableProperty]
        private double _overallProgress;

        /// <summary>
        /// The collection notifies on add and remove, while the generated property notifies only
        /// when the whole collection is replaced.
        /// </summary>
        [ObservableProperty] private ObservableCollection<ServiceInitTask> _initTasks = new();
    }

    /// <summary>
    /// Service initialization task item
    /// </summary>
    public partial class ServiceInitTask : ObservableObject
    {
        [ObservableProperty] private string _name = string.Empty;

        [ObservableProperty] private string _displayName = string.Empty;

        [ObservableProperty]
        private ServiceInitStatus _status;

        /// <summary>
        /// Generated hook that runs after Status changes. StatusIcon, IsInProgress and
        /// DisplayNameWithStatus are computed from Status and have no setters, so without these
        /// calls bindings to them would keep showing the old state.
        /// </summary>
        partial void OnStatusChanged(ServiceInitStatus value)
        {
            OnPropertyChanged(nameof(StatusIcon));
            OnPropertyChanged(nameof(IsInProgress));
            OnPropertyChanged(nameof(DisplayNameWithStatus));
        }

        [ObservableProperty] private string _errorMessage = string.Empty;

        [ObservableProperty]
        private DateTime? _startedAt;

        [ObservableProperty]
        private DateTime? _completedAt;

        // UI properties
        public string StatusIcon => Status switch
        {
            ServiceInitStatus.Pending => "⏱️",
            ServiceInitStatus.Processing => "⚙️",
            ServiceInitStatus.Completed => "✓",
            ServiceInitStatus.Failed => "❌",
            _ => ""
        };

        public bool IsInProgress => Status == ServiceInitStatus.Processing;

        /// <summary>
        /// For example, with DisplayName "Database" this reads "Database..." while Processing,
        /// "Database (failed)" on failure, and just "Database" when Pending or Completed.
        /// </summary>
        public string DisplayNameWithStatus => Status switch
        {
            ServiceInitStatus.Processing => $"{DisplayName}...",
            ServiceInitStatus.Completed => DisplayName,
            ServiceInitStatus.Failed => $"{DisplayName} (failed)",
            _ => DisplayName
        };
    }

    /// <summary>
    /// Welcome step ViewModel
    /// </summary>
    public partial class WelcomeStepViewModel : WizardStepViewModel
    {
        /// <summary>
        /// Shared wizard state assigned from outside; if it is still null when the step is entered,
        /// the package load is skipped entirely.
        /// </summary>
        public WizardState? WizardState { get; set; }

        [ObservableProperty] private string _welcomeTitle = string.Empty;

        [ObservableProperty] private string _welcomeMessage = string.Empty;

        [ObservableProperty] private string _features = string.Empty;

        public WelcomeStepViewModel()
        {
            // 初始化本地化的标题和描述
            Title = LanguageManager.GetTranslatedText("gui.guide.welcome.title") ?? "Welcome to VelraNo";
            Description = LanguageManager.GetTranslatedText("gui.guide.welcome.description") ??
                          "This wizard will guide you through installation.";
            // This is the first step, so going back is disabled and moving forward is allowed at
            // once.
            CanGoBack = false;
            CanGoNext = true;

            // 初始化本地化内容
            WelcomeTitle = LanguageManager.GetTranslatedText("gui.guide.welcome.title") ?? "Welcome to VelraNo";
            WelcomeMessage = LanguageManager.GetTranslatedText("gui.guide.welcome.description") ??
                             "This wizard will guide you through the installation and activation process.";
            Features = LanguageManager.GetTranslatedText("gui.guide.welcome.features") ??
                       "✓ Install VelraNo Helper\n✓ Connect via SafeLine network\n✓ Activate your license\n✓ Start using VelraNo";
        }

        /// <summary>
        /// 访问欢迎页面时触发
        /// </summary>
        public override async Task OnEnterAsync()
        {
            DebugLog.Log("🚀 [INIT_STOP] Initiating background service stop...", "INIT_STOP");
            // Fire-and-forget: the ping runs alongside the package load, so the welcome page never
            // waits on it. Its own try/catch keeps the discarded task from faulting.
            _ = Task.Run(StopBackgroundServiceAsync);

            await InitialLoadOperatingSystemsAsync();

            // The base entry logic runs only after the package load has finished or been skipped.
            await base.OnEnterAsync();
        }

        public override Task<bool> ValidateAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The toolkit generates a StartCommand property from this method for the view to bind to.
        /// </summary>
        [RelayCommand]
        private void Start()
        {
            DebugLog.Log("[WELCOME] User clicked Start button", "WELCOME_STEP");
            // Does nothing if no handler is subscribed.
            RequestNext?.Invoke();
        }

        private static async Task StopBackgroundServiceAsync()
        {
            try
            {
                DebugLog.Log("🛑 [INIT_STOP] Stopping VelraNo background service...", "INIT_STOP");

                // Only the outcome of the ping is logged; the response or exception is not
                // returned to the caller.
                var response = await VelraNo.ApiClient.ApiRequestManager.Shared.PingAsync("INIT_STOP");
                if (response.IsSuccess)
                {
                    DebugLog.Log(
                        $"🔍 [INIT_STOP] Background service PONG received. Stopping VelraNo background service...",
                        "INIT_STOP");
                }
                else
                {
                    DebugLog.Log(
                        $"⚠️ [INIT_STOP] Ping failed, sending stop command anyway: {response.Message}", "INIT_STOP");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught here because no caller observes this task.
                DebugLog.Log($"🔥 [INIT_STOP] Ping failed (background service might be stopped), sending stop command anyway : {ex.Message}", "INIT_STOP");
            }
        }

        private async Task InitialLoadOperatingSystemsAsync()
        {
            // Prevent multiple simultaneous initialization calls
            if (WizardState == null)
            {
                DebugLog.Log("⚠️ [INIT_OS] WizardState is null, skipping", "INIT_OS");
                return;
            }

            // Guard against a second entry while a load is still running; the finally block below
            // clears the flag.
            if (IsLoading)
            {
                DebugLog.Log("⚠️ [INIT_OS] Already loading (IsLoading=true), skipping", "INIT_OS");
                return;
            }

            // The null-conditional chain yields null when the cache or its list is missing, and
            // null > 0 is false, so only a non-empty cached list skips the request.
            if (WizardState.CachedPackageData?.Packages?.Count > 0)
            {
                DebugLog.Log(
                    "✅ [INIT_OS] Package data already loaded (Count={Count}), skipping",
                    "INIT_OS");
                return;
            }

            IsLoading = true;
            DebugLog.Log("🚀 [INIT_OS] Initial load of operating systems started...", "INIT_OS");

            try
            {
                var systemInfo = new SystemInfo();
                // The os value is fixed, and only the architecture comes from the local machine.
                var parameters = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["os"] = "windows",
                    ["arch"] = systemInfo.CpuArchitecture
                };

                var response =
                    await ApiClient.ApiRequestManager.Shared.RequestWithSystemInfoAsync<ApiClient.Models.RootPackageModel>(
                        "package/version", parameters);

                if (response.IsSuccess)
                {
                    var packages = response.Data?.Packages;
                    // An empty list is not cached, so an empty response counts as a failure and
                    // the next entry to the step tries again.
                    if (packages != null && packages.Count > 0)
                    {
                        // 保存到 wizardState
                        WizardState.CachedPackageData = response.Data;
                        DebugLog.Log(
                            $"✅ [INIT_OS] OS list loaded and cached, {response.Data.Packages.Count} entries",
                            "INIT_OS");
                        return;
                    }
                }

                // For example, a failed response with no message gives "Unknown error", and a
                // successful response with no packages gives "Invalid response".
                var err = !response.IsSuccess ? response.Message ?? "Unknown error" : "Invalid response";
                DebugLog.Log($"❌ [INIT_OS] Failed to load OS list: {err}", "INIT_OS");
                SendPing("INIT_OS", $"Network error: {err}");
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                // Network/HTTP errors - log but don't block user experience
                DebugLog.Log($"❌ [INIT_OS] Network error during initial load: {httpEx.Message}", "INIT_OS");
                // HTTP failures are logged and reported but not rethrown, so the user can still
                // continue through the wizard.
                SendPing("INIT_OS", $"Network error: {httpEx.Message}");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"🔥 [INIT_OS] Exception during initial load: {ex.Message}", "INIT_OS");
                SendPing("INIT_OS", $"Network error: {ex.Message}");
            }
            finally
            {
                // Reset in finally so that an exception cannot leave IsLoading stuck at true and
                // block later loads.
                IsLoading = false;
            }
        }
    }
}
