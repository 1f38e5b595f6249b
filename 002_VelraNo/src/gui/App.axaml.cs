/*
 * Two tray-menu click handlers read a command string attached to a native menu item, send it to
 * ServiceManager, and report the outcome through GlobalMessageService.
 * TrayMenu_NativeMenuItemClick passes "restart" in all four of its branches, and
 * TrayMenuItem_Click runs the same four branches with "start". Each batch branch counts successes
 * and failures, then picks one of three messages: full success, complete failure or partial
 * success. Failure and partial messages stay up for ten seconds, while success messages use
 * GlobalMessageService's default duration. Neither handler keeps state between clicks; the
 * per-service loop reads the installed services from AppSettings.Instance.AllServices each time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using Npgsql;
using MySqlConnector;
using System.Management;
using Avalonia.Threading;

namespace VelraNo
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs the restart operation that matches the clicked item's command, fetched through
        /// MenuItemHelper.GetCommand. Nothing happens if the sender is not a NativeMenuItem, the
        /// command is null or empty, or the command matches none of the four strings.
        /// </summary>
        private async void TrayMenu_NativeMenuItemClick(object? sender, EventArgs e)
        {
            if (sender is NativeMenuItem menuItem &&
                MenuItemHelper.GetCommand(menuItem) is string command &&
                !string.IsNullOrEmpty(command))
            {
                // This branch restarts every service in one batch call rather than looping here,
                // and it reads the error text of each failed result.
                if (command == "TRAY_START_ALL_SERVICES")
                {
                    // ManageAllServicesAsync returns one result per service, with Success,
                    // ServiceName and ErrorMessage; the two counts below split that list, so
                    // successCount plus failureCount equals its length.
                    var batchResults = await ServiceManager.ManageAllServicesAsync("restart");
                    string lockKey = "TRAY_OPERATION_LOCK";

                    // Count successes and failures
                    int successCount = batchResults.Count(r => r.Success);
                    // If the batch returns no results, both counts are zero and control falls to
                    // the success message in the else branch.
                    int failureCount = batchResults.Count(r => !r.Success);

                    // Display result message including error information
                    if (failureCount > 0)
                    {
                        // Collect error messages from failed operations
                        string errorDetails = string.Join("TRAY_ERROR_SEPARATOR",
                            batchResults.Where(r => !r.Success)
                                         .Select(r => $"{r.ServiceName}: {r.ErrorMessage}")
                                         .Take(3)); // Limit to first 3 errors to avoid overly long messages

                        // Any success alongside failures is treated as a partial outcome. For
                        // example, 5 results with 2 failures give "TRAY_OPERATION_LOCK: 3 <fail>:
                        // 2 <error info>:" followed by both errors. With 5 failures and no
                        // successes, only the first three errors are joined after the failure
                        // text.
                        if (successCount > 0)
                        {
                            // Partial success
                            GlobalMessageService.ShowAsync(
                                $"{lockKey}: {successCount} {LanguageManager.GetTranslatedText("COMMON_FAIL")}: {failureCount} " +
                                $"{LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}:\n{errorDetails}",
                                TimeSpan.FromSeconds(10));
                        }
                        else
                        {
                            // Complete failure
                            GlobalMessageService.ShowAsync(
                                $"{LanguageManager.GetTranslatedText("COMMON_FAIL")} {lockKey} {LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}:\n{errorDetails}",
                                TimeSpan.FromSeconds(10));
                        }
                    }
                    else
                    {
                        // All successful, display standard success message
                        GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS"), lockKey));
                    }
                }
                else if (command == "TRAY_GLOBAL_RESTART_WEB_SERVER")
                {
                    // The result of the web server call is not inspected, so this branch shows no
                    // message of its own.
                    await ServiceManager.ManageWebServer("restart");
                }
                else if (command == "TRAY_RESTART_ALL_SERVICES")
                {
                    // Restart all installed services one by one
                    var allServices = AppSettings.Instance.AllServices.Where(s => s.IsInstalled).ToList();
                    // Each service is awaited in turn, so the next restart begins only after the
                    // previous one has returned its result.
                    int successCount = 0;
                    int failCount = 0;

                    // Process each installed service
                    foreach (var service in allServices)
                    {
                        // Restart the service
                        var result = await ServiceManager.ManageServiceAsync(service.DisplayName, "restart", true);
                        // Only the Success flag is kept from each result; error messages are
                        // dropped, which is why the messages below carry counts but no details.
                        if (result.Success)
                            successCount++;
                        else
                            failCount++;
                    }

                    string lockKeyForStatus = "TRAY_OPERATION_LOCK";

                    // If no installed services exist, both counters stay zero and this first check
                    // reports success.
                    if (failCount == 0)
                    {
                        GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS"), lockKeyForStatus));
                    }
                    else if (successCount == 0)
                    {
                        // Complete failure: the message names the operation and the error-info
                        // label, but gives no per-service text.
                        GlobalMessageService.ShowAsync(
                            $"{LanguageManager.GetTranslatedText("COMMON_FAIL")} {lockKeyForStatus} {LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}",
                            TimeSpan.FromSeconds(10));
                    }
                    else
                    {
                        // Partial outcome: for example, 4 installed services with 1 failure shows
                        // "TRAY_OPERATION_LOCK: 3 <fail>: 1 <error info>".
                        GlobalMessageService.ShowAsync(
                            $"{lockKeyForStatus}: {successCount} {LanguageManager.GetTranslatedText("COMMON_FAIL")}: {failCount} {LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}",
                            TimeSpan.FromSeconds(10));
                    }
                }
                else if (command == "TRAY_RESTART_INDEPENDENT_HTTPD")
                {
                    // Restart independent Apache web server
                    var serviceResult = await ServiceManager.ManageServiceAsync(
                        "TRAY_INDEPENDENT_INSTANCE",
                        "restart",
                        true);
                    // This string is the same one passed to ManageServiceAsync above, so the
                    // message names the service that was targeted.
                    string serviceName = "TRAY_INDEPENDENT_INSTANCE";
                    // The translated success text serves as a format string, and serviceName is
                    // inserted wherever it has a {0} placeholder.
                    string expectedStatus = LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS");

                    // A single-service call has only two outcomes; on failure, the result's own
                    // ErrorMessage is appended after a line break.
                    if (serviceResult.Success)
                    {
                        GlobalMessageService.ShowAsync(string.Format(expectedStatus, serviceName));
                    }
                    else
                    {
                        GlobalMessageService.ShowAsync(
                            $"{LanguageManager.GetTranslatedText("COMMON_FAIL")} {serviceName} {LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}:\n{serviceResult.ErrorMessage}",
                            TimeSpan.FromSeconds(10));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors TrayMenu_NativeMenuItemClick branch for branch, but every call passes "start".
        /// It also has its own message wording: some translations fall back to English text when
        /// null.
        /// </summary>
        private async void TrayMenuItem_Click(object? sender, EventArgs e)
        {
            if (sender is NativeMenuItem menuItem &&
                MenuItemHelper.GetCommand(menuItem) is string command &&
                !string.IsNullOrEmpty(command))
            {
                if (command == "TRAY_START_ALL_SERVICES")
                {
                    // The same batch call as the restart handler with "start", so the counts and
                    // the three-way message choice below work the same way.
                    var batchResults = await ServiceManager.ManageAllServicesAsync("start");
                    string lockKey = "TRAY_OPERATION_LOCK";

                    // Count successes and failures
                    int successCount = batchResults.Count(r => r.Success);
                    int failureCount = batchResults.Count(r => !r.Success);

                    if (failureCount > 0)
                    {
                        // Collect error messages from failed operations
                        string errorDetails = string.Join("TRAY_ERROR_SEPARATOR",
                            batchResults.Where(r => !r.Success)
                                         .Select(r => $"{r.ServiceName}: {r.ErrorMessage}")
                                         .Take(3));

                        if (successCount > 0)
                        {
                            // Partial success
                            string failText = LanguageManager.GetTranslatedText("COMMON_FAIL") ?? "Failed";
                            string errorInfoText = LanguageManager.GetTranslatedText("COMMON_ERROR_INFO") ?? "Error info";
                            GlobalMessageService.ShowAsync(
                                $"{lockKey}: {successCount} {failText}: {failureCount} {errorInfoText}:\n{errorDetails}",
                                TimeSpan.FromSeconds(10));
                        }
                        else
                        {
                            // Complete failure
                            string failText = LanguageManager.GetTranslatedText("COMMON_FAIL") ?? "Operation failed";
                            // Unlike the restart handler, the complete-failure text here leaves
                            // out the error-info label and puts the joined errors right after the
                            // operation name.
                            GlobalMessageService.ShowAsync(
                                $"{failText} {lockKey}:\n{errorDetails}",
                                TimeSpan.FromSeconds(10));
                        }
                    }
                    else
                    {
                        // The fallback keeps a {0} placeholder so that string.Format still inserts
                        // lockKey when no translation is found.
                        GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS") ?? "Operation completed: {0}", lockKey));
                    }
                }
                else if (command == "TRAY_GLOBAL_RESTART_WEB_SERVER")
                {
                    await ServiceManager.ManageWebServer("start");
                }
                else if (command == "TRAY_RESTART_ALL_SERVICES")
                {
                    // The list is materialized with ToList before the loop, so the set of services
                    // to start is fixed at the moment of the click.
                    var allServices = AppSettings.Instance.AllServices.Where(s => s.IsInstalled).ToList();
                    int successCount = 0;
                    int failCount = 0;

                    foreach (var service in allServices)
                    {
                        // Each installed service is started by its DisplayName, with the same
                        // third argument as the restart loop, and awaited one at a time.
                        var result = await ServiceManager.ManageServiceAsync(service.DisplayName, "start", true);
                        if (result.Success)
                            successCount++;
                        else
                            failCount++;
                    }

                    string lockKeyForStatus = "TRAY_OPERATION_LOCK";

                    if (failCount == 0)
                    {
                        GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS"), lockKeyForStatus));
                    }
                    else if (successCount == 0)
                    {
                        // Built by plain concatenation, so this message has no error-info label,
                        // unlike the matching restart message.
                        GlobalMessageService.ShowAsync(
                            LanguageManager.GetTranslatedText("COMMON_FAIL") + " " + lockKeyForStatus,
                            TimeSpan.FromSeconds(10));
                    }
                    else
                    {
                        GlobalMessageService.ShowAsync(
                            $"{lockKeyForStatus}: {successCount} {LanguageManager.GetTranslatedText("COMMON_FAIL")}: {failCount} {LanguageManager.GetTranslatedText("COMMON_ERROR_INFO")}",
                            TimeSpan.FromSeconds(10));
                    }
                }
                else if (command == "TRAY_RESTART_INDEPENDENT_HTTPD")
                {
                    // The independent instance is started through the same per-service call used
                    // in the loop, with the fixed name below.
                    var serviceResult = await ServiceManager.ManageServiceAsync(
                        "TRAY_INDEPENDENT_INSTANCE",
                        "start",
                        true);
                    string serviceName = "TRAY_INDEPENDENT_INSTANCE";

                    if (serviceResult.Success)
                    {
                        GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("TRAY_COMMAND_SUCCESS"), serviceName));
                    }
                    else
                    {
                        // On failure, the service name is followed by a line break and the
                        // ErrorMessage from the result.
                        GlobalMessageService.ShowAsync(
                            $"{LanguageManager.GetTranslatedText("COMMON_FAIL")} {serviceName}:\n{serviceResult.ErrorMessage}",
                            TimeSpan.FromSeconds(10));
                    }
                }
            }
        }
    }
}
