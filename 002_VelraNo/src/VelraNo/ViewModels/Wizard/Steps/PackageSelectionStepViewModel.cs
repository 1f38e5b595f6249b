/*
 * Drives the wizard step where the user picks a developer role, a web server and a set of
 * packages, and hands that choice to the shared WizardState. The constructor builds one
 * deduplicated package list from every role's recommendations; picking a role then ticks that
 * role's packages and may switch the web server. Entering the step fills in versions, download
 * data and sizes from the package API, or from a response cached in WizardState by an earlier
 * visit. Role, web server and package changes each feed UpdateSelection, which recomputes the size
 * and time estimates shown in the UI. Leaving the step copies the ticked packages into
 * WizardState, puts the web server package first, and starts a background API check whose result
 * is only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Data.Wizard;
using VelraNo.Models.Wizard;
using VelraNo.Utils;
using VelraNo.ApiClient;
using VelraNo.ApiClient.Models;
using System.Collections.ObjectModel;
using VelraNo.Services;
using VelraNo.Helpers;

namespace VelraNo.ViewModels.Wizard.Steps
{
    /// <summary>
    /// Step 2: Package selection (role selection + component list)
    /// </summary>
    public partial class PackageSelectionStepViewModel : WizardStepViewModel
    {
        /// <summary>
        /// List of available roles bound to UI
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<DeveloperRole> _roles = new();
        
        /// <summary>
        /// Currently selected role
        /// </summary>
        [ObservableProperty]
        private DeveloperRole? _selectedRole;
        
        /// <summary>
        /// Package requirements bound to UI (includes both required and optional packages)
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PackageRequirement> _packages = new();
        
        /// <summary>
        /// Web server selection options bound to UI
        /// </summary>
        private readonly ObservableCollection<WebServerOption> _webServerOptions = new()
        {
            new WebServerOption { DisplayName = "Nginx", Value = "nginx" },
            new WebServerOption { DisplayName = "Apache httpd", Value = "httpd" },
            new WebServerOption { DisplayName = "Caddy", Value = "caddy" }
        };
        
        /// <summary>
        /// Web server selection options bound to UI
        /// </summary>
        public ObservableCollection<WebServerOption> WebServerOptions => _webServerOptions;
        
        /// <summary>
        /// Web server option model
        /// </summary>
        public class WebServerOption
        {
            public string DisplayName { get; set; } = string.Empty;
            /// <summary>
            /// Lowercase package name; it is compared case-insensitively with role recommendations
            /// and API package names, and it becomes SelectedWebServer.
            /// </summary>
            public string Value { get; set; } = string.Empty;
        }
        
        /// <summary>
        /// Current selected web server option
        /// </summary>
        [ObservableProperty]
        private WebServerOption? _selectedWebServerOption;
        
        /// <summary>
        /// Getter for backward compatibility
        /// </summary>
        public string SelectedWebServer => SelectedWebServerOption?.Value ?? "nginx";
        
        /// <summary>
        /// Estimated installation size
        /// </summary>
        [ObservableProperty]
        private string _estimatedSize = "500 MB";
        
        /// <summary>
        /// Estimated installation time
        /// </summary>
        [ObservableProperty]
        private string _estimatedTime = string.Empty;
        
        /// <summary>
        /// Indicates whether package data is currently loading
        /// </summary>
        [ObservableProperty]
        private bool _isLoadingApiData = false;
        
        /// <summary>
        /// Installation path
        /// </summary>
        [ObservableProperty]
        private string _installPath = "";
        
        /// <summary>
        /// Wizard state (injected)
        /// </summary>
        public WizardState? WizardState { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PackageSelectionStepViewModel()
        {
            // Each translated text falls back to the English literal when the lookup returns null.
            Title = LanguageManager.GetTranslatedText("wizard_step_packages_title") ?? "Select Components";
            Description = LanguageManager.GetTranslatedText("wizard_step_packages_desc") ?? "Choose components to install based on your development needs.";
            CanGoBack = true;
            // Next stays disabled until OnSelectedRoleChanged handles a non-null role.
            CanGoNext = false;
            EstimatedTime = LanguageManager.GetTranslatedText("wizard_estimated_time_default") ?? "10-15 minutes";
            InstallPath = AppSettings.basePath;

            // Initialize default web server option
            SelectedWebServerOption = WebServerOptions[0]; // Default to Nginx

            // Order matters: roles are loaded before the package list exists, so the first role is
            // applied again below once Packages is filled.
            LoadRoles();
            SetupPreloadedPackages();
            
            // Trigger selection update if default role exists
            if (SelectedRole != null)
            {
                // The generated setter runs OnSelectedRoleChanged only when the value changes, and
                // that run happened in LoadRoles while Packages was still empty, so the first
                // role's ticks are applied here by hand.
                OnSelectedRoleChanged(SelectedRole);
            }
        }

        /// <summary>
        /// Load all roles from ScenarioData
        /// </summary>
        private void LoadRoles()
        {
            // Roles keep ScenarioData order; an empty list leaves SelectedRole null, so Next stays
            // disabled.
            foreach (var role in ScenarioData.AllRoles)
            {
                Roles.Add(role);
            }

            // Default select first role to show packages
            if (Roles.Count > 0)
            {
                // This assignment runs OnSelectedRoleChanged at once, while Packages is still
                // empty, so no package is ticked yet.
                SelectedRole = Roles[0];
            }

        }

        /// <summary>
        /// Build the package list from the recommended packages of all roles
        /// </summary>
        private void SetupPreloadedPackages()
        {
            // Keyed by name plus major version, e.g. 'php-8.3', so a package recommended by
            // several roles appears once while two major versions of it stay separate entries; the
            // first role listing a key decides its display name, category and required flag.
            var packageMap = new Dictionary<string, PackageRequirement>();

            foreach (var role in ScenarioData.AllRoles)
            {
                foreach (var recommended in role.RecommendedPackages)
                {
                    // Web servers are selected separately; VIP packages are excluded
                    var lowerName = recommended.Name.ToLower();
                    // Web servers are left out because they come from the web server picker and
                    // are added to the install list on leave; VIP packages never appear as
                    // choices.
                    if (lowerName == "nginx" || lowerName == "httpd" || lowerName == "caddy" || recommended.RequiresVIP)
                    {
                        continue;
                    }

                    var key = recommended.Name + "-" + recommended.MajorVersion;
                    if (!packageMap.ContainsKey(key))
                    {
                        // Every entry starts unticked; the role handler decides which ones get
                        // ticked.
                        packageMap[key] = new PackageRequirement
                        {
                            Name = recommended.Name,
                            DisplayName = recommended.DisplayName,
                            MajorVersion = recommended.MajorVersion,
                            Version = recommended.Version,
                            IsRequired = recommended.IsRequired,
                            Category = recommended.Category,
                            IsSelected = false
                        };
                    }
                }
            }

            // Sort rank per category; a category missing from this table gets 999 and sorts after
            // 'Other' (99).
            var categoryOrder = new Dictionary<string, int>
            {
                { "Language", 1 },
                { "Runtime", 2 },
                { "Package Manager", 3 },
                { "Database", 4 },
                { "Cache", 5 },
                { "Search", 6 },
                { "Tools", 7 },
                { "Other", 99 }
            };

            // Within one rank, packages sort by name with the default string comparer.
            var orderedPackages = packageMap.Values
                .OrderBy(p => categoryOrder.ContainsKey(p.Category) ? categoryOrder[p.Category] : 999)
                .ThenBy(p => p.Name)
                .ToList();

            // The handler is attached before the item enters the list, so later IsSelected changes
            // reach OnPackageSelectionChanged.
            foreach (var package in orderedPackages)
            {
                package.PropertyChanged += OnPackageSelectionChanged;
                Packages.Add(package);
            }

            DebugLog.Log($"[PackageSelection] Loaded {Packages.Count} packages from roles", LOG_INSTALLER, LOG_SIGN);
        }


        /// <summary>
        /// Select role command (linked to card click)
        /// </summary>
        [RelayCommand]
        private void SelectRole(DeveloperRole role)
        {
            // The generated setter runs OnSelectedRoleChanged only on a real change, so clicking
            // the card of the role already selected keeps any manual ticks.
            SelectedRole = role;
        }
        
        /// <summary>
        /// Start installation command (linked to bottom button)
        /// </summary>
        [RelayCommand]
        private void StartInstallation()
        {
            // CanGoNext becomes true only after a non-null role is handled, so the command does
            // nothing before a role is picked.
            if (!CanGoNext)
            {
                DebugLog.Log("[Wizard] Cannot proceed to installation - conditions not met", LOG_INSTALLER, LOG_SIGN);
                return;
            }

            DebugLog.Log("[Wizard] User confirmed role and package selection, proceed to installation", LOG_INSTALLER, LOG_SIGN);
            // With no subscriber on RequestNext the call is skipped and the step stays put.
            RequestNext?.Invoke();
        }

        /// <summary>
        /// Update selected package list and statistics
        /// </summary>
        private void UpdateSelection()
        {
            // Reads only the IsSelected flags, so it can run any number of times; both estimate
            // strings are rebuilt from scratch each time.
            var selectedPackages = Packages.Where(p => p.IsSelected).ToList();

            // Calculate package size
            long totalSize = 0;
            double estimatedMinutes = 0.0;

            foreach (var package in selectedPackages)
            {
                totalSize += package.FileSize;
                // 104857600 bytes is 100 MiB, so each 100 MiB adds about one minute: a 26 MiB
                // package adds 0.26 minutes.
                estimatedMinutes += package.FileSize / 104857600.0; // Per 100MB adds ~1 minute
            }

            // If web server selected, add its package
            if (!string.IsNullOrEmpty(SelectedWebServer))
            {
                // The web server has no row in Packages, so its size comes from the fallback
                // table: nginx and caddy count 10 MiB, and httpd, which has no entry there, gets
                // the 10 MiB default.
                var webServerSize = GetFallbackSize(SelectedWebServer);
                totalSize += webServerSize;
                estimatedMinutes += webServerSize / 104857600.0;
                DebugLog.Log($"[PackageSelection] Add web server '{SelectedWebServer}' size: {webServerSize / 1048576}MB", LOG_INSTALLER, LOG_SIGN);
            }

             // Units are 1024-based and integer division truncates: 1.5 GiB shows as '1 GB', 900
             // KiB as '900 KB'.
             if (totalSize < 1048576) // < 1MB shows KB
            {
                EstimatedSize = $"{totalSize / 1024} KB";
            }
            else if (totalSize < 1073741824) // < 1GB shows MB
            {
                EstimatedSize = $"{totalSize / 1048576} MB";
            }
            else // >= 1GB shows GB
            {
                EstimatedSize = $"{totalSize / 1073741824} GB";
            }

            // Update estimated time
            {
                var oneMinText = LanguageManager.GetTranslatedText("wizard_estimated_time_one_min") ?? "1 minute";

                var fmtText = LanguageManager.GetTranslatedText("wizard_estimated_time_minutes") ?? "{0} minutes";

                // Example: php (26 MiB), mariadb (30 MiB) and nginx (10 MiB) total 66 MiB, shown
                // as '66 MB' and 0.66 minutes, which rounds up to 1 and uses the one-minute text.
                int minutes = (int)Math.Ceiling(estimatedMinutes);
                // Keeps a positive total from being reported as zero minutes.
                if (minutes <= 0 && totalSize > 0)
                    minutes = 1;

                // The format text must hold a {0} placeholder for the count; one minute or less
                // uses the separate singular text.
                EstimatedTime = minutes <= 1 ? oneMinText : string.Format(fmtText, minutes);
            }
            
            DebugLog.Log($"[PackageSelection] Size estimate updated: {EstimatedSize}, Time: {EstimatedTime}, Selected {selectedPackages.Count} packages (web server: {SelectedWebServer})", LOG_INSTALLER, LOG_SIGN);
        }

        /// <summary>
        /// Called when step enters
        /// </summary>
        public override async Task OnEnterAsync()
        {
            DebugLog.Log("[PackageSelection] Entering package selection page", LOG_INSTALLER, LOG_SIGN);
            
            // Versions and sizes are filled in before the base entry logic runs; a failed fetch is
            // only logged and reported, and the step still opens with the role-based list.
            await FetchPackagesFromApiAsync();
            await base.OnEnterAsync();
        }

        private async Task ValidateApiConnectionAsync()
        {
            // Every exception is caught here because OnLeaveAsync starts this task without
            // awaiting it.
            try
            {
                DebugLog.Log("[PackageSelection] Validating API connectivity...", LOG_INSTALLER, LOG_SIGN);

                // Only the outcome is logged; nothing in this step reads it, and the wizard has
                // already moved on by the time it completes.
                var response = await ApiRequestManager.Shared.PingAsync("/api/v1/archives/latest");

                if (response.IsSuccess)
                {
                    DebugLog.Log("[PackageSelection] API connectivity validation succeeded.", LOG_INSTALLER, LOG_SIGN);
                }
                else
                {
                    DebugLog.Log("[PackageSelection] API connectivity validation failed: " + response.Message, LOG_INSTALLER, LOG_SIGN);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[PackageSelection] API connectivity validation failed with an exception: {ex.Message}", LOG_INSTALLER, LOG_SIGN);
            }
        }
        
        /// <summary>
        /// Called when step leaves
        /// </summary>
        public override async Task OnLeaveAsync()
        {
            // Save selected packages to WizardState
            if (WizardState != null)
            {
                // Save all selected packages (including required packages selected by user)
            WizardState.SelectedPackages = Packages.Where(p => p.IsSelected).ToList();
                // SelectedWebServer falls back to 'nginx' when no option is selected.
                WizardState.SelectedWebServer = SelectedWebServer;
                // An empty key is stored when no role is selected.
                WizardState.SelectedRoleKey = SelectedRole?.Key ?? string.Empty;
                // SelectedPackages was just rebuilt as a fresh list, so leaving the step again
                // does not stack a second web server entry from AddWebServerToPackageList.
                DebugLog.Log($"[PackageSelection] Save {WizardState.SelectedPackages.Count} selected packages to WizardState", LOG_INSTALLER, LOG_SIGN);
                
                // Record selected packages
                foreach (var pkg in WizardState.SelectedPackages)
                {
                    DebugLog.Log($"[PackageSelection]   - {pkg.DisplayName} ({pkg.Name} v{pkg.Version} {pkg.MajorVersion})", LOG_INSTALLER, LOG_SIGN);
                }

                DebugLog.Log("[PackageSelection] Saved packages to install (including user-selected required packages)", LOG_INSTALLER, LOG_SIGN);
                
                // Add web server to install list
                AddWebServerToPackageList();

                // Check API connectivity in background
                _ = Task.Run(ValidateApiConnectionAsync);
            }
            
            // The base leave logic runs even when WizardState is null and nothing was saved.
            await base.OnLeaveAsync();
        }
        
        /// <summary>
        /// Add web server to package list
        /// </summary>
        private void AddWebServerToPackageList()
        {
            // Called from OnLeaveAsync after SelectedPackages is written; it edits that list in
            // place.
            if (WizardState == null || string.IsNullOrEmpty(SelectedWebServer))
            {
                DebugLog.Log("[PackageSelection] Unable to add web server: WizardState null or web server name empty", LOG_INSTALLER, LOG_SIGN);
                return;
            }

            try
            {
                // Search PackageRequirement in CachedPackageData
                var cachedPackageData = WizardState.CachedPackageData;
                // In this step the cache is filled only by a successful fetch, so after a failed
                // fetch the install list gets no web server entry.
                if (cachedPackageData?.Packages == null)
                {
                    DebugLog.Log("[PackageSelection] Cached package data null, cannot find web server info", LOG_INSTALLER, LOG_SIGN);
                    return;
                }

                // The name match ignores case, so an API package named 'Nginx' still matches the
                // option value 'nginx'.
                var webServerPackage = cachedPackageData.Packages.FirstOrDefault(p => 
                    p.Name.Equals(SelectedWebServer, StringComparison.OrdinalIgnoreCase));

                // A package with no versions is treated the same as a missing one.
                if (webServerPackage == null || webServerPackage.Versions.Count == 0)
                {
                    DebugLog.Log($"[PackageSelection] Web server package '{SelectedWebServer}' version info not found", LOG_INSTALLER, LOG_SIGN);
                    return;
                }

                // Get first version as default
                var selectedVersion = webServerPackage.Versions.First();
                
                // Build complete PackageRequirement
                var webServerRequirement = new PackageRequirement
                {
                    Name = webServerPackage.Name,
                    DisplayName = selectedVersion.DisplayName,
                    MajorVersion = selectedVersion.MajorVersion,
                    Version = selectedVersion.LatestVersion,
                    DownloadUrl = selectedVersion.DownloadUrl,
                    FileName = selectedVersion.FileName,
                    Hash = selectedVersion.Hash,
                    FileSize = GetFallbackSize(webServerPackage.Name),
                    Category = "Web Server",
                    IsRequired = true,
                    IsSelected = true
                };

                // Add web server to selected packages list
                WizardState.SelectedPackages.Insert(0, webServerRequirement);
                
                // The web server went in at index 0, so it is the first entry the install step
                // sees; it takes the first API version and the fallback size, not a version the
                // user picked.
                DebugLog.Log($"[PackageSelection] Added web server package to install list:", LOG_INSTALLER, LOG_SIGN);
                DebugLog.Log($"[PackageSelection]   - {webServerRequirement.DisplayName} ({webServerRequirement.Name} v{webServerRequirement.Version} {webServerRequirement.MajorVersion})", LOG_INSTALLER, LOG_SIGN);

                                DebugLog.Log("[PackageSelection] Install list updated", LOG_INSTALLER, LOG_SIGN);
            }
            catch (Exception ex)
            {
                // A failure is only logged; OnLeaveAsync carries on and the wizard is not stopped.
                DebugLog.Log($"[PackageSelection] Failed to add web server package to install list: {ex.Message}", LOG_INSTALLER, LOG_SIGN);
            }
        }
        
        /// <summary>
        /// Validate is able to go next
        /// </summary>
        public override Task<bool> ValidateAsync()
        {
            // Validate if role selected
            if (SelectedRole == null)
            {
                // A role is the only requirement; ErrorMessage is set on failure and is not
                // cleared here when validation passes.
                ErrorMessage = LanguageManager.GetTranslatedText("wizard_error_select_scenario") ?? "Please select a development scenario";
                return Task.FromResult(false);
            }
            
            // Selecting no package is allowed: the installation step then installs nothing (e.g. offline)
            
            // Validation passes
            return Task.FromResult(true);
        }
        
        #region API Data Fetch
        
        /// <summary>
        /// Fetch package data from VelraNoAPI
        /// </summary>
        private async Task FetchPackagesFromApiAsync()
        {
            // Packages come from role data; nothing to update when the list is empty
            if (Packages.Count == 0)
            {
                // Packages is filled in the constructor, so this happens only when no role
                // recommends any package that is neither a web server nor VIP.
                DebugLog.Log("[API] Package list empty, skip API fetch", LOG_INSTALLER, LOG_SIGN);
                return;
            }

            // First check if cached package data exists
            if (WizardState?.CachedPackageData?.Packages?.Count > 0)
            {
                // A response cached on an earlier visit is reused, so moving back and forth
                // through the wizard calls the API only until one fetch succeeds.
                DebugLog.Log("[API] Using cached package data for setup", LOG_INSTALLER, LOG_SIGN);
                ParsePackagesFromApiData(WizardState.CachedPackageData);
                return;
            }

            // Set before the request so the UI can show a loading state; the outer finally clears
            // it on every path, including the early return after a successful parse.
            IsLoadingApiData = true;
            DebugLog.Log("[API] Requesting metadata from VelraNoAPI", LOG_INSTALLER, LOG_SIGN);

            try
            {
                try
                {
                    // Collect system info params
                    var systemInfo = new VelraNo.Utils.SystemInfo();
                    // The OS is sent as 'windows' and the CPU architecture comes from SystemInfo,
                    // as extra request parameters.
                    var additionalParams = new Dictionary<string, string>
                    {
                        { "os", "windows" },
                        { "arch", systemInfo.CpuArchitecture },
                    };

                    // Request package info using ApiRequestManager
                    var response = await ApiRequestManager.Shared.RequestWithSystemInfoAsync<RootPackageModel>("/api/v1/packages", additionalParams);

                    // Success needs both a successful response and a non-empty package list;
                    // anything else falls through to the failure report below.
                    if (response.IsSuccess && response.Data != null)
                    {
                        var packages = response.Data.Packages;
                        if (packages != null && packages.Count > 0)
                        {
                            DebugLog.Log($"[API] Successfully fetched package info for {response.Data.Packages.Count} packages", LOG_INSTALLER, LOG_SIGN);

                            // Save to cache
                            if (WizardState != null) WizardState.CachedPackageData = response.Data;

                            // Parse and update prebuilt packages
                            ParsePackagesFromApiData(response.Data);
                            return;
                        }
                    }

                    // Tells an API error apart from a successful call that returned no packages.
                    var errorMessage = !response.IsSuccess
                        ? (response.Message ?? "Unknown API error")
                        : "Empty package data returned";
                    DebugLog.Log($"[API] Package info request failed: {errorMessage}", LOG_INSTALLER, LOG_SIGN);
                    // Failures are logged and sent through SendPing but never thrown, so the step
                    // keeps the role-based list without API versions or download data.
                    WizardStepViewModel.SendPing("API Server", $"Package info request failed: {errorMessage}");
                }
                catch (HttpRequestException httpEx)
                {
                    // HttpRequestException is caught before the general handler so transport
                    // failures get their own message.
                    DebugLog.Log($"[API] HTTP request error: {httpEx.Message}", LOG_INSTALLER, LOG_SIGN);
                    WizardStepViewModel.SendPing("API Server", $"HTTP request error: {httpEx.Message}");
                }
                catch (Exception exception)
                {
                    DebugLog.Log($"[API] Network exception: {exception.Message}", LOG_INSTALLER, LOG_SIGN);
                    WizardStepViewModel.SendPing("API Server", $"Package info request failed: {exception.Message}");
                }
            }
            finally
            {
                IsLoadingApiData = false;
            }
        }

        /// <summary>
        /// Parse RootPackageModel returned by API
        /// </summary>
        private void ParsePackagesFromApiData(RootPackageModel rootPackage)
        {
            // Called with either the fresh response or the cached one; only packages already in
            // the list are updated, and API packages that no role recommends are ignored.
            if (rootPackage.Packages == null)
            {
                DebugLog.Log("[API] No package data", LOG_INSTALLER, LOG_SIGN);
                return;
            }

            // Save version info of all packages for batch database update
            var versionUpdates = new Dictionary<string, string>();

            // Update FileSize for packages in Packages list
            foreach (var existingPackage in Packages)
            {
                // The first API package with the same name, ignoring case, is used.
                var apiPackage = rootPackage.Packages.FirstOrDefault(p => 
                    p.Name.Equals(existingPackage.Name, StringComparison.OrdinalIgnoreCase));

                if (apiPackage != null && apiPackage.Versions.Count > 0)
                {
                    // Populate available versions list for selector
                    existingPackage.AvailableVersions.Clear();
                    // Both collections are cleared first so parsing cached data again on a later
                    // visit does not duplicate entries.
                    existingPackage.VersionMapping.Clear();

                    foreach (var version in apiPackage.Versions)
                    {
                        // One version shows just its full version, e.g. '8.3.4'; several show
                        // major plus full, e.g. '8.3 (8.3.4)'. The same string keys
                        // VersionMapping, so an entry picked in the selector maps back to its
                        // download data.
                        string versionDisplay;
                        
                        // A single version shows the full version; several show major version with full version
                        if (apiPackage.Versions.Count == 1)
                        {
                            versionDisplay = version.LatestVersion;
                        }
                        else
                        {
                            versionDisplay = $"{version.MajorVersion} ({version.LatestVersion})";
                        }

                        existingPackage.AvailableVersions.Add(versionDisplay);
                        existingPackage.VersionMapping[versionDisplay] = new PackageRequirement.VersionInfo
                        {
                            MajorVersion = version.MajorVersion,
                            FullVersion = version.LatestVersion,
                            DownloadUrl = version.DownloadUrl,
                            FileName = version.FileName,
                            Hash = version.Hash
                        };

                        // Keyed like the package list, name plus major version; every API version
                        // is recorded, not only the one selected.
                        var key = existingPackage.Name + "-" + version.MajorVersion;
                        versionUpdates[key] = version.LatestVersion;
                    }

                    // Determine currently selected version
                    PackageVersionModel? selectedVersion = null;

                    // Version choice: exact major match first, then the first API version whose
                    // major or full version starts with the stored major, then the first API
                    // version. Example: stored major '8' with API majors '8.2' and '8.3' has no
                    // exact match, so the prefix rule picks '8.2', first in API order.
                    if (!string.IsNullOrEmpty(existingPackage.MajorVersion))
                    {
                        selectedVersion = apiPackage.Versions.FirstOrDefault(v =>
                            v.MajorVersion.Equals(existingPackage.MajorVersion, StringComparison.OrdinalIgnoreCase));

                        if (selectedVersion == null)
                        {
                            selectedVersion = apiPackage.Versions.FirstOrDefault(v =>
                                v.MajorVersion.StartsWith(existingPackage.MajorVersion, StringComparison.OrdinalIgnoreCase) ||
                                v.LatestVersion.StartsWith(existingPackage.MajorVersion, StringComparison.OrdinalIgnoreCase));
                        }
                    }

                    // Also reached when the stored major is empty.
                    if (selectedVersion == null)
                    {
                        selectedVersion = apiPackage.Versions.First();
                    }

                    // Only the chosen version's data is copied onto the package; the other
                    // versions stay reachable through VersionMapping.
                    existingPackage.Version = selectedVersion.LatestVersion;
                    existingPackage.DownloadUrl = selectedVersion.DownloadUrl;
                    existingPackage.FileName = selectedVersion.FileName;
                    existingPackage.Hash = selectedVersion.Hash;

                    // Built the same way as the AvailableVersions entries above, so the selector
                    // shows the chosen item.
                    if (apiPackage.Versions.Count == 1)
                    {
                        existingPackage.SelectedVersion = selectedVersion.LatestVersion;
                    }
                    else
                    {
                        existingPackage.SelectedVersion = $"{selectedVersion.MajorVersion} ({selectedVersion.LatestVersion})";
                    }

                    // Sizes come from the fixed fallback table, not from the API response.
                    existingPackage.FileSize = GetFallbackSize(existingPackage.Name);

                    DebugLog.Log($"[API] Update Package: {existingPackage.Name} - Version: {existingPackage.Version} ({existingPackage.FormattedSize}), Versions: {existingPackage.AvailableVersions.Count}", LOG_INSTALLER, LOG_SIGN);
                }
                else
                {
                    DebugLog.Log($"[API] Package not found: {existingPackage.Name}", LOG_INSTALLER, LOG_SIGN);
                }
            }

            // Batch update database versions
            if (versionUpdates.Count > 0)
            {
                DebugLog.Log($"[API] Batch update {versionUpdates.Count} package versions to database", LOG_INSTALLER, LOG_SIGN);
                // Writes the latest full version for each name-major key gathered above in one
                // call; skipped when no package matched.
                DatabaseHelper.BatchUpdateLatestVersions(versionUpdates);
                DebugLog.Log("[API] Database version update completed", LOG_INSTALLER, LOG_SIGN);
            }

            // Refresh UI estimated size and time
            UpdateSelection();
        }

        /// <summary>
        /// Returns a fixed size in bytes per package name, compared in lowercase; names not listed,
        /// such as 'httpd', get 10 MiB. The products are int arithmetic, and the largest, 150 MiB,
        /// fits in int before widening to long.
        /// </summary>
        private long GetFallbackSize(string packageName)
        {
            return packageName.ToLower() switch
            {
                "php" => 26 * 1024 * 1024,
                "mariadb" => 30 * 1024 * 1024,
                "mysql" => 40 * 1024 * 1024,
                "postgresql" => 150 * 1024 * 1024,
                "nginx" => 10 * 1024 * 1024,
                "nodejs" => 15 * 1024 * 1024,
                "basedata" => 5 * 1024 * 1024,
                "mongodb" => 14 * 1024 * 1024,
                "caddy" => 10 * 1024 * 1024,
                "meilisearch" => 76 * 1024 * 1024,
                "redis" => 4 * 1024 * 1024,
                _ => 10 * 1024 * 1024
            };
        }

        /// <summary>
        /// Called when selected role changes
        /// </summary>
        partial void OnSelectedRoleChanged(DeveloperRole? value)
        {
            // Clearing the role disables Next without touching the current ticks.
            if (value == null)
            {
                CanGoNext = false;
                return;
            }

            DebugLog.Log($"[Role Selection] User selected role: {value.Name}", LOG_INSTALLER, LOG_SIGN);

            // 1. Update web server based on role's recommendation
            var recommendedWebServer = value.RecommendedPackages.FirstOrDefault(p =>
                p.Category == "Web Server" ||
                p.Name.Equals("nginx", StringComparison.OrdinalIgnoreCase) ||
                p.Name.Equals("httpd", StringComparison.OrdinalIgnoreCase) ||
                p.Name.Equals("caddy", StringComparison.OrdinalIgnoreCase));

            // The first recommended package that is a web server by category or name decides; a
            // role with none, or with a name not among the options, keeps the current web server.
            if (recommendedWebServer != null)
            {
                // Update web server selection
                var matchingOption = WebServerOptions.FirstOrDefault(opt =>
                    opt.Value.Equals(recommendedWebServer.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingOption != null)
                {
                    // Changing the option runs OnSelectedWebServerOptionChanged, which recomputes
                    // the estimates once more.
                    SelectedWebServerOption = matchingOption;
                    DebugLog.Log($"[Role Selection] Update web server to '{matchingOption.DisplayName}' based on role '{value.Name}'", LOG_INSTALLER, LOG_SIGN);
                }
            }

            // 2. Update package selection state (based on role's recommended packages)
            var recommendedPackageNames = value.RecommendedPackages
                .Where(p => !p.RequiresVIP)
                .Select(p => p.Name + "-" + p.MajorVersion)  // Add version for uniqueness
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Keys use the name-major form of SetupPreloadedPackages but compare ignoring case;
            // packages this role does not recommend are unticked, so switching roles replaces
            // manual choices. Each change that raises PropertyChanged also runs
            // OnPackageSelectionChanged, including its MySQL/MariaDB rule.
            foreach (var package in Packages)
            {
                // Create same key as when building recommended packages
                var packageKey = package.Name + "-" + package.MajorVersion;
                package.IsSelected = recommendedPackageNames.Contains(packageKey);
            }

            // 3. Refresh package selection statistics
            UpdateSelection();

            // Any non-null role is enough to proceed, even one that ticks no package.
            CanGoNext = true;

            // The count is of distinct non-VIP keys, which can include a web server key that has
            // no row in Packages.
            DebugLog.Log($"[Role Selection] Recommended {recommendedPackageNames.Count} packages based on role '{value.Name}'", LOG_INSTALLER, LOG_SIGN);
        }

        /// <summary>
        /// Called when web server selection changes
        /// </summary>
        partial void OnSelectedWebServerOptionChanged(WebServerOption? value)
        {
            // A null option is ignored; SelectedWebServer then falls back to 'nginx'.
            if (value != null)
            {
                DebugLog.Log($"[WebServer Selection] User manually selected web server: {value.DisplayName}", LOG_INSTALLER, LOG_SIGN);
                UpdateSelection();
            }
        }

        #endregion
        
        /// <summary>
        /// Called when package selection changes
        /// </summary>
        private void OnPackageSelectionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsSelected changes matter; other property notifications from a package are
            // ignored.
            if (e.PropertyName == "IsSelected")
            {
                // Check if it's an exclusive package
                var changedPackage = sender as PackageRequirement;
                // MySQL and MariaDB exclude each other, and only ticking one triggers the rule;
                // unticking just refreshes the estimates.
                if (changedPackage != null && changedPackage.IsSelected)
                {
                    var changedName = changedPackage.Name.ToLower();

                    // If selected MySQL, automatically deselect MariaDB
                    if (changedName == "mysql")
                    {
                        // Only the first package named 'mariadb', matched ignoring case, is
                        // checked.
                        var mariadbPackage = Packages.FirstOrDefault(p => p.Name.Equals("mariadb", StringComparison.OrdinalIgnoreCase));
                        if (mariadbPackage != null && mariadbPackage.IsSelected)
                        {
                            mariadbPackage.IsSelected = false; // This triggers recursive call
                            DebugLog.Log($"[Package Selection] MySQL selected, MariaDB deselected automatically", LOG_INSTALLER, LOG_SIGN);
                        }
                    }
                    // If selected MariaDB, automatically deselect MySQL
                    else if (changedName == "mariadb")
                    {
                        var mysqlPackage = Packages.FirstOrDefault(p => p.Name.Equals("mysql", StringComparison.OrdinalIgnoreCase));
                        if (mysqlPackage != null && mysqlPackage.IsSelected)
                        {
                            mysqlPackage.IsSelected = false; // This triggers recursive call
                            DebugLog.Log($"[Package Selection] MariaDB selected, MySQL deselected automatically", LOG_INSTALLER, LOG_SIGN);
                        }
                    }
                }
                
                // Runs after any automatic deselection, so the estimates reflect the final state;
                // the nested call from that deselection has already run UpdateSelection once.
                UpdateSelection();
            }
        }
    }
}
