/*
 * Registers a one-step data migration, schema version 5 to 6, that rewrites settings rows named
 * primary_server or fallback_server whose value is exactly 'nodejs-old' to 'nodejs'. The step
 * opens the context's shared connection if needed and counts the matching rows. It returns success
 * without writing when the count is zero; otherwise it runs one UPDATE with the same filter that
 * also stamps updated_at. Any exception is logged and returned as a failure result instead of
 * being rethrown.
 */
using System;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Migration_005: Sync dual servers mode that still reference nodejs-old
/// This migration handles the dual servers panel primary_server and fallback_server keys
/// </summary>
public class Migration_005
{
    /// <summary>
    /// Each call builds a new migration object: metadata first, then one AddStep…Done block per
    /// step, then Build.
    /// </summary>
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("20260105173000_sync_dual_servers_nodejs_old")
            .IntroducedIn("1.34.4.2601")
            .WithSchemaVersion(5, 6)
            .WithName("Sync dual servers node to nodejs")
            .WithDescription("Migrate dual servers panel primary and fallback server nodejs-old references")
            .WithAuthor("VelraNo Development Team")
            .AddStep<DataMigrationStep>("update_dual_servers_nodejs_old")
            .WithName("Sync dual servers node to nodejs")
            .WithDescription("Update primary_server and fallback_server from nodejs-old to nodejs")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try{
                    ctx.Logger.LogInformation("Starting dual servers nodejs-old to nodejs sync migration...");
                    // The connection belongs to the context and is never disposed here. It is
                    // opened only when its state is not Open, so a connection the runner already
                    // opened is reused as it is.
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    // Check if there are any rows with nodejs-old in dual servers settings
                    int affectedRows = 0;

                    using (var countCommand = connection.CreateCommand())
                    {
                        // This filter is identical to the UPDATE's, so the count is the number of
                        // rows the update will touch, provided nothing changes the table between
                        // the two statements.
                        countCommand.CommandText = @"SELECT COUNT(*) FROM settings
                            WHERE name IN ('primary_server', 'fallback_server') AND value = 'nodejs-old'";
                        // COUNT(*) comes back boxed as the provider's integer type;
                        // Convert.ToInt32 turns it into an int whatever that type is.
                        affectedRows = Convert.ToInt32(countCommand.ExecuteScalar());
                    }

                    // Once the update has run, no row matches value = 'nodejs-old' any more, so a
                    // rerun or retry lands here and writes nothing.
                    if (affectedRows == 0)
                    {
                        ctx.Logger.LogInformation("No dual servers nodejs-old references found, skipping migration");
                        return MigrationStepResult.Success("No dual servers nodejs-old references found, no migration needed");
                    }

                    ctx.Logger.LogInformation($"Found {affectedRows} dual servers setting(s) with nodejs-old references, migrating...");

                    // Update primary_server and fallback_server
                    using (var updateCommand = connection.CreateCommand())
                    {
                        // datetime('now') is SQLite's current UTC timestamp. Only the two named
                        // keys are touched; other settings holding 'nodejs-old' stay unchanged.
                        updateCommand.CommandText = @"UPDATE settings
                            SET value = 'nodejs', updated_at = datetime('now')
                            WHERE name IN ('primary_server', 'fallback_server') AND value = 'nodejs-old'";
                        // updatedRows is only logged; the result message reports the count from
                        // the SELECT.
                        int updatedRows = updateCommand.ExecuteNonQuery();
                        ctx.Logger.LogInformation($"Updated dual servers settings from nodejs-old: {updatedRows} rows");
                    }

                    return MigrationStepResult.Success($"Dual servers migration completed, updated {affectedRows} setting(s)");
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "Dual servers sync migration failed");
                    // The exception is passed along with the message, so the caller receives both
                    // the text and the original error.
                    return MigrationStepResult.Failure($"Dual servers sync migration failed: {ex.Message}", ex);
                }
            })
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(false)
            .WithMaxRetries(2)
            .Done()
            .Build();
    }
}
