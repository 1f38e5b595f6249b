/*
 * A one-step data migration, schema version 8 to 9, repeats Migration_006's primary_server repair
 * and reduces fallback_server to a single row. It then rewrites a remaining 'nodejs' fallback
 * value to 'nodejs-old'. Nothing returns early: the primary update runs only when the inconsistent
 * pair is present, but the delete and the fallback update always run. The order matters because
 * the delete keeps the lowest-id fallback row, and normalization then acts on the row that
 * survived.
 */
using System;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Migration_008: Re-run the dual-servers naming repair and de-duplicate
/// fallback_server rows in settings, keeping only the oldest one (lowest id).
/// </summary>
public class Migration_008
{
    /// <summary>
    /// Each call builds a fresh migration holding the single dedupe step.
    /// </summary>
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("20260105182000_dedupe_fallback_server")
            .IntroducedIn("1.34.4.2601")
            .WithSchemaVersion(8, 9)
            .WithName("Dedupe fallback_server rows")
            .WithDescription("Remove duplicate fallback_server rows in settings table")
            .WithAuthor("VelraNo Development Team")
            .AddStep<DataMigrationStep>("dedupe_fallback_server")
            .WithName("De-duplicate fallback_server")
            .WithDescription("Keep oldest row per name, delete duplicates")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try
                {
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    ctx.Logger.LogInformation("Starting dual servers primary/fallback rename repair...");

                    int affectedRows = 0;
                    using (var countCommand = connection.CreateCommand())
                    {
                        // This count runs before the delete, so it sees every fallback row.
                        // Example: fallback id 4 'nodejs-old', fallback id 9 'nodejs' and primary
                        // 'node' give 1. The primary is then updated even though id 9 is about to
                        // be deleted.
                        countCommand.CommandText = @"
                            SELECT COUNT(*) FROM settings
                            WHERE name = 'primary_server' AND value = 'node'
                              AND EXISTS(SELECT 1 FROM settings WHERE name = 'fallback_server' AND value = 'nodejs')";
                        affectedRows = Convert.ToInt32(countCommand.ExecuteScalar());
                    }

                    if (affectedRows > 0)
                    {
                        ctx.Logger.LogInformation($"Found {affectedRows} inconsistent dual-servers row(s), repairing...");
                        using (var updateCommand = connection.CreateCommand())
                        {
                            // As in Migration_006, the EXISTS test is not repeated; every primary
                            // 'node' row is rewritten.
                            updateCommand.CommandText = @"
                                UPDATE settings SET value = 'nodejs', updated_at = datetime('now')
                                WHERE name = 'primary_server' AND value = 'node'";
                            int primaryResult = updateCommand.ExecuteNonQuery();
                            ctx.Logger.LogInformation($"Updated primary_server: {primaryResult} rows");
                        }
                    }
                    else
                    {
                        ctx.Logger.LogInformation("No inconsistent primary_server rows found");
                    }

                    ctx.Logger.LogInformation("Removing duplicate fallback_server rows...");
                    using (var deleteCommand = connection.CreateCommand())
                    {
                        // MIN(id) picks the oldest fallback row, and every other fallback row is
                        // deleted. Example: ids 3, 7 and 12 leave only 3. With zero or one
                        // fallback row, nothing is removed.
                        deleteCommand.CommandText = @"
                            DELETE FROM settings
                            WHERE name = 'fallback_server' AND id NOT IN
                                (SELECT MIN(id) FROM settings WHERE name = 'fallback_server')";
                        deleteCommand.ExecuteNonQuery();
                        ctx.Logger.LogInformation("Duplicate fallback_server rows removed");
                    }

                    ctx.Logger.LogInformation("Normalizing fallback_server to nodejs-old...");
                    using (var updateCommand = connection.CreateCommand())
                    {
                        // After the delete at most one fallback row remains. It changes only if
                        // its value is 'nodejs'; any other value is left as it is.
                        updateCommand.CommandText = @"
                            UPDATE settings SET value = 'nodejs-old', updated_at = datetime('now')
                            WHERE name = 'fallback_server' AND value = 'nodejs'";
                        updateCommand.ExecuteNonQuery();
                    }
                    ctx.Logger.LogInformation("fallback_server normalized");

                    string message;
                    // The count can never be negative, so this branch means the primary repair did
                    // not run; deletions and normalization do not affect which message is chosen.
                    if (affectedRows <= 0)
                    {
                        message = "Dedupe migration completed";
                    }
                    else
                    {
                        message = $"Dual servers naming repair completed, updated {affectedRows} row(s) and removed duplicates";
                    }
                    return MigrationStepResult.Success(message);
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "Fallback_server dedupe migration failed");
                    return MigrationStepResult.Failure($"Dedupe migration failed: {ex.Message}", ex);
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
