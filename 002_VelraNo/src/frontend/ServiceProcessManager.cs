/*
 * Keeps one lazily built ServiceProcessManager and offers static calls that start, stop, restart
 * or kill named services through it, returning ServiceOperationResult values and showing
 * translated user notices. Single calls refresh all service status after they act, while the batch
 * path turns that off for each service and refreshes once at the end. The batch path also writes
 * State and Pid onto each ServiceItemModel from the operation result, before the background
 * refresh runs. Web server control regenerates its config before acting, and the node shim helper
 * copies or deletes a tmp/node.sh file around installs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;
using VelraNo.Services;
using Avalonia.Controls.Platform;
using VelraNo.ServiceProcessManager.LifecycleHandlers;
using static VelraNo.ServiceProcessManager.ServiceProcessManager;

namespace VelraNo.ServiceProcessManager
{
    public static partial class ServiceManager
    {
        /// <summary>
        /// Holds the factory for the shared manager, so the manager and its handler list are built
        /// on first use of Instance, not when the class loads.
        /// </summary>
        private static readonly Lazy<ServiceProcessManager> _lazy;

        /// <summary>
        /// Source of the service configs, tmp path and root path; port lookups and argument edits
        /// read it directly instead of going through the manager.
        /// </summary>
        private static ServiceConfigData _serviceConfigData;

        /// <summary>
        /// The root path is read here, when the class initialises, but ServiceConfigs and
        /// VelraNoTmpPath are read only when the lazy factory first runs.
        /// </summary>
        static ServiceManager()
        {
            _serviceConfigData = new ServiceConfigData();
            // Every manager built here gets seven lifecycle handlers, one for each of these
            // service kinds, added in this order.
            List<IServiceLifecycleHandler> list = new List<IServiceLifecycleHandler>();
            list.Add(new MySqlLifecycleHandler());
            list.Add(new MariaDbLifecycleHandler());
            list.Add(new PostgreSqlLifecycleHandler());
            list.Add(new NginxLifecycleHandler());
            list.Add(new PhpLifecycleHandler());
            list.Add(new RedisLifecycleHandler());
            list.Add(new AiGatewayLifecycleHandler());
            List<IServiceLifecycleHandler> list2 = list;
            string rootPath = _serviceConfigData.VelraNoRootPath;
            _lazy = new Lazy<ServiceProcessManager>(() =>
            {
                return new ServiceProcessManager(_serviceConfigData.ServiceConfigs, _serviceConfigData.VelraNoTmpPath, rootPath, list2);
            });
        }

        public static ServiceProcessManager Instance => _lazy.Value;

        /// <summary>
        /// The action is matched case-insensitively against start, stop, restart and fka; any other
        /// value logs an error and yields a failed result without touching the service.
        /// </summary>
        public static async Task<ServiceOperationResult> ManageServiceAsync(string displayName, string action, bool autoRefresh = true)
        {
            string text = action.ToLowerInvariant();
            ServiceOperationResult result;
            if (text == "start")
            {
                // The false argument is passed identically for start and stop; restart uses the
                // overload that takes only the name.
                result = await Instance.StartServiceAsync(displayName, false);
            }
            else if (text == "stop")
            {
                result = await Instance.StopServiceAsync(displayName, false);
            }
            else if (text == "restart")
            {
                result = await Instance.RestartServiceAsync(displayName);
            }
            else if (text == "fka")
            {
                // Kill gives back no outcome, so the result is always success with a null PID.
                Instance.KillService(displayName);
                ServiceOperationResult serviceOperationResult = ServiceOperationResult.Ok((int?)null);
                result = serviceOperationResult;
            }
            else
            {
                DebugLog.Log("Invalid action: " + action + " for service: " + displayName, "ERROR");
                ServiceOperationResult serviceOperationResult = ServiceOperationResult.Fail("Invalid action: " + action + " for service: " + displayName);
                result = serviceOperationResult;
            }
            // Fills the name only when the manager left it null, so callers can always tell which
            // service a result belongs to.
            result.ServiceName ??= displayName;
            // The refresh is started in the background, so the returned result can come back
            // before the status refresh has finished.
            if (autoRefresh)
            {
                RefreshAllServiceStatus();
            }
            return result;
        }

        /// <summary>
        /// PHP services are named by joining "PHP" and the version, so version "8.3" becomes
        /// "PHP8.3".
        /// </summary>
        public static Task<ServiceOperationResult> ManagePhpServiceAsync(string version, string action)
        {
            return ManageServiceAsync("PHP" + version, action);
        }

        /// <summary>
        /// Returns one result for each enabled service with a DisplayName, and one failed result
        /// for each enabled service missing one; disabled or non-service items add nothing.
        /// </summary>
        public static async Task<List<ServiceOperationResult>> ManageAllServicesAsync(string action)
        {
            List<ServiceOperationResult> resultList = new List<ServiceOperationResult>();
            if (AppSettings.Instance.AllServices == null)
            {
                DebugLog.Log("AppSettings.AllServices is null, cannot manage services.", "ERROR");
                resultList.Add(ServiceOperationResult.Fail("Service list not initialized."));
                return resultList;
            }
            string lowerAction = action.ToLowerInvariant();
            DebugLog.Log("Starting batch operation to " + lowerAction + " all enabled services...", "INFO");
            int affectedCount = 0;
            // Services are handled one after another, each awaited before the next starts, so a
            // slow start delays the rest.
            foreach (ServiceItemModel allService in AppSettings.Instance.AllServices)
            {
                if (!allService.IsService || !allService.IsEnabled)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(allService.DisplayName))
                {
                    DebugLog.Log("Skipping service " + lowerAction + " because DisplayName is missing for " + allService.ServiceName + allService.Version, "INFO");
                    resultList.Add(ServiceOperationResult.Fail("Service " + allService.ServiceName + allService.Version + " has no DisplayName configured."));
                    continue;
                }
                // Counts only services that were actually sent to ManageServiceAsync, whether they
                // then succeed or fail.
                affectedCount++;
                DebugLog.Log("Performing " + lowerAction + " on: " + allService.DisplayName, "INFO");
                // Auto refresh is off here so the whole batch triggers a single refresh at the end
                // instead of one per service.
                ServiceOperationResult item = await ManageServiceAsync(allService.DisplayName, lowerAction, autoRefresh: false);
                resultList.Add(item);
                if (item.Success)
                {
                    DebugLog.Log("Service operation successful: " + lowerAction + " " + allService.DisplayName + ".", "INFO");
                    // Success on start or restart marks the item Running with the reported PID,
                    // falling back to N/A; success on stop or fka marks it stopped; an unknown
                    // action changes nothing.
                    if (!(lowerAction == "start") && !(lowerAction == "restart"))
                    {
                        if (lowerAction == "stop" || lowerAction == "fka")
                        {
                            allService.State = "Stoped";
                            allService.Pid = "N/A";
                        }
                    }
                    else
                    {
                        allService.State = "Running";
                        allService.Pid = item.Pid ?? "N/A";
                    }
                }
                else
                {
                    DebugLog.Log("Service operation failed: " + lowerAction + " " + allService.DisplayName + ". Error: " + item.ErrorMessage, "INFO");
                    // A failed start or restart marks the item stopped, while a failed stop or
                    // kill leaves its state as it was.
                    if (lowerAction == "start" || lowerAction == "restart")
                    {
                        allService.State = "Stoped";
                        allService.Pid = "N/A";
                    }
                }
            }
            // The background refresh may later overwrite the State and Pid values set above with
            // what it finds.
            RefreshAllServiceStatus();
            DebugLog.Log("Batch operation to " + lowerAction + " all enabled services finished. Total services affected: " + affectedCount + ".", "INFO");
            return resultList;
        }

        public static ServiceStatus GetServiceStatus(string displayName)
        {
            return Instance.GetServiceStatus(displayName);
        }

        public static int? GetProcessIdForService(string displayName)
        {
            return Instance.GetProcessIdForService(displayName);
        }

        /// <summary>
        /// Config names are matched without regard to case; null comes back when no config has that
        /// name.
        /// </summary>
        public static int? GetDefaultPort(string displayName)
        {
            return _serviceConfigData.ServiceConfigs.FirstOrDefault((ServiceConfig s) => string.Equals(s.Name, displayName, StringComparison.OrdinalIgnoreCase))?.GetEffectivePort();
        }

        /// <summary>
        /// Gives an empty sequence rather than null when no config matches, so callers can
        /// enumerate it directly.
        /// </summary>
        public static IEnumerable<int> GetAllPorts(string displayName)
        {
            return _serviceConfigData.ServiceConfigs.FirstOrDefault((ServiceConfig s) => string.Equals(s.Name, displayName, StringComparison.OrdinalIgnoreCase))?.GetAllEffectivePorts() ?? Enumerable.Empty<int>();
        }

        /// <summary>
        /// Runs as fire-and-forget: callers cannot await it, and any exception is logged with its
        /// stack trace instead of reaching them.
        /// </summary>
        public static void RefreshAllServiceStatus()
        {
            Task.Run(async delegate
            {
                try
                {
                    await Instance.RefreshAllServiceStatusAsync();
                }
                catch (Exception ex)
                {
                    DebugLog.Log("Error refreshing all service status: " + ex.Message + "\nStack Trace: " + ex.StackTrace, "Error", default(bool?));
                }
            });
        }

        public static void EditServiceArguments(string displayName, string arguments)
        {
            // Unlike the port lookups, this match is case-sensitive, and an unknown name is
            // ignored without any log or error.
            var serviceConfig = _serviceConfigData.ServiceConfigs.Where(s => s.Name == displayName).FirstOrDefault();
            if (serviceConfig != null)
            {
                serviceConfig.Arguments = arguments;
            }
        }

        /// <summary>
        /// Wraps the start action with a log entry and a user notice; failures are shown for ten
        /// seconds and include the manager's error message.
        /// </summary>
        public static async Task<bool> StartService(string displayName)
        {
            ServiceOperationResult result = await ManageServiceAsync(displayName, "start");
            if (result.Success)
            {
                DebugLog.Log("Service '" + displayName + "' started successfully via SPM.", "Info");
                _ = GlobalMessageService.ShowAsync(VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE") + " " + displayName + " " + VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_START_SUCCESS") + ".");
                return true;
            }
            DebugLog.Log("Service '" + displayName + "' failed to start via SPM. Error: " + result.ErrorMessage, "Warn");
            _ = GlobalMessageService.ShowAsync(VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_START_ERROR") + " " + displayName + ": " + VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_ERROR") + " " + result.ErrorMessage, TimeSpan.FromSeconds(10.0));
            return false;
        }

        /// <summary>
        /// Same flow as StartService but for stop, using the stop success and error message keys.
        /// </summary>
        public static async Task<bool> StopService(string displayName)
        {
            ServiceOperationResult result = await ManageServiceAsync(displayName, "stop");
            if (result.Success)
            {
                DebugLog.Log("Service '" + displayName + "' stopped successfully via SPM.", "Info");
                _ = GlobalMessageService.ShowAsync(VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE") + " " + displayName + " " + VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_STOP_SUCCESS") + ".");
                return true;
            }
            DebugLog.Log("Service '" + displayName + "' failed to stop via SPM. Error: " + result.ErrorMessage, "Warn");
            _ = GlobalMessageService.ShowAsync(VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_STOP_ERROR") + " " + displayName + ": " + VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_SERVICE_ERROR") + " " + result.ErrorMessage, TimeSpan.FromSeconds(10.0));
            return false;
        }

        /// <summary>
        /// Restarts as a stop followed by a start instead of the restart action, so the user sees
        /// two notices, and a failed stop means the start is never tried.
        /// </summary>
        public static async Task<bool> RestartService(string displayName)
        {
            if (!(await StopService(displayName)))
            {
                return false;
            }
            if (!(await StartService(displayName)))
            {
                return false;
            }
            return true;
        }

        public static async Task<bool> ManageWebServer(string action)
        {
            // Read current web service setting
            string webService = DatabaseHelper.GetSettingValueByName("service_web");
            // With no stored setting the web server falls back to nginx.
            if (string.IsNullOrEmpty(webService))
            {
                webService = "nginx";
            }

            string serviceDisplayName;
            // The three known names map to themselves; any other setting is lower-cased only for
            // the install check, while the raw setting is still passed to config regeneration and
            // ManageServiceAsync.
            switch (webService)
            {
                case "nginx":
                {
                    serviceDisplayName = "nginx";
                    break;
                }
                case "apache":
                {
                    serviceDisplayName = "apache";
                    break;
                }
                case "caddy":
                {
                    serviceDisplayName = "caddy";
                    break;
                }
                default:
                {
                    serviceDisplayName = webService.ToLower();
                    break;
                }
            }

            // Check if the service is installed
            if (DatabaseHelper.IsServiceInstalled(serviceDisplayName))
            {
                // The config is rebuilt before every action, stop included, so a start or restart
                // picks up current settings.
                await ConfHelper.RegenerateWebServerConfig(webService);
                var result = await ManageServiceAsync(webService, action);

                // Send global notification based on action
                if (result.Success)
                {
                    string message = string.Empty;
                    // Each translated text is used as a format string with the web server name as
                    // its argument; when a translation comes back null the plain English word is
                    // used.
                    string msgStart = VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_START") ?? "Start";
                    string msgStop = VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_STOP") ?? "Stop";
                    string msgRestart = VelraNo.Helpers.LanguageManager.GetTranslatedText("MSG_RESTART") ?? "Restart";

                    // This match is case-sensitive, so an action such as "Start" or "fka" still
                    // runs but shows no notice.
                    switch (action)
                    {
                        case "start":
                            message = string.Format(msgStart, webService);
                            break;
                        case "stop":
                            message = string.Format(msgStop, webService);
                            break;
                        case "restart":
                            message = string.Format(msgRestart, webService);
                            break;
                    }

                    if (!string.IsNullOrEmpty(message))
                    {
                        // The notice is awaited here, unlike the fire-and-forget notices in
                        // StartService and StopService.
                        await GlobalMessageService.ShowAsync(message);
                    }
                }

                return result.Success;
            }
            else
            {
                // An uninstalled web server is skipped, with nothing regenerated and false
                // returned.
                DebugLog.Log($"Web server '{webService}' ({serviceDisplayName}) is not installed or not in Running state, skipping action '{action}'");
                return false;
            }
        }

        /// <summary>
        /// On install it copies node.original.sh over node.sh in the tmp folder; on uninstall it
        /// deletes node.sh only when no installed nodejs service remains.
        /// </summary>
        public static void RenameNodeShim(bool isInstall)
        {
            if (isInstall)
            {
                try
                {
                    string sourcePath = PathConvertor.GetFullPath(AppSettings.basePath, "tmp", "node.original.sh");
                    string destPath = PathConvertor.GetFullPath(AppSettings.basePath, "tmp", "node.sh");

                    if (File.Exists(sourcePath))
                    {
                        // The true flag overwrites an existing node.sh, so running the install
                        // again refreshes the copy instead of throwing.
                        File.Copy(sourcePath, destPath, true);
                        DebugLog.Log("node.original.sh copied to node.sh for installation",
                                     "INFO",
                                     default(bool?));
                    }
                    else
                    {
                        DebugLog.Log("Source node.original.sh not found at " + sourcePath,
                                     "WARN",
                                     default(bool?));
                    }
                }
                catch (Exception ex)
                {
                    // Copy errors are logged and swallowed, so installation goes on without the
                    // shim.
                    DebugLog.Log("Failed to copy node.original.sh for installation: " + ex.Message,
                                 "ERROR",
                                 default(bool?));
                }
            }
            else
            {
                // Uninstall
                List<ServiceItemModel> list = Enumerable.ToList(from s in DatabaseHelper.GetAllServices()
                                                                where s.ServiceName == "nodejs" && s.IsInstalled
                                                                select s);
                // With another nodejs version still installed the count is above zero and the shim
                // is kept for it.
                if (list != null && Enumerable.Count(list) == 0)
                {
                    try
                    {
                        string destPath = PathConvertor.GetFullPath(AppSettings.basePath, "tmp", "node.sh");
                        if (File.Exists(destPath))
                        {
                            File.Delete(destPath);
                            DebugLog.Log("node.sh deleted for uninstallation",
                                         "INFO",
                                         default(bool?));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Delete errors are logged and swallowed the same way, leaving node.sh in
                        // place.
                        DebugLog.Log("Failed to delete node.sh for uninstallation: " + ex.Message,
                                     "ERROR",
                                     default(bool?));
                    }
                }
            }
        }
    }
}
