/*
 * Brings the app's local database and its generated service files up to date at startup.
 * ExecuteLegacyMigrations runs two stages in order. The first, VersionMigrations, reads the stored
 * pack version and walks a fixed ladder of version thresholds, applying every step whose threshold
 * is above that version. It then writes the result back and calls MigrationSystemV3.Run. The
 * second stage rereads the stored version and runs dictionary-keyed actions up to the entry
 * assembly's version, saving the version after each one. Several steps start background tasks that
 * are never awaited, and their wrappers log failures instead of rethrowing.
 */
using VelraNo.ConfigHelper;
using VelraNo.PackageManager;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VelraNo.Helpers
{ 
    public static class LegacyMigrationSystem
    {
        /// <summary>
        /// Full legacy migration wrapper.
        /// </summary>
        public static void ExecuteLegacyMigrations()
        {
            DebugLog.Log("=== Start Legacy Migration Process ===");

            // This must run first, because the next stage reads the pack version that this call
            // writes back. VersionMigrations has no try block, so an exception in it propagates
            // out of this method and skips the second stage and the closing log.
            VersionMigrations();

            VersionBasedMigrations();

            DebugLog.Log("=== End Legacy Migration Process ===");

        }


        #region Helper

        private static void VersionBasedMigrations()
        {
            try
            {
                // The stored value is converted to text and parsed. Unlike VersionMigrations, a
                // parse failure here stops the stage rather than falling back to 0.0.0.0.
                var fromVersion = DatabaseHelper.GetDatabasePackVersion();
                if (!Version.TryParse(fromVersion.ToString(), out var fromAppVersion))
                {
                    DebugLog.Log($"[VelraNo.LegacyMigration] Database Pack Version parse failed: {fromVersion}, stop migrations.");
                    return;
                }

                // The target is the running executable's own assembly version, not any value
                // stored in the database.
                var entryAssembly = Assembly.GetEntryAssembly();
                var appName = entryAssembly.GetName();
                var toAppVersion = appName.Version;

                // An equal or older app version ends the stage, so a database already at or past
                // the app version is never touched here.
                if (toAppVersion <= fromAppVersion)
                {
                    DebugLog.Log($"[VelraNo.LegacyMigration] App version ({toAppVersion}) <= database version ({fromAppVersion}), no migrations needed.");
                    return;
                }

                // Find all migrations to execute
                var migrationsToExecute = GetVersionBasedMigrations()
                    .Where(kvp => kvp.Key <= toAppVersion && kvp.Key > fromAppVersion)
                    .OrderBy(kvp => kvp.Key)
                    .ToList();

                // The window is open below and closed above. With a stored 1.20.0.2509 and an app
                // at 1.33.27.2601, the 1.33.27.2601 action is selected. With a stored 1.33.27.2601
                // it is excluded even for a newer app.
                if (!migrationsToExecute.Any())
                {
                    DebugLog.Log("[VelraNo.LegacyMigration] No specific migrations found between these versions.");
                    return;
                }

                DebugLog.Log($"[VelraNo.LegacyMigration] Found {migrationsToExecute.Count} migrations to execute.");

                // The version is saved after each action, so if a later action throws, the earlier
                // ones stay recorded. The failing action's key is never written, so that action is
                // selected again on the next start.
                foreach (var (targetVersion, migrationAction) in migrationsToExecute)
                {
                    migrationAction();
                    // This stage writes only migration keys, never toAppVersion itself. After
                    // running, the stored version is the highest key applied, not the app version.
                    DatabaseHelper.SetAppMetadataByKey(DatabaseHelper.PackVersionKey, targetVersion.ToString());
                    DebugLog.Log($"[VelraNo.LegacyMigration] Updated database version to: {targetVersion}");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so startup continues
                // after a failed migration.
                DebugLog.Log($"[VelraNo.LegacyMigration] Migration failed with error: {ex.Message}");
            }
        }

        /// <summary>
        /// A new map is built on each call. Keys must be distinct, because the collection
        /// initializer's Add throws on a duplicate key.
        /// </summary>
        private static Dictionary<Version, Action> GetVersionBasedMigrations()
        {
            return new Dictionary<Version, Action>()
            {
                {new Version("1.33.27.2601"), FixAndRegeneratedMariaDBConfAndCmdFile}
            };
        }

        private static void FixAndRegeneratedMariaDBConfAndCmdFile()
        {

            // Both paths point into a fixed MariaDB version folder: the current command file name
            // and the earlier one.
            string workingPath = PathConvertor.GetFullPath(AppSettings.basePath, "Services", "mariadb", "10.6.21", "bin", "mariadbd.cmd");
            string workingPathPrev = PathConvertor.GetFullPath(AppSettings.basePath, "Services", "mariadb", "10.6.21", "bin", "mysqld.cmd");

            // Single quotes are doubled to escape them inside the SQL string literals. A null path
            // becomes an empty literal, path = ''.
            string commandText = $"DELETE FROM config_file_template WHERE path = '{workingPath?.Replace("'", "''")}' OR path = '{workingPathPrev?.Replace("'", "''")}'";

            // This only deletes the matching template rows and does not rebuild any file itself.
            DatabaseHelper.ExecuteSql(commandText);
        }



        /// <summary>
        /// Handles database version migrations by iterating through versions.
        /// Starting from the database version up to the application version, executing necessary migrations.
        /// Updates the database version as each migration is completed.
        /// </summary>
        private static void VersionMigrations()
        {
            var fromVersion = DatabaseHelper.GetDatabasePackVersion().ToString();
            if (!Version.TryParse(fromVersion, out var fromAppVersion))
            {
                fromAppVersion = new Version(0, 0, 0, 0);
                DebugLog.Log($"[VelraNo.LegacyMigration] Primitive Database Pack Version record ({fromVersion}), fallback to 0.0.0.0");
            }

            DebugLog.Log($"[VelraNo.LegacyMigration] Database pack version: {fromAppVersion}");

            // PackVersion -> SpecialMigration Map
            var unionMigratoraNeedToExecute = new Version(1, 15, 0, 2507);
            // The thresholds ascend. Each block runs only when the current version is below its
            // threshold, then raises the version to it, so the blocks cascade. For example, a
            // stored 1.16.1.2508 skips the first three blocks and starts at 1.17.0.2508.
            var aiMigratorNeedToExecute = new Version(1, 16, 0, 2508);
            var mysqlShowOnList = new Version(1, 16, 1, 2508);
            var naturalServicesNeedToExecute = new Version(1, 17, 0, 2508);
            var jsApacheServicesNeedToExecute = new Version(1, 18, 0, 2508);
            var mysql80PrometheusExporterMetaNeedToAppend = new Version(1, 18, 1, 2509);
            var denoBunNeedToAdd = new Version(1, 19, 0, 2509);
            var downloadUrlNeedToUpdate = new Version(1, 19, 1, 2509);
            var xdebugMigratoNeedToExecute = new Version(1, 20, 0, 2509);

            // Upgrade from 1.15-2507 to 1.16-2508
            if (fromAppVersion < unionMigratoraNeedToExecute)
            {
                // This step changes no data; it only advances the version.
                fromAppVersion = unionMigratoraNeedToExecute;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.15-2507 to 1.16-2507");
            }

            // Upgrade from 1.15-2507 to 1.16-2508
            if (fromAppVersion < aiMigratorNeedToExecute)
            {
                DatabaseHelper.AlterCertificatesTable();
                DatabaseHelper.AddMinIOMeilisearchToService();
                // UpsertAllAiModel is called again in the 1.17.0.2508 block, so it runs twice when
                // starting below 1.16.0.2508.
                DatabaseHelper.UpsertAllAiModel();

                fromAppVersion = aiMigratorNeedToExecute;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.15-2507 to 1.16-2508");
            }

            // Upgrade from 1.16-2508 to 1.16-2508
            if (fromAppVersion < mysqlShowOnList)
            {
                DatabaseHelper.EnableMySqlShowOnList();
                fromAppVersion = mysqlShowOnList;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.16-2508 to 1.16-2508");
            }

            // Upgrade from 1.16-2508 to 1.17-2508
            if (fromAppVersion < naturalServicesNeedToExecute)
            {
                DatabaseHelper.AddNatServices();
                DatabaseHelper.UpdateMailpitCategoryToMail();
                DatabaseHelper.UpsertAllAiModel();

                // Both tasks are fire-and-forget. The version is advanced and saved whether or not
                // they finish, and they run alongside the remaining steps.
                Task.Run(async () => await MigrateFullApacheConfigs()).ConfigureAwait(false);
                Task.Run(async () => await MigrateFullCaddyfiles()).ConfigureAwait(false);

                fromAppVersion = naturalServicesNeedToExecute;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.16-2508 to 1.17-2509");
            }

            // Upgrade from 1.17-2508 to 1.18-2509
            if (fromAppVersion < jsApacheServicesNeedToExecute)
            {
                DatabaseHelper.AddJSApacheServices();
                // The Ollama config and its command file are regenerated only when the default
                // Ollama version is installed.
                if (DatabaseHelper.IsServiceInstalled(DatabaseHelper.OllamaPackKey, DatabaseHelper.OllamaService_Default_Version))
                {
                    ConfHelper.OllamaConfGenerate(DatabaseHelper.OllamaPackKey, DatabaseHelper.OllamaDefaultPortNumber);

                    var ollamaUpdater = new PackageInstaller(DatabaseHelper.OllamaPackKey, DatabaseHelper.OllamaService_Default_Version);
                    ollamaUpdater.AddCMDFileToBinAsync();
                }


                // The operation-reporting setting is reset to its default value for every database
                // crossing this threshold.
                DatabaseHelper.UpsertSettingByKeyName(ReportingSystem.AutoReportOperationDataKey, ReportingSystem.ReportOperationDataDefaultValue);

                // This is not awaited, so its outcome does not affect the version recorded below.
                Task.Run(async () => await MigrateThirdPartySites()).ConfigureAwait(false);

                DatabaseHelper.UpdateMailpitWebsite();


                fromAppVersion = jsApacheServicesNeedToExecute;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.17-2508 to 1.18-2509");
            }

            // Upgrade from 1.18-2509 to 1.18-2509
            if (fromAppVersion < mysql80PrometheusExporterMetaNeedToAppend)
            {
                // This block's only data change is the Bun/Deno service data update.
                DatabaseHelper.UpdateServiceDataForBunDeno();
                fromAppVersion = mysql80PrometheusExporterMetaNeedToAppend;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.18-2509 to 1.18-2509");
            }

            // Upgrade from 1.18-2509 to 1.19-2509
            if (fromAppVersion < denoBunNeedToAdd)
            {
                // This step only advances the version.
                fromAppVersion = denoBunNeedToAdd;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.19-2509 to 1.19-2509");
            }

            // Upgrade from 1.19-2509 to 1.19-2509
            if (fromAppVersion < downloadUrlNeedToUpdate)
            {

                // A command file is regenerated for each key in the returned list; an empty list
                // does nothing.
                var deployedPackList = DatabaseHelper.GetInstatlledLangulageList();
                foreach (var deployedPackKeyName in deployedPackList)
                {
                    PackageInstaller.RegenerateServiceCmdFileForService(deployedPackKeyName);

                }

                fromAppVersion = downloadUrlNeedToUpdate;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.19-2509 to 1.19-2509");
            }

            // Upgrade from 1.19-2509 to 1.20-2509
            if (fromAppVersion < xdebugMigratoNeedToExecute)
            {
                // This step only advances the version.
                fromAppVersion = xdebugMigratoNeedToExecute;

                DebugLog.Log($"[VelraNo.LegacyMigration] Migrate Database Pack from 1.20-2509 to 1.20-2509");
            }

            // The version is written once, and only after every step above has returned. If the
            // stored version is above all thresholds, it is written back unchanged in its parsed
            // form.
            DatabaseHelper.SetAppMetadataByKey(DatabaseHelper.PackVersionKey, fromAppVersion.ToString());

            // New Version Based Migration
            MigrationSystemV3.Run();
        }

        #endregion

        #region MigrateFullApacheConfigs

        /// <summary>
        /// Asynchronously fixes the data for the default sites.
        /// Logs any errors encountered.
        /// </summary>
        private static async Task MigrateFullApacheConfigs()
        {
            // Exceptions are caught here because the task is never observed by its caller; only
            // the message reaches the log.
            try
            {
                await UpdatePackHelper.FixDataForDefaultSites();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[VelraNo.LegacyMigration] MigrateFullApacheConfigs Failed: {ex.Message}");
            }
        }

        #endregion

        #region RegeneratedServiceCmdFileForInstalledService

        /// <summary>
        /// Asynchronously regenerates command line files for all currently installed services.
        /// </summary>
        private static async Task MigrateFullCaddyfiles()
        {
            try
            {
                // This wraps the command-file regeneration for installed services and logs its
                // failure under that call's name.
                await UpdatePackHelper.RegeneratedServiceCmdFileForInstalledService();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[VelraNo.LegacyMigration] RegeneratedServiceCmdFileForInstalledService Failed: {ex.Message}");
            }
        }

        #endregion

        #region MigrateThirdPartySites
        /// <summary>
        /// Asynchronously fixes the data for the default sites after installation.
        /// </summary>
        private static async Task MigrateThirdPartySites()
        {
            try
            {
                // This calls PostInstall's default-site fix, not the UpdatePackHelper one used by
                // MigrateFullApacheConfigs.
                await PostInstall.FixDataForDefaultSites();
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[VelraNo.LegacyMigration] MigrateThirdPartySites Failed: {ex.Message}");
            }
        }

        #endregion
    }
}
