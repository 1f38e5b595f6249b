/*
 * Loads and edits the PostgreSQL settings for one service name and major version, stored as JSON
 * in a settings store under a key built from both. The constructor either resets to defaults, or
 * loads the stored JSON and fills in missing defaults, or falls back to defaults when the value is
 * missing or invalid. ValidAndSaveConfFile renders and writes the conf file from the current
 * model, stores its JSON, and then stops the service in the background if it is running.
 * ChangePostgresPassword connects to the running server with the current credentials and runs
 * ALTER ROLE. On success it copies the new password into the shared model and stores that model.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Npgsql;
using VelraNo.Configuration.Template;
using VelraNo.ConfigHelper;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.ViewModels
{
    public partial class PostgreSQLConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Settings-store key for this instance's JSON. It is set once in the constructor and used
        /// by every read and upsert below.
        /// </summary>
        private readonly string _DatabaseKey;

        /// <summary>
        /// Service name.
        /// </summary>
        private string _name = "postgresql";

        /// <summary>
        /// MAJOR.MINOR version.
        /// </summary>
        private string _version = "x.x";

        /// <summary>
        /// The toolkit's source generator turns this field into a public ConfigModel property with
        /// change notification. Every method reads and writes through that property, so the UI and
        /// the stored JSON share one object.
        /// </summary>
        [ObservableProperty]
        private PostgreSQLConfigModel _configModel;

        /// <summary>
        /// Picks the model in one of three ways. isReset gives fresh defaults without reading or
        /// writing storage. A non-empty stored value is deserialized and then topped up with
        /// defaults. An empty value or a JsonException gives defaults that are not stored until the
        /// next save.
        /// </summary>
        public PostgreSQLConfigViewModel(string serviceName, string majorVersion, bool isReset = false)
        {
            _name = serviceName;
            _version = majorVersion;
            // Example: serviceName "PgA" with majorVersion "m" gives "pga_m_config". Only the
            // service name is lower-cased; the version text is kept as given.
            _DatabaseKey = serviceName.ToLower() + "_" + _version + "_config";

            // for Reset.
            if (isReset is true)
            {
                ConfigModel = new PostgreSQLConfigModel(_version);
                DebugLog.Log($"{_name}[{_version}]: PostgreSQLConfigModel has Reset.");

                // Returning here skips the stored value entirely, so a reset leaves storage as it
                // is until the next save.
                return;
            }

            var settingValue = DatabaseHelper.GetSettingByKeyName(_DatabaseKey);
            if (string.IsNullOrEmpty(settingValue) is false)
            {
                try
                {
                    // Only a JsonException reaches the catch below. On that path the model is
                    // replaced with defaults and AddDefaultConfigurations is not run.
                    ConfigModel = JsonSerializer.Deserialize<PostgreSQLConfigModel>(settingValue);
                    DebugLog.Log($"{_name}[{_version}]: PostgreSQLConfigModel has setup.");

                    // Runs only after a successful load, so stored settings that lack these fields
                    // get them filled in and written back.
                    AddDefaultConfigurations();
                }
                catch (JsonException e)
                {
                    DebugLog.Log($"{_name}[{_version}]: PostgreSQLConfigModel, json exception {e.Message}.");
                    ConfigModel = new PostgreSQLConfigModel(_version);
                }
            }
            else
            {
                DebugLog.Log($"{_name}[{_version}]: PostgreSQLConfigModel NOT setup, use default value.");
                ConfigModel = new PostgreSQLConfigModel(_version);
            }
        }

        /// <summary>
        /// Fills in an empty data directory, and, depending on the platform, an empty socket
        /// directory or command line. The JSON is upserted only when at least one field was set, so
        /// a complete stored model causes no write.
        /// </summary>
        private void AddDefaultConfigurations()
        {
            var changed = false;

            // Make sure the data directory is not empty.
            if (string.IsNullOrEmpty(ConfigModel.DataDir))
            {
                ConfigModel.DataDir = PathConvertor.CreateAndGetFullPathForConfig("pgdata", "data", _version);
                changed = true;
                DebugLog.Log($"{_name}[{_version}]: need to add default DataDir {ConfigModel.DataDir}");
            }

            // True when the process is not on Windows, so the first branch below handles Unix-like
            // systems and the else-if handles Windows.
            var isWindowsOS = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

            // Unix Socket directory only for Unix-like system.
            if (isWindowsOS is true && string.IsNullOrEmpty(ConfigModel.UnixSocketDirectories))
            {
                // On a Unix-like system an empty socket directory also causes the command line to
                // be overwritten, even if one was already stored. Its -k option points the server
                // at the new socket directory.
                ConfigModel.UnixSocketDirectories = PathConvertor.CreateAndGetFullPathForConfig("socket");

                // Assume this is Unix like OS
                ConfigModel.CommandLine = $"postgres --user={ConfigModel.RootUser} -k {ConfigModel.UnixSocketDirectories}";

                changed = true;
                DebugLog.Log($"{_name}[{_version}]: need to add default UnixSocketDirectories {ConfigModel.UnixSocketDirectories}");
            }
            else if (isWindowsOS is false && string.IsNullOrEmpty(ConfigModel.CommandLine))
            {
                // On Windows the command line is set only when it is empty, and it carries the
                // port instead of a socket directory. A stored command line is left untouched.
                ConfigModel.CommandLine = $"postgres --user={ConfigModel.RootUser} --port={ConfigModel.Port}";
                changed = true;
                DebugLog.Log($"{_name}[{_version}]: need to add default CommandLine {ConfigModel.CommandLine}");
            }

            // Example: on Windows, a stored model with a data directory but an empty command line
            // sets changed once, so exactly one upsert happens no matter how many fields were
            // filled.
            if (changed is true)
            {
                DebugLog.Log($"{_name}[{_version}]: Add default configuration.");

                // Save back to database.
                DatabaseHelper.UpsertSettingByKeyName(_DatabaseKey, JsonSerializer.Serialize(ConfigModel));
            }
        }

        /// <summary>
        /// The conf file is rendered and written before the JSON is stored, so a render or write
        /// exception returns false with storage unchanged. The service stop is started but not
        /// awaited, so true means the file and settings were written, not that the service stopped.
        /// </summary>
        public async Task<bool> ValidAndSaveConfFile()
        {
            DebugLog.Log($"{_name}[{_version}]: Save configuration.");
            try
            {
                DebugLog.Log($"{_name}[{_version}]: Render PostgreSQL configuration file from template.");
                var file = await PostgreSqlTemplateEngine.RenderAsync(
                    _version,
                    ConfigModel
                );

                DebugLog.Log($"{_name}[{_version}]: PostgreSQL Config: {file.GetFullFilePath(false)}");
                await ConfFileWriter.SaveConfFile(file, false);

                // Upsert
                var json = JsonSerializer.Serialize(ConfigModel);
                DebugLog.Log($"{_name}[{_version}]: PostgreSQL JSON with Length {json.Length}.");

                // The re-read below only logs whether a non-empty value came back. Its outcome
                // does not change the return value.
                DatabaseHelper.UpsertSettingByKeyName(_DatabaseKey, json);

                // Confirm.
                if (string.IsNullOrEmpty(DatabaseHelper.GetSettingByKeyName(_DatabaseKey)) is false)
                {
                    DebugLog.Log($"{_name}[{_version}]: verify database has stored so to update.");
                }
                else
                {
                    DebugLog.Log($"{_name}[{_version}]: verify database for storage failed.");
                }

                // Stop the running service so that the new configuration applies.
                var serviceKey = _name + " " + _version;
                // This task is discarded and keeps running after the method returns true; its own
                // notices report the stop result. Exceptions inside it do not reach the catch
                // below.
                _ = Task.Run(async () =>
                {
                    var status = ServiceManager.GetServiceStatus(serviceKey);
                    // Only a Running status leads to a stop; any other status is just logged.
                    if (status == ServiceStatus.Running)
                    {
                        DebugLog.Log($"Restart on the service {serviceKey}, stopping...");

                        // Currently running, restart to apply new configuration.
                        // For now, just stop.
                        var result = await ServiceManager.ManageServiceAsync(serviceKey, ServiceOperation.Stop, true);

                        if (result.Success is true)
                        {
                            DebugLog.Log($"Restart on the service {serviceKey}, stop, successfully");

                            // Each translated text falls back to an English literal when the
                            // lookup returns null.
                            var ServiceName = LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Msg_Name_Prefix) ?? "VelraNo";
                            var hasBeenStopped = LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Has_Been_Stopped) ?? "has been stopped";

                            _ = GlobalMessageService.ShowAsync($"{ServiceName}: {serviceKey} {hasBeenStopped}.");
                        }
                        else
                        {
                            DebugLog.Log($"Restart on the service {serviceKey}, stop failed, reason: {result.ErrorMessage}");

                            var stopFailedMessage = LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Msg_Service_Stop_Failed) ?? "Failed to stop";
                            var processMayRunning = LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Msg_Service_Process_May_Running) ?? "Process may already running or port has been used.";

                            // The failure notice stays up for ten seconds and adds the error
                            // message after a blank line.
                            _ = GlobalMessageService.ShowAsync(
                                $"{stopFailedMessage} {serviceKey}. " +
                                $"{processMayRunning}" +
                                $" \n\nError: {result.ErrorMessage}",
                                TimeSpan.FromSeconds(10)
                            );
                        }
                    }
                    else
                    {
                        DebugLog.Log($"Restart on the service {serviceKey}, nothing to do, not running");
                    }
                });

                DebugLog.Log($"{_name}[{_version}]: All done.");
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"{_name}[{_version}]: PostgreSQL exception {ex.Message}");
                DebugLog.Log($"{_name}[{_version}]: PostgreSQL exception {ex.StackTrace}");
                // Any exception from rendering, file writing or storage ends here. Both the
                // message and the stack trace are logged, and the caller gets false.
                return false;
            }
        }

        /// <summary>
        /// Needs the service to be running, then asks for confirmation. The change runs on a
        /// thread-pool task while an info dialog is shown, and the method completes only when both
        /// have finished.
        /// </summary>
        public async Task ChangePostgresPassword()
        {
            var dialogService = new DialogService();

            var dialogTitleText =
                LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Postgres_Change_Password_Title);

            var serviceKey = _name + " " + _version;
            // Uses the same key form as ValidAndSaveConfFile: the name, a space, then the version.
            if (ServiceManager.GetServiceStatus(serviceKey) != ServiceStatus.Running)
            {
                var requireStartText = string.Format(
                    LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Requires_Started_First),
                    serviceKey
                );

                // Service is not running, nothing to do.
                await dialogService.ShowInfo(requireStartText, dialogTitleText);
                return;
            }

            // Confirmation dialog
            var confirmationQuestion =
                LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Postgres_Change_Password_Confirmation);

            bool? confirmed = await dialogService.ShowConfirmation(dialogTitleText, confirmationQuestion, dialogTitleText);

            // The pattern treats both false and a null result, such as a dismissed dialog, as a
            // refusal.
            if (confirmed is not true)
            {
                // nothing to do.
                return;
            }

            // Grab current setting, not the storage, since current value might not saved yet.
            var listenAddresses = ConfigModel.ListenAddresses;
            // These locals fix the values the background task will use at this moment. The model
            // itself is still written later, inside the task.
            var port = ConfigModel.Port;
            var rootUser = ConfigModel.RootUser;
            var currentPassword = ConfigModel.RootPassword;
            var newPassword = ConfigModel.RootPasswordNew;

            var dialogConnectingMessageText =
                LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Msg_Database_Try_To_Connect_And_Change_Password);

            var successText =
                LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Postgres_Change_Password_Success);

            var failedText =
                LanguageManager.GetTranslatedText(LocaleKeys.VelraNo_Skeleton_Postgres_Change_Password_Failed);

            // Change Password. Need to build connection and run password change query.
            var changePasswordTask = Task.Run(() =>
            {
                try
                {
                    var host = listenAddresses?.Split(',')[0].Trim();
                    if (string.IsNullOrEmpty(host) || host == "*" || host == "0.0.0.0" || host == "::")
                    {
                        host = "localhost";
                    }

                    // The connect timeout is five seconds and the command timeout ten, so an
                    // unreachable or stalled server ends in the catch instead of leaving the
                    // dialogs waiting long.
                    var connString = $"Host={host}" +
                        $";Port={port}" +
                        $";Username={rootUser}" +
                        $";Password={currentPassword}" +
                        ";Timeout=5;CommandTimeout=10";

                    using var conn = new NpgsqlConnection(connString);
                    conn.Open();

                    // Doubling embedded double quotes forms a quoted identifier, and doubling
                    // single quotes forms a string literal; for example pa'ss becomes 'pa''ss'.
                    var quotedUser = rootUser?.Replace("\"", "\"\"");
                    var quotedPassword = newPassword?.Replace("'", "''");
                    // One command text holds two statements: the role password change, then
                    // pg_reload_conf so the server rereads its configuration files.
                    var command = $"ALTER ROLE \"{quotedUser}\" WITH PASSWORD '{quotedPassword}';" +
                        $"SELECT pg_reload_conf();";
                    using var sql = new NpgsqlCommand(command, conn);
                    // The model update and storage write below happen only if this call does not
                    // throw, so a failed change leaves RootPassword at its old value.
                    sql.ExecuteNonQuery();

                    // Confirm, update model so that it can work.
                    ConfigModel.RootPassword = ConfigModel.RootPasswordNew;

                    // Also trigger storage.
                    DatabaseHelper.UpsertSettingByKeyName(_DatabaseKey, JsonSerializer.Serialize(ConfigModel));

                    // Let user knows the operation is successful.
                    // Switch to main thread.
                    Dispatcher.UIThread.InvokeAsync(async () => await dialogService.ShowInfo(dialogConnectingMessageText + "\n" + successText, dialogTitleText));
                }
                catch (Exception e)
                {
                    // Dialogs are dispatched to the UI thread because this code runs on a pool
                    // thread. The InvokeAsync result is not awaited, so the task can finish before
                    // the result dialog appears.
                    DebugLog.Log($"PostgreSQLConfigViewModel: ChangePostgresPassword meet exception {e.Message}.");

                    // Let user knows the operation has failed.
                    // Switch to main thread.
                    Dispatcher.UIThread.InvokeAsync(async () => await dialogService.ShowInfo(dialogConnectingMessageText + "\n" + failedText, dialogTitleText));
                }
            });

            // Let user knows the operation is executing, use Info dialog, not confirm so that user will not misunderstand.
            // Execute these two tasks.
            await Task.WhenAll(
                dialogService.ShowInfo(dialogConnectingMessageText, dialogTitleText),
                changePasswordTask
            );
        }
    }
}
