/*
 * Registers the schema 11 to 12 data migration, which makes sure a single valkey 9.1.0 row exists
 * in the softwares table. The only DataMigrationStep runs a processor on the context's database
 * connection. It counts rows with the same packageName and URL, inserts a full row when none
 * exists, and otherwise only sets installed to 1 on a row that has it at 0. The outcome is logged
 * and returned as a Success message with the inserted and updated counts, or as a Failure when any
 * exception occurs.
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
/// Migration to announce Valkey 9 availability
/// </summary>
public class Migration_011
{
    public static IMigration Create()
    {
        // The chain fixes id, version label and schema numbers 11 to 12. It then configures one
        // data step up to Done, and Build turns the configuration into the IMigration.
        return MigrationBuilder.Create()
            .WithId("migration_011")
            .IntroducedIn("1.34.4")
            .WithSchemaVersion(11, 12)
            .WithName("Announce Valkey 9.x availability")
            .WithDescription("Adds Valkey 9.1.0 to available database service versions")
            .WithAuthor("VelraNo Team")
            .AddStep<DataMigrationStep>("Add Valkey version data")
            .WithName("Insert Valkey version records")
            .WithDescription("Insert Valkey 9.1.0 record into softwares table")
            .WithProperty(s => s.CustomDataProcessor, async (context) =>
            {
                // Every exception raised while the row is checked or written is caught below and
                // returned as a Failure, not thrown.
                try
                {
                    // The connection is opened only if it is not already open. It stays open after
                    // the processor finishes.
                    var connection = context.DatabaseConnection;
                    if (connection.State != ConnectionState.Open)
                        connection.Open();

                    // The list holds a single tuple with the same layout as the migration_010
                    // tuples: version, packageName, titleName, filePath, URL, the flag for
                    // downloaded, and fileSize. Its packageName and URL equal those of the valkey
                    // row in migration_010, so on a database where that row was inserted this
                    // tuple takes the update branch.
                    var softwareData = new[]
                    {
                            ("9.1.0", "valkey", "valkey", "arm64/valkey/9.1.0.tar.xz", "https://update.packages.example/packages/arm64/valkey/9.1.0.tar.xz", false, 11250000)
                        };

                    // With one tuple, a run reports either 1 inserted and 0 updated, 0 inserted
                    // and 1 updated, or 0 and 0 when the row is already installed.
                    int insertedCount = 0;
                    int updatedCount = 0;

                    // The loop runs once for the single tuple. It still keeps the per-tuple shape,
                    // so more rows can be added to the array without other changes.
                    foreach (var (version, packageName, titleName, filePath, url, isArm64, fileSize) in softwareData)
                    {
                        // Check if record already exists
                        bool exists = false;

                        // The lookup ignores version and fileSize and matches on packageName and
                        // URL only.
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

                            var countResult = checkCommand.ExecuteScalar();
                            // ExecuteScalar's boxed count is converted with Convert.ToInt32
                            // because its exact numeric type depends on the ADO.NET provider.
                            exists = Convert.ToInt32(countResult) > 0;
                        }

                        // Insert if not exists
                        if (!exists)
                        {
                            using (var insertCommand = connection.CreateCommand())
                            {
                                // The INSERT names fourteen columns, and each placeholder in the
                                // VALUES list is supplied by name from paramValues.
                                insertCommand.CommandText = @"
                                        INSERT INTO softwares (packageName, URL, platform, packageType, version, titleName,
                                                             concurrenceMark, downloadCount, installed,
                                                             downloaded, fileSize, currentVersion, filePath, platformName)
                                        VALUES (@packageName, @url, @platform, @packageType, @version, @titleName,
                                               @concurrenceMark, @downloadCount, @installed,
                                               @downloaded, @fileSize, @currentVersion, @filePath, @platformName)";

                                // With the flag false, downloaded is written as 0, while installed
                                // is 1 and fileSize is 11250000. The platform column is 1,
                                // packageType is "packages", currentVersion is empty, and filePath
                                // fills both filePath and platformName.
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

                                foreach (var (paramName, paramValue) in paramValues)
                                {
                                    var param = insertCommand.CreateParameter();
                                    param.ParameterName = paramName;
                                    param.Value = paramValue;
                                    insertCommand.Parameters.Add(param);
                                }

                                // fileSize 11250000 is written only by this insert. When the row
                                // already exists, the update branch leaves its stored fileSize
                                // unchanged.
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
                                // Only installed is changed, and only when it is currently 0. An
                                // already installed row produces 0 affected rows and no count.
                                updateCommand.CommandText = @"UPDATE softwares SET installed = 1 WHERE packageName = @packageName AND URL = @url AND installed = 0";

                                var packageNameParam = updateCommand.CreateParameter();
                                packageNameParam.ParameterName = "@packageName";
                                packageNameParam.Value = packageName;
                                updateCommand.Parameters.Add(packageNameParam);

                                var urlParam = updateCommand.CreateParameter();
                                urlParam.ParameterName = "@url";
                                urlParam.Value = url;
                                updateCommand.Parameters.Add(urlParam);

                                // Any positive affected-row count adds exactly one to updatedCount
                                // for this tuple.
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
                    // Task.FromResult wraps the synchronously built Success result. The await adds
                    // no asynchronous work, since every database call above is blocking.
                    return await Task.FromResult(MigrationStepResult.Success($"Software migration: {insertedCount} inserted, {updatedCount} updated"));
                }
                catch (Exception ex)
                {
                    // The Failure result keeps ex.Message and the exception. An insert that
                    // completed before the exception is not undone by this processor.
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
