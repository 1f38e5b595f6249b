/*
 * Two data steps, schema version 7 to 8, recreate the primary_server and fallback_server settings
 * rows when they are absent. They insert the values 'nodejs' and 'nodejs-old' respectively. Each
 * step counts rows by name only and returns success without writing when at least one exists.
 * Otherwise it inserts a single row with updated_at set to now. The fallback step is declared as
 * depending on the primary step. Neither step changes the value of an existing row.
 */
using System;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Migration_007: Restore missing dual-servers settings
/// A missing primary_server or fallback_server row makes the panel report
/// "Fallback server not found" at bootstrap. Each step inserts its row only
/// when it is absent.
/// </summary>
public class Migration_007
{
    /// <summary>
    /// Each call builds a fresh migration; the step ids here are the keys that DependsOn uses.
    /// </summary>
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("20260105181000_repair_dual_servers_nodejs_old_ghost")
            .IntroducedIn("1.34.4.2601")
            .WithSchemaVersion(7, 8)
            .WithName("Repair dual servers nodejs-old ghost")
            .WithDescription("Repair nodejs-old ghost left behind by 1.34.2 settings not converted to nodejs")
            .WithAuthor("VelraNo Development Team")
            .AddStep<DataMigrationStep>("ensure_primary_server_setting")
            .WithName("Repair dual servers primary server")
            .WithDescription("Insert primary_server 'nodejs' when the row is missing")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try
                {
                    ctx.Logger.LogInformation("Checking primary_server setting...");
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    using (var countCommand = connection.CreateCommand())
                    {
                        // The value is not examined. A primary_server row holding 'node' or any
                        // other value counts as present and is left untouched.
                        countCommand.CommandText = @"
                            SELECT COUNT(*) FROM settings
                            WHERE name = 'primary_server'";
                        // Returning from inside the using block still disposes the command before
                        // the result reaches the caller.
                        if (Convert.ToInt32(countCommand.ExecuteScalar()) > 0)
                        {
                            ctx.Logger.LogInformation("primary_server setting exists, skipping");
                            return MigrationStepResult.Success("primary_server setting already present");
                        }
                    }

                    ctx.Logger.LogInformation("primary_server setting missing, inserting default...");
                    using (var insertCommand = connection.CreateCommand())
                    {
                        // Only name, value and updated_at are supplied. Any other column of
                        // settings must accept a default or null, or the insert throws and the
                        // catch returns a failure.
                        insertCommand.CommandText = @"
                            INSERT INTO settings (name, value, updated_at)
                            VALUES ('primary_server', 'nodejs', datetime('now'))";
                        // Exactly one row is added. The count check above is what keeps a rerun
                        // from adding a second primary_server row.
                        insertCommand.ExecuteNonQuery();
                    }

                    ctx.Logger.LogInformation("primary_server setting inserted");
                    return MigrationStepResult.Success("primary_server setting restored");
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "primary_server setting repair failed");
                    return MigrationStepResult.Failure($"primary_server setting repair failed: {ex.Message}", ex);
                }
            })
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(true)
            .WithMaxRetries(2)
            .Done()
            .AddStep<DataMigrationStep>("ensure_fallback_server_setting")
            .WithName("Repair dual servers ghost")
            .WithDescription("Insert fallback_server 'nodejs-old' when the row is missing")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try
                {
                    ctx.Logger.LogInformation("Starting dual servers nodejs-old ghost repair...");
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    using (var countCommand = connection.CreateCommand())
                    {
                        // As with the primary step, any fallback_server row, whatever its value,
                        // counts as present; only a count of zero leads to the insert.
                        countCommand.CommandText = @"
                            SELECT COUNT(*) FROM settings
                            WHERE name = 'fallback_server'";
                        // A count above zero means the row exists, so this branch skips the insert
                        // even though its log line mentions a ghost.
                        if (Convert.ToInt32(countCommand.ExecuteScalar()) > 0)
                        {
                            ctx.Logger.LogInformation("No 1.34.2 nodejs-old ghost found, skipping migration");
                            return MigrationStepResult.Success("No dual servers ghost found, no repair needed");
                        }
                    }

                    ctx.Logger.LogInformation("Found 1.34.2 nodejs-old ghost, repairing...");
                    using (var insertCommand = connection.CreateCommand())
                    {
                        // 'nodejs-old' is the same fallback value that Migration_006's second step
                        // writes, so a restored row matches a repaired one.
                        insertCommand.CommandText = @"
                            INSERT INTO settings (name, value, updated_at)
                            VALUES ('fallback_server', 'nodejs-old', datetime('now'))";
                        insertCommand.ExecuteNonQuery();
                    }

                    ctx.Logger.LogInformation("fallback_server setting inserted");
                    return MigrationStepResult.Success("Dual servers ghost repair completed");
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "Dual servers nodejs-old ghost repair failed");
                    return MigrationStepResult.Failure($"Dual servers ghost repair failed: {ex.Message}", ex);
                }
            })
            .DependsOn("ensure_primary_server_setting")
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(true)
            .WithMaxRetries(2)
            .Done()
            .Build();
    }
}
