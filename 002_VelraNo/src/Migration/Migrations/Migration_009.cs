/*
 * Registers a data-only migration that moves the schema from version 9 to 10 by making sure five
 * hard-coded package rows exist in the softwares table: four node builds for arm64 and x86_64,
 * plus one ngrok build. Create chains MigrationBuilder calls and attaches a single
 * DataMigrationStep whose CustomDataProcessor lambda does all the work on the connection supplied
 * by the step context. For each tuple the lambda counts matching rows by packageName and URL,
 * inserts the row when none exists, and otherwise sets installed to 1 on rows where it was still
 * 0. Inserted and updated counts go into the log and into the Success message. Any exception
 * becomes a Failure result. The step is declared idempotent, without rollback, as requiring a
 * transaction, and with up to two retries.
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
/// Migration to add missing Node.js versions 24.10.0 and 22.21.0
/// </summary>
public class Migration_009
{
    public static IMigration Create()
    {
        // WithSchemaVersion(9, 10) gives the from and to schema numbers. The calls between AddStep
        // and Done name, describe and configure the DataMigrationStep, including its processor
        // lambda and flags. Done returns to the migration chain, and Build produces the
        // IMigration.
        return MigrationBuilder.Create()
            .WithId("migration_009")
            .IntroducedIn("1.34.2")
            .WithSchemaVersion(9, 10)
            .WithName("Add missing Node.js versions 24.10.0 and 22.21.0")
            .WithDescription("Adds Node.js v24.10.0 and v22.21.0 to available versions")
            .WithAuthor("VelraNo Team")
            .AddStep<DataMigrationStep>("Add Node.js version data")
            .WithName("Insert Node.js version records")
            .WithDescription("Insert Node.js 24.10.0 and 22.21.0 records into softwares table")
            .WithProperty(s => s.CustomDataProcessor, async (context) =>
            {
                // Exceptions from opening the connection, reading the count or writing a row all
                // end in the catch below. They are returned as a Failure result instead of being
                // thrown to the caller.
                try
                {
                    // The connection is opened only when it is not already open, so an open
                    // connection from the context is reused as is. Nothing in this lambda closes
                    // it.
                    var connection = context.DatabaseConnection;
                    if (connection.State != ConnectionState.Open)
                        connection.Open();

                    // Data to check/insert: (Version, FilePath, URL, FileSize)
                    var softwareData = new[]
                    {
                        ("24.10.0", "arm64/node/24.10.0.tar.xz", "https://update.packages.example/packages/arm64/node/24.10.0.tar.xz", 2050329),
                        ("22.21.0", "arm64/node/22.21.0.tar.xz", "https://update.packages.example/packages/arm64/node/22.21.0.tar.xz", 2050445),
                        ("24.10.0", "x86_64/node/24.10.0.tar.xz", "https://update.packages.example/packages/x86_64/node/24.10.0.tar.xz", 2050538),
                        ("22.21.0", "x86_64/node/22.21.0.tar.xz", "https://update.packages.example/packages/x86_64/node/22.21.0.tar.xz", 2080500),
                        ("1.1.4", "x86_64/ngrok/1.1.4.tar.xz", "https://update.packages.example/packages/x86_64/ngrok/1.1.4.tar.xz", 2080600)
                    };

                    // Both counters feed the final log line and the result message. A first run on
                    // a table holding none of these rows reports 5 inserted and 0 updated.
                    int insertedCount = 0;
                    int updatedCount = 0;

                    // Each tuple is handled on its own: one count query, then exactly one of the
                    // insert or update commands.
                    foreach (var (version, filePath, url, fileSize) in softwareData)
                    {
                        // The package name is the second path segment.
                        // "arm64/node/24.10.0.tar.xz".Split('/') gives "arm64", "node",
                        // "24.10.0.tar.xz", so packageName is "node". A path without a slash would
                        // throw here and be reported through the catch.
                        var packageName = filePath.Split('/')[1];
                        // Only "node" gets a display title of "Node.js". The
                        // "x86_64/ngrok/1.1.4.tar.xz" row keeps "ngrok" as its titleName.
                        var titleName = packageName == "node" ? "Node.js" : packageName;
                        // Check if record already exists
                        bool exists = false;

                        // A row counts as present when both packageName and URL match; version is
                        // not compared. The URL carries the architecture, so the arm64 and x86_64
                        // builds of 24.10.0 are looked up as separate rows.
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
                            // The boxed type ExecuteScalar returns for COUNT(*) differs between
                            // ADO.NET providers, so Convert.ToInt32 normalises it before the
                            // comparison.
                            exists = Convert.ToInt32(countResult) > 0;
                        }

                        // Insert if not exists
                        if (!exists)
                        {
                            using (var insertCommand = connection.CreateCommand())
                            {
                                // Each column in the INSERT list pairs by position with the
                                // placeholder in the same slot of VALUES. The placeholders are
                                // then bound by name from paramValues.
                                insertCommand.CommandText = @"
                                    INSERT INTO softwares (packageName, URL, platform, packageType, version, titleName,
                                                         concurrenceMark, downloadCount, installed,
                                                         downloaded, fileSize, currentVersion, filePath, platformName)
                                    VALUES (@packageName, @url, @platform, @packageType, @version, @titleName,
                                           @concurrenceMark, @downloadCount, @installed,
                                           @downloaded, @fileSize, @currentVersion, @filePath, @platformName)";

                                // The (object) casts give the array the element type (string,
                                // object), so string and int values can sit in one array. platform
                                // is 1, installed and downloaded are 1, counters start at 0,
                                // currentVersion is an empty string, and platformName receives the
                                // same value as filePath.
                                var paramValues = new[]
                                {
                                    ("@packageName", (object)packageName),
                                    ("@url", url),
                                    ("@platform", (object)1),
                                    ("@packageType", "packages"),
                                    ("@version", version),
                                    ("@titleName", titleName),
                                    ("@concurrenceMark", 0),
                                    ("@downloadCount", 0),
                                    ("@installed", 1),
                                    ("@downloaded", 1),
                                    ("@fileSize", fileSize),
                                    ("@currentVersion", ""),
                                    ("@filePath", (object)filePath),
                                    ("@platformName", (object)filePath)
                                };

                                // One parameter is created per entry. Each name must match a
                                // placeholder in CommandText for the value to reach its column.
                                foreach (var (paramName, paramValue) in paramValues)
                                {
                                    var param = insertCommand.CreateParameter();
                                    param.ParameterName = paramName;
                                    param.Value = paramValue;
                                    insertCommand.Parameters.Add(param);
                                }

                                // The affected-row count of the insert is not checked.
                                // insertedCount rises once per executed insert.
                                insertCommand.ExecuteNonQuery();
                                context.Logger.LogInformation($"Inserted software data for Node.js {version} ({filePath})");
                                insertedCount++;
                            }
                        }
                        else
                        {
                            // Update the existing record
                            using (var updateCommand = connection.CreateCommand())
                            {
                                // The "installed = 0" filter limits the update to rows not yet
                                // marked installed. A row that is already installed yields 0
                                // affected rows, which is how a second run ends with 0 inserted
                                // and 0 updated.
                                updateCommand.CommandText = @"UPDATE softwares SET installed = 1 WHERE packageName = @packageName AND URL = @url AND installed = 0";

                                var packageNameParam = updateCommand.CreateParameter();
                                packageNameParam.ParameterName = "@packageName";
                                packageNameParam.Value = packageName;
                                updateCommand.Parameters.Add(packageNameParam);

                                var urlParam = updateCommand.CreateParameter();
                                urlParam.ParameterName = "@url";
                                urlParam.Value = url;
                                updateCommand.Parameters.Add(urlParam);

                                // updatedCount rises by one per tuple whenever at least one row
                                // changed, even if several duplicate rows matched.
                                int rowsAffected = updateCommand.ExecuteNonQuery();
                                if (rowsAffected > 0)
                                {
                                    context.Logger.LogInformation("Existing Node.js " + version + " record updated");
                                    updatedCount++;
                                }
                                else
                                {
                                    context.Logger.LogInformation("Existing Node.js " + version + " was checked, no update...");
                                }
                            }
                        }
                    }

                    context.Logger.LogInformation($"✅ Node.js version update: {insertedCount} inserted, {updatedCount} updated");
                    // All database calls above are synchronous. Task.FromResult wraps an already
                    // finished result, so the await completes at once.
                    return await Task.FromResult(MigrationStepResult.Success($"Software migration: {insertedCount} added, {updatedCount} updated"));
                }
                catch (Exception ex)
                {
                    context.Logger.LogError(ex, "❌ Failed to insert Node.js version data");
                    // The Failure carries the exception message and the exception itself; the
                    // counts gathered so far are dropped. Rows inserted for earlier tuples are not
                    // removed by this code.
                    return await Task.FromResult(MigrationStepResult.Failure("Data migration failed: " + ex.Message, ex));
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
