/*
 * Registers the data migration for schema 10 to 11, which makes sure six hard-coded package rows
 * are present in the softwares table. The rows are valkey, two nginx builds, python, php and
 * memcached. Unlike the earlier node migration, each tuple supplies its own packageName and
 * titleName, plus a flag that decides the downloaded column on insert. Inside the single
 * DataMigrationStep, every tuple goes through the same path: count rows matching packageName and
 * URL, insert when there are none, otherwise set installed to 1 where it is 0. No row is deleted
 * by this step. The counts end up in the log and the Success message, and exceptions become a
 * Failure result.
 */
using System;
using System.Threading.Tasks;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Models;
using System.Data;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Migration to manage software updates - add new versions and update existing records
/// </summary>
public class Migration_010
{
    public static IMigration Create()
    {
        // The builder chain sets the migration identity and the schema move from 10 to 11. The
        // calls from AddStep to Done belong to the data step, and Build returns the finished
        // IMigration.
        return MigrationBuilder.Create()
            .WithId("migration_010")
            .IntroducedIn("1.34.3")
            .WithSchemaVersion(10, 11)
            .WithName("Manage software updates - Remove old ARM64 versions and add/update x86_64 versions")
            .WithDescription("Removes old ARM64 software versions (fileSize = 0) and adds/updates x86_64 versions with correct fileSize values")
            .WithAuthor("VelraNo Team")
            .AddStep<DataMigrationStep>("Update software version data")
            .WithName("Remove old and add new software versions")
            .WithDescription("Remove old ARM64 versions and insert/update new x86_64 software package versions")
            .WithProperty(s => s.CustomDataProcessor, async (context) =>
            {
                // Any exception inside the processor is converted into a Failure result by the
                // catch at the end, instead of propagating.
                try
                {
                    // The context's connection is opened only if its state is not Open. The
                    // processor leaves it open when it returns.
                    var connection = context.DatabaseConnection;
                    if (connection.State != ConnectionState.Open)
                        connection.Open();

                    // Data to check/insert/update: (Version, PackageName, TitleName, FilePath, URL, IsArm64, FileSize)
                    var softwareData = new[]
                    {
                            ("9.1.0", "valkey", "valkey", "arm64/valkey/9.1.0.tar.xz", "https://update.packages.example/packages/arm64/valkey/9.1.0.tar.xz", false, 3250000),

                            // x86_64 versions (new records or update existing ones)
                            ("3.2.5", "nginx", "nginx", "x86_64/nginx/3.2.5.tar.xz", "https://update.packages.example/packages/x86_64/nginx/3.2.5.tar.xz", false, 5010250),
                            ("3.3.0", "nginx", "nginx", "x86_64/nginx/3.3.0.tar.xz", "https://update.packages.example/packages/x86_64/nginx/3.3.0.tar.xz", false, 5010260),
                            ("25.11.3", "python", "python", "x86_64/python/25.11.3.tar.xz", "https://update.packages.example/packages/x86_64/python/25.11.3.tar.xz", false, 5640000),

                            ("107.0.1", "php", "PHP", "arm64/php/107.0.1.tar.xz", "https://update.packages.example/packages/arm64/php/107.0.1.tar.xz", true, 6120100),
                            ("3.0.0", "memcached", "memcached", "x86_64/memcached/3.0.0.tar.xz", "https://update.packages.example/packages/x86_64/memcached/3.0.0.tar.xz", true, 9082000)
                        };

                    // These counters are reported in the log and the result message. Against a
                    // table without any of the six rows, a run reports 6 inserted and 0 updated.
                    int insertedCount = 0;
                    int updatedCount = 0;

                    // packageName and titleName come straight from the tuple rather than from
                    // filePath. This is how php gets the title "PHP" while the other rows reuse
                    // their package name.
                    foreach (var (version, packageName, titleName, filePath, url, isArm64, fileSize) in softwareData)
                    {
                        // Check if record already exists
                        bool exists = false;

                        // Presence is decided by the pair packageName plus URL. Rows with the same
                        // package but a different URL, such as nginx 3.2.5 and 3.3.0, are checked
                        // and inserted independently.
                        using (var checkCommand = connection.CreateCommand())
                        {
                            checkCommand.CommandText = "SELECT COUNT(*) FROM softwares WHERE packageName = @packageName AND URL = @url";

                            var packageNameParam = checkCommand.CreateParameter();
                            packageNameParam.ParameterName = "@packageName";
                            packageNameParam.Value = packageName;
                            checkCommand.Parameters.Add(packageNameParam);

                            var urlParam = checkCommand.CreateParameter();
                            urlParam.ParameterName = "@url";
                            urlParam.Value = url;
                            checkCommand.Parameters.Add(urlParam);

                            // Convert.ToInt32 turns whatever numeric type the provider boxes for
                            // COUNT(*) into an int, so any count above zero means the row exists.
                            var countResult = checkCommand.ExecuteScalar();
                            exists = Convert.ToInt32(countResult) > 0;
                        }

                        // Insert if not exists
                        if (!exists)
                        {
                            using (var insertCommand = connection.CreateCommand())
                            {
                                // The column list and VALUES list line up one to one, and the
                                // named placeholders are filled from paramValues below. Adding a
                                // column means editing both lists and the array.
                                insertCommand.CommandText = @"
                                        INSERT INTO softwares (packageName, URL, platform, packageType, version, titleName,
                                                             concurrenceMark, downloadCount, installed,
                                                             downloaded, fileSize, currentVersion, filePath, platformName)
                                        VALUES (@packageName, @url, @platform, @packageType, @version, @titleName,
                                               @concurrenceMark, @downloadCount, @installed,
                                               @downloaded, @fileSize, @currentVersion, @filePath, @platformName)";

                                // isArm64 is the only input that changes downloaded. It is read
                                // from the tuple, not from the path prefix, so the php and
                                // memcached rows insert 1 while valkey, nginx and python insert 0.
                                // platformName is filled with filePath, and the (object) casts let
                                // mixed string and int values share one (string, object) array.
                                var paramValues = new[]
                                {
                                    ("@packageName", (object)packageName),
                                    ("@url", url),
                                    ("@platform", (object)1),
                                    ("@packageType", "packages"),
                                    ("@version", version),
                                    ("@titleName", (object)titleName),
                                    ("@concurrenceMark", 0),
                                    ("@downloadCount", 0),
                                    ("@installed", 1),
                                    ("@downloaded", (object)(isArm64 ? 1 : 0)),
                                    ("@fileSize", fileSize),
                                    ("@currentVersion", ""),
                                    ("@filePath", (object)filePath),
                                    ("@platformName", (object)filePath)
                                };

                                // Every tuple entry becomes one named DbParameter on the insert
                                // command. A misspelled name here leaves its placeholder without a
                                // value.
                                foreach (var (paramName, paramValue) in paramValues)
                                {
                                    var param = insertCommand.CreateParameter();
                                    param.ParameterName = paramName;
                                    param.Value = paramValue;
                                    insertCommand.Parameters.Add(param);
                                }

                                // Each executed insert adds one to insertedCount, whatever row
                                // count the provider reports.
                                insertCommand.ExecuteNonQuery();
                                context.Logger.LogInformation($"Inserted software data for {version} ({filePath})");
                                insertedCount++;
                            }
                        }
                        else
                        {
                            // Update the existing record
                            using (var updateCommand = connection.CreateCommand())
                            {
                                // Only rows still marked installed = 0 are changed, and fileSize,
                                // version and downloaded of an existing row are left as they are.
                                // A repeat run therefore reports 0 inserted and 0 updated.
                                updateCommand.CommandText = @"UPDATE softwares SET installed = 1 WHERE packageName = @packageName AND URL = @url AND installed = 0";

                                var packageNameParam = updateCommand.CreateParameter();
                                packageNameParam.ParameterName = "@packageName";
                                packageNameParam.Value = packageName;
                                updateCommand.Parameters.Add(packageNameParam);

                                var urlParam = updateCommand.CreateParameter();
                                urlParam.ParameterName = "@url";
                                urlParam.Value = url;
                                updateCommand.Parameters.Add(urlParam);

                                // A result of 0 means the matching row was already installed; it
                                // is logged but not counted. A result above 0 adds one to
                                // updatedCount, even if more than one row changed.
                                int rowsAffected = updateCommand.ExecuteNonQuery();
                                if (rowsAffected > 0)
                                {
                                    context.Logger.LogInformation("🟡 Existing software " + version + " record updated");
                                    updatedCount++;
                                }
                                else
                                {
                                    context.Logger.LogInformation(version + " was checked, no update...");
                                }
                            }
                        }
                    }

                    context.Logger.LogInformation($"✅ Software migration completed: {insertedCount} inserted, {updatedCount} updated");
                    // Nothing above awaits real I/O, so Task.FromResult simply wraps the finished
                    // Success result for the async lambda.
                    return await Task.FromResult(MigrationStepResult.Success($"Software migration: {insertedCount} inserted, {updatedCount} updated"));
                }
                catch (Exception ex)
                {
                    // The error is logged with the exception and returned as a Failure. Inserts
                    // done for earlier tuples before the failure are not reverted by this
                    // processor.
                    context.Logger.LogError(ex, "Software migration process failed with an error...");
                    return await Task.FromResult(MigrationStepResult.Failure("Software migration failed: " + ex.Message, ex));
                }
            })
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(true)
            .WithMaxRetries(2)
            .Done()
            .Build();
    }
}
