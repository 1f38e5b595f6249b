/*
 * Builds and returns a migration definition that a framework runs to set up service data and
 * service files. Its five steps are chained with DependsOn, so they form one linear order: create
 * the ServicesData table, regenerate command files for installed languages, create symbolic links
 * for installed SQL servers, regenerate the ProFTPD command file, then call
 * ServiceManager.RenameNodeShim. Each step's CustomDataProcessor reads the Logger and
 * DatabaseConnection from the shared context. Inside each processor a try/catch turns any
 * exception into a Failure result carrying the message and the exception, instead of letting it
 * escape. The first four steps are idempotent, need no transaction and allow two retries; the last
 * one has its failure ignored.
 */
using VelraNo.Migration.Core;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;
using VelraNo.Helpers;
using VelraNo.PackageManager;
using VelraNo.ServiceProcessManager;
using VelraNo.Constants;
using VelraNo.Utils;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Migrations
{
    /// <summary>
    /// Migration_001 - Create ServicesData Table Migration
    /// </summary>
    public class Migration_001
    {
        /// <summary>
        /// Creates Migration_001 instance
        /// </summary>
        public static IMigration Create()
        {
            // Migration metadata comes first. Each AddStep then opens a step builder that ends at
            // Done, where the chain returns to the migration so the next AddStep can follow. Build
            // turns the whole chain into the IMigration that is returned.
            return MigrationBuilder.Create()
                .WithId("001_create_servicesdata_table")
                .IntroducedIn("1.34.5")
                .WithSchemaVersion(1, 2)
                .WithName("Create ServicesData Table")
                .WithDescription("This is an example migration demonstrating the migration framework.")
                .WithAuthor("VelraNo Team")
                .AddStep<DataMigrationStep>("create_servicesdata_table")
                    .WithName("Create ServicesData table")
                    .WithDescription("Create the ServicesData table and fill it with the service data")
                    .WithProperty(x => x.CustomDataProcessor, context =>
                    {
                        // Because of this try/catch, the processor always hands the runner a
                        // completed Task with a result, even when the database query or the helper
                        // call throws.
                        try
                        {
                            context.Logger.LogInformation("Checking whether the ServicesData table exists.");

                            using (var connection = context.DatabaseConnection)
                            {
                                using (var command = connection.CreateCommand())
                                {
                                    // sqlite_master is SQLite's catalog of schema objects, so this
                                    // counts the tables named exactly ServicesData.
                                    command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'ServicesData'";
                                    // ExecuteScalar returns the single COUNT value, and
                                    // Convert.ToInt32 turns it into an int. Any value above zero
                                    // ends the step early as a success, so rerunning it does not
                                    // try to create the table again.
                                    if (Convert.ToInt32(command.ExecuteScalar()) > 0)
                                    {
                                        context.Logger.LogInformation("ServicesData table already exists, skip creation.");
                                        return Task.FromResult(MigrationStepResult.Success("ServicesData table already exists."));
                                    }
                                }
                            }

                            context.Logger.LogInformation("Creating ServicesData table.");
                            // The creation work is done by this helper. Nothing here checks what
                            // it changed, so the step reports success whenever the call returns
                            // without throwing.
                            DatabaseHelper.UpdateServiceDataForMongoDb();
                            context.Logger.LogInformation("ServicesData table created.");
                            return Task.FromResult(MigrationStepResult.Success("Created ServicesData table."));
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Failed to create ServicesData table.");
                            return Task.FromResult(MigrationStepResult.Failure("Failed to create ServicesData table: " + ex.Message, ex));
                        }
                    })
                    .IsIdempotent(true)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<DataMigrationStep>("install_langulages")
                    .WithName("Install langulages")
                    .WithDescription("Install previously configured and installed language environments")
                    .WithProperty(x => x.CustomDataProcessor, async context =>
                    {
                        // This processor is async and returns MigrationStepResult values directly,
                        // while the synchronous processors wrap their results in Task.FromResult.
                        try
                        {
                            context.Logger.LogInformation("Starting the installation of configured/installed language environments.");

                            var installedLanguages = DatabaseHelper.GetInstatlledLangulageList();
                            // Languages are handled one at a time, each awaited before the next.
                            // If one regeneration throws, the remaining languages are skipped and
                            // the catch reports the whole step as failed.
                            foreach (var lang in installedLanguages)
                            {
                                context.Logger.LogInformation($"Installing {lang}");
                                await PackageInstaller.RegenerateServiceCmdFileForService(lang);
                            }
                            
                            // The count is the length of the list that was read. For example,
                            // three languages give "Installed 3 languages.", and an empty list
                            // still succeeds with 0.
                            return MigrationStepResult.Success($"Installed {installedLanguages.Length} languages.");
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Failed to install languages.");
                            return MigrationStepResult.Failure($"Failed to install languages: {ex.Message}", ex);
                        }
                    })
                    .DependsOn("create_servicesdata_table")
                    .IsIdempotent(true)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<DataMigrationStep>("create_service_symbolic_link")
                    .WithName("Create service symbolic links")
                    .WithDescription("Create the symbolic link for actively used service versions")
                    .WithProperty(x => x.CustomDataProcessor, async context =>
                    {
                        try
                        {
                            context.Logger.LogInformation("Starting creation of symbolic links for currently used service version.");

                            // Get all installed SQL Server
                            var sqlServers = DatabaseHelper.GetInstalledSQLServerList();
                            // These flags are gathered across the loop, so the per-service work
                            // after it runs at most once per engine, however many versions are
                            // installed. For example, two MySQL versions and one PgSQL version set
                            // both flags, and the message later reports 3 versions.
                            var hasMySql = false;
                            var hasPgSql = false;
                            foreach (var sqlServer in sqlServers)
                            {
                                // The returned path is discarded. The call is made only so the
                                // path built from the root directory name, the service name and
                                // the major version gets created.
                                PathConvertor.CreateAndGetFullPath(Names.VelraNoRootDirectoryName, sqlServer.ServiceName, sqlServer.MajorVersion);
                                context.Logger.LogInformation($"Installing {sqlServer.ServiceName}-{sqlServer.MajorVersion}");
                                // ServiceName is compared with Equals against the ServiceManager
                                // constants, so a name that differs in any way from the constant
                                // sets no flag.
                                if (sqlServer.ServiceName.Equals(ServiceManager.MySQL))
                                {
                                    hasMySql = true;
                                }

                                if (sqlServer.ServiceName.Equals(ServiceManager.PgSQL))
                                {
                                    hasPgSql = true;
                                }
                            }

                            // For MySQL the command file is regenerated before the default
                            // symbolic link is created, and false is passed as the second
                            // argument.
                            if (hasMySql)
                            {
                                await PackageInstaller.RegenerateServiceCmdFileForService(ServiceManager.MySQL);
                                await PackageInstaller.CreateDefaultSQLServerSymbolicLink(ServiceManager.MySQL, false);
                            }

                            if (hasMySql)
                            {
                                // The active MySQL release is read from the MySQLReleaseActive
                                // setting and passed on as the version that the current symbolic
                                // link targets.
                                var active = DatabaseHelper.GetSettingByKeyName(Core.Constants.DatabaseSetting.MySQLReleaseActive);
                                await PackageInstaller.CreateCurrentSymbolicLink(ServiceManager.MySQL, active, Names.VelraNoRootDirectoryName);
                                context.Logger.LogInformation($"MySQL current symbolic link created, version {active}");
                            }
                            
                            // PgSQL gets only the current symbolic link, taken from
                            // PgSQLReleaseActive. It has no command-file regeneration and no
                            // default link.
                            if (hasPgSql)
                            {
                                var active = DatabaseHelper.GetSettingByKeyName(Core.Constants.DatabaseSetting.PgSQLReleaseActive);
                                await PackageInstaller.CreateCurrentSymbolicLink(ServiceManager.PgSQL, active, Names.VelraNoRootDirectoryName);
                                context.Logger.LogInformation($"PGSQL current symbolic link created, version {active}");
                            }


                            // The number reported is the count of SQL server entries that were
                            // read, not the number of links created.
                            return MigrationStepResult.Success($"Created symbolic link for {sqlServers.Length} SQL Server version(s).");
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Failed to create symbolic link for SQL Server.");
                            return MigrationStepResult.Failure($"Failed to create symbolic link for SQL Server: {ex.Message}", ex);
                        }
                    })
                    .DependsOn("install_langulages")
                    .IsIdempotent(true)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<DataMigrationStep>("create_service_cmd_link_for_pf")
                    .WithName("Create ProFTPD cmd")
                    .WithDescription("Create the cmd for ProFTPD")
                    .WithProperty(x => x.CustomDataProcessor, async context =>
                    {
                        try
                        {
                            context.Logger.LogInformation("Starting to create cmd file for ProFTPD.");

                            // ProFTPD and PureFTPD are both passed to IsServiceInstalled. Only
                            // when it returns true is the ProFTPD command file regenerated.
                            if (DatabaseHelper.IsServiceInstalled(ServiceManager.ProFTPD, ServiceManager.PureFTPD))
                            {
                                context.Logger.LogInformation($"Detected {ServiceManager.ProFTPD} installed, start prepare cmd file.");
                                await PackageInstaller.RegenerateServiceCmdFileForService(ServiceManager.ProFTPD);
                                return MigrationStepResult.Success("Created cmd file for ProFTPD after uninstalled PureFTPD.");
                            }

                            // When the check is false the step does no work and still returns
                            // Success, so this outcome never counts as a failure.
                            context.Logger.LogInformation($"FTP server is PureFTPD, skip prepare cmd file.");
                            return MigrationStepResult.Success("Skip prepare cmd file.");
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Failed to create cmd file for ProFTPD.");
                            return MigrationStepResult.Failure($"Failed to create cmd file for ProFTPD: {ex.Message}", ex);
                        }
                    })
                    .DependsOn("create_service_symbolic_link")
                    .IsIdempotent(true)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<DataMigrationStep>("migrate_redis_6379")
                    .WithName("Migrate Redis cmd config")
                    .WithDescription("Rename Redis config file from cmd to redis-6379")
                    .WithProperty(x => x.CustomDataProcessor, context =>
                    {
                        try
                        {
                            context.Logger.LogInformation("Starting to migrate cmd to redis-6379 for Redis.");

                            // The only work in this step is this call with false. Success is
                            // reported whenever it returns without throwing.
                            ServiceManager.RenameNodeShim(false);

                            return Task.FromResult(MigrationStepResult.Success("Migrated cmd to redis-6379 for Redis."));
                        }
                        catch (Exception ex)
                        {
                            // A failure is still logged and returned here, but IgnoreFailure(true)
                            // marks it as ignorable. Unlike the other steps, this one sets no
                            // WithMaxRetries.
                            context.Logger.LogError(ex, "Failed to migrate cmd to redis-6379.");
                            return Task.FromResult(MigrationStepResult.Failure($"Failed to migrate cmd to redis-6379: {ex.Message}", ex));
                        }
                    })
                    .DependsOn("create_service_cmd_link_for_pf")
                    .IsIdempotent(true)
                    .RequiresTransaction(false)
                    .IgnoreFailure(true)
                    .Done()
                .Build();
        }

    }
}
