/*
 * Builds the migration that moves the schema from version 0 to 1 by running two data steps against
 * the context's SQLite connection. The first step makes sure both __MigrationHistory and
 * __VelraNoMigrations exist, creating whichever is absent, and uses TableExists to scan
 * sqlite_master for each name. The second step is declared to depend on the first and adds any of
 * four expected columns missing from __MigrationHistory. Each step opens the shared connection if
 * needed, catches all exceptions and reports them as a failed MigrationStepResult instead of
 * throwing.
 */
using System;
using System.Data;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;

namespace VelraNo.Migration.Migrations
{
    /// <summary>
    /// Initial migration that ensures migration tracking tables are properly set up
    /// This is a safe migration that handles both fresh installations and upgrades
    /// </summary>
    public class Migration_000
    {
        /// <summary>
        /// Creates the initial migration
        /// </summary>
        public static IMigration Create()
        {
            // Each AddStep opens a step builder that Done closes, and Build produces the
            // IMigration; the id given to AddStep is the name that DependsOn refers to.
            return MigrationBuilder.Create()
                .WithId("Migration_000")
                .IntroducedIn("1.33.0")
                .WithSchemaVersion(0, 1) // Migrates from schema v0 to v1
                .WithName("Initial Migration System Setup")
                .WithDescription("Ensures migration tracking tables are properly configured for future migrations")
                .WithAuthor("VelraNo")
                // Step 1: Ensure metadata table exists
                .AddStep<DataMigrationStep>("EnsureMigrationsTable")
                    .WithName("Ensure Migration Tracking Infrastructure")
                    .WithDescription("Finds or creates the migration tracking table")
                    .WithProperty(step => step.CustomDataProcessor, context =>
                    {
                        // Any exception from the SQL below becomes a failure result carrying both
                        // the message and the exception, so this delegate does not throw.
                        try
                        {
                            context.Logger.LogInformation("Checking for migration tracking infrastructure...");

                            var connection = context.DatabaseConnection;
                            // The connection is opened only when it is not already open, and this
                            // step does not close it afterwards.
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            // Four cases: with both tables present nothing is created; with only
                            // __MigrationHistory an empty __VelraNoMigrations is added; with only
                            // __VelraNoMigrations a copy named __MigrationHistory is made; with
                            // neither, __VelraNoMigrations is created and then copied.
                            if (TableExists(connection, "sqlite_master", "__MigrationHistory"))
                            {
                                context.Logger.LogInformation("Found __MigrationHistory table");
                                if (!TableExists(connection, "sqlite_master", "__VelraNoMigrations"))
                                {
                                    context.Logger.LogInformation("Creating backup table __VelraNoMigrations for compatibility");
                                    using (var command = connection.CreateCommand())
                                    {
                                        // Same definition as the fresh-install branch, and the
                                        // same four columns that the second step checks for.
                                        command.CommandText = @"
                                        CREATE TABLE __VelraNoMigrations (
                                            ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                            MigrationId TEXT NOT NULL,
                                            AppliedAt TEXT NOT NULL,
                                            Description TEXT NOT NULL
                                        )";
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation("Table __VelraNoMigrations created");
                                    }
                                }

                                // Verify the data
                                using (var command = connection.CreateCommand())
                                {
                                    command.CommandText = "SELECT COUNT(*) FROM __MigrationHistory";
                                    // This only confirms the table can be queried: ExecuteNonQuery
                                    // discards the count, and a failure throws into the catch
                                    // below.
                                    command.ExecuteNonQuery();
                                }

                                context.Logger.LogInformation("Migration tracking infrastructure verified");
                            }
                            else
                            {
                                context.Logger.LogInformation("__MigrationHistory table not found");
                                // On a rerun after a fresh install, __MigrationHistory now exists,
                                // so the first branch is taken and nothing is created twice.
                                if (!TableExists(connection, "sqlite_master", "__VelraNoMigrations"))
                                {
                                    context.Logger.LogInformation("Creating __VelraNoMigrations table");
                                    using (var command = connection.CreateCommand())
                                    {
                                        command.CommandText = @"
                                        CREATE TABLE __VelraNoMigrations (
                                            ID INTEGER PRIMARY KEY AUTOINCREMENT,
                                            MigrationId TEXT NOT NULL,
                                            AppliedAt TEXT NOT NULL,
                                            Description TEXT NOT NULL
                                        )";
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation("Table __VelraNoMigrations created");
                                    }

                                    using (var command = connection.CreateCommand())
                                    {
                                        // In SQLite, CREATE TABLE AS SELECT builds a separate
                                        // table from the current column names and rows; it is not
                                        // a view, and it keeps no primary key, AUTOINCREMENT or
                                        // NOT NULL constraints.
                                        command.CommandText = "CREATE TABLE __MigrationHistory AS SELECT * FROM __VelraNoMigrations";
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation("Alias table __MigrationHistory created");
                                    }
                                }
                                else
                                {
                                    using (var command = connection.CreateCommand())
                                    {
                                        // Same copy as the fresh-install path, here taking
                                        // whatever rows __VelraNoMigrations already holds at this
                                        // moment.
                                        command.CommandText = "CREATE TABLE __MigrationHistory AS SELECT * FROM __VelraNoMigrations";
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation("Alias table __MigrationHistory created");
                                    }
                                    context.Logger.LogInformation("Migration tracking infrastructure ready (using legacy table)");
                                }
                            }

                            context.Logger.LogInformation("Migration 000 (Initial Setup) completed successfully");
                            // The processor does its work synchronously, so the result is wrapped
                            // in an already completed task.
                            return System.Threading.Tasks.Task.FromResult(MigrationStepResult.Success("Migration infrastructure ready"));
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Migration 000 failed");
                            return System.Threading.Tasks.Task.FromResult(MigrationStepResult.Failure($"Failed to ensure migration infrastructure: {ex.Message}", ex));
                        }
                    })
                    .IsIdempotent(true)
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                .Done()
                // Step 2: Ensure all entries are up to date
                .AddStep<DataMigrationStep>("EnsureMigrationsTableColumns")
                    .WithName("Ensure All Required Columns Exist")
                    .WithDescription("Verifies and adds any missing columns to the migrations table")
                    .WithProperty(step => step.CustomDataProcessor, context =>
                    {
                        try
                        {
                            context.Logger.LogInformation("Verifying migration table columns...");

                            var connection = context.DatabaseConnection;
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            // Each tuple gives a column name, the SQL type used when adding it,
                            // and a version string that is only written to the log.
                            var requiredColumns = new[]
                            {
                                ("ID", "INTEGER", "1.33.0"),
                                ("MigrationId", "TEXT", "1.33.0"),
                                ("AppliedAt", "TEXT", "1.33.0"),
                                ("Description", "TEXT", "1.33.0")
                            };

                            int addedCount = 0;

                            foreach (var (column, type, version) in requiredColumns)
                            {
                                bool exists;
                                using (var command = connection.CreateCommand())
                                {
                                    command.CommandText = "SELECT COUNT(*) FROM pragma_table_info('__MigrationHistory') WHERE name = @col";
                                    var param = command.CreateParameter();
                                    param.ParameterName = "@col";
                                    param.Value = column;
                                    command.Parameters.Add(param);

                                    exists = Convert.ToInt32(command.ExecuteScalar()) > 0;
                                }

                                if (exists)
                                {
                                    context.Logger.LogInformation($"  '{column}' already exists, skipping");
                                }
                                else
                                {
                                    using (var command = connection.CreateCommand())
                                    {
                                        // SQL identifiers cannot be passed as parameters, so the
                                        // name and type are written into the text; both come from
                                        // the fixed array above. Only the bare type is added, so a
                                        // new column carries no NOT NULL constraint.
                                        command.CommandText = $"ALTER TABLE __MigrationHistory ADD COLUMN {column} {type}";
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation($"  Added '{column}' ({version})");
                                        addedCount++;
                                    }
                                }
                            }

                            // Example: a table holding only ID and MigrationId gets AppliedAt and
                            // Description added, addedCount ends at 2, and the result reads "Added
                            // 2 missing column(s)". Both outcomes count as success and differ only
                            // in their message.
                            if (addedCount > 0)
                            {
                                context.Logger.LogInformation($"Added {addedCount} column(s) to __MigrationHistory");
                                return System.Threading.Tasks.Task.FromResult(MigrationStepResult.Success($"Added {addedCount} missing column(s)"));
                            }
                            else
                            {
                                context.Logger.LogInformation("All required columns already exist");
                                return System.Threading.Tasks.Task.FromResult(MigrationStepResult.Success("All columns verified"));
                            }
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "Failed to verify migration columns");
                            return System.Threading.Tasks.Task.FromResult(MigrationStepResult.Failure($"Column verification failed: {ex.Message}", ex));
                        }
                    })
                    .DependsOn("EnsureMigrationsTable")
                    .IsIdempotent(true)
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                .Done()
                .Build();
        }

        /// <summary>
        /// Helper method to check if a table exists
        /// </summary>
        private static bool TableExists(IDbConnection connection, string database, string tableName)
        {
            using (var command = connection.CreateCommand())
            {
                // Lists every entry of the given catalog whose type is 'table' or 'virtual'; the
                // catalog name goes into the query text, and every caller in this class passes
                // "sqlite_master".
                command.CommandText = $"SELECT type, name FROM {database} WHERE type='table' OR type='virtual'";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Column 1 is the name; the type in column 0 is selected but not compared.
                        var foundTable = reader.GetString(1);
                        // Case-insensitive comparison
                        if (foundTable.Equals(tableName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Returns at the first matching name without reading the remaining
                            // rows.
                            return true;
                        }
                    }
                    // False once the scan ends without a match, which includes a catalog with no
                    // tables.
                    return false;
                }
            }
        }
    }
}
