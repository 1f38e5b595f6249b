/*
 * Two data steps, schema version 6 to 7, move the dual-servers pair from primary 'node' with
 * fallback 'nodejs' to primary 'nodejs' with fallback 'nodejs-old'. The first step updates
 * primary_server only when that inconsistent pair is present. The second step is declared as
 * depending on the first. It rewrites a fallback_server value of 'nodejs' to 'nodejs-old' unless
 * some fallback row already holds 'nodejs-old'. Both steps share the context's connection, open it
 * when it is closed, and turn exceptions into failure results.
 */
using System;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Migration_006: Complete the fallback-server rename from nodejs-old to nodejs
///
/// This migration restores the dual-servers settings to a matched pair:
///   primary_server='node'     -> 'nodejs'
///   fallback_server='nodejs'  -> 'nodejs-old'
/// </summary>
public class Migration_006
{
    /// <summary>
    /// Each call builds a fresh migration; the step ids given to AddStep are the names DependsOn
    /// refers to.
    /// </summary>
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("20260105180000_repair_dual_servers_nodejs_naming")
            .IntroducedIn("1.34.4.2601")
            .WithSchemaVersion(6, 7)
            .WithName("Repair dual servers node to nodejs naming")
            .WithDescription("Complete the fallback-server rename: node to nodejs in the primary slot, nodejs to nodejs-old in the fallback slot")
            .WithAuthor("VelraNo Development Team")
            .AddStep<DataMigrationStep>("repair_primary_server_naming")
            .WithName("Update primary server to nodejs")
            .WithDescription("primary_server 'node' becomes 'nodejs'")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try
                {
                    ctx.Logger.LogInformation("Starting dual servers primary/fallback rename repair...");
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    // Only repair the inconsistent pair:
                    // primary_server already became 'node' while fallback_server stayed 'nodejs'.
                    int affectedRows = 0;
                    // The EXISTS subquery is not tied to the outer row, so the result is the
                    // number of primary 'node' rows whenever at least one fallback 'nodejs' row
                    // exists, and 0 otherwise. Example: primary 'node' with fallback 'nodejs'
                    // gives 1; primary 'node' with fallback 'nodejs-old' gives 0, and the step is
                    // skipped.
                    using (var countCommand = connection.CreateCommand())
                    {
                        countCommand.CommandText = @"
                            SELECT COUNT(*) FROM settings
                            WHERE name = 'primary_server' AND value = 'node'
                              AND EXISTS(SELECT 1 FROM settings WHERE name = 'fallback_server' AND value = 'nodejs')";
                        affectedRows = Convert.ToInt32(countCommand.ExecuteScalar());
                    }

                    if (affectedRows == 0)
                    {
                        ctx.Logger.LogInformation("No inconsistent dual-servers rows found, skipping migration");
                        return MigrationStepResult.Success("No dual servers naming repair needed");
                    }

                    ctx.Logger.LogInformation($"Found {affectedRows} inconsistent dual-servers row(s), repairing...");

                    using (var updateCommand = connection.CreateCommand())
                    {
                        // The UPDATE drops the EXISTS condition. It is reached only after the
                        // count showed that a fallback 'nodejs' row existed at that moment.
                        updateCommand.CommandText = @"
                            UPDATE settings SET value = 'nodejs', updated_at = datetime('now')
                            WHERE name = 'primary_server' AND value = 'node'";
                        int primaryResult = updateCommand.ExecuteNonQuery();
                        ctx.Logger.LogInformation($"Updated primary_server: {primaryResult} rows");
                    }

                    // The message reports the count from the SELECT; primaryResult above is only
                    // logged.
                    return MigrationStepResult.Success($"Dual servers naming repair completed, updated {affectedRows} row(s)");
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "Dual servers naming repair migration failed");
                    return MigrationStepResult.Failure($"Dual servers naming repair migration failed: {ex.Message}", ex);
                }
            })
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(true)
            .WithMaxRetries(2)
            .Done()
            .AddStep<DataMigrationStep>("repair_fallback_server_naming")
            .WithName("Update fallback server to nodejs-old")
            .WithDescription("fallback_server 'nodejs' becomes 'nodejs-old'")
            .WithProperty(s => s.CustomDataProcessor, async ctx =>
            {
                try
                {
                    ctx.Logger.LogInformation("Checking fallback_server naming...");
                    var connection = ctx.DatabaseConnection;
                    if (connection.State != System.Data.ConnectionState.Open)
                    {
                        connection.Open();
                    }

                    bool alreadyRepaired = false;
                    using (var checkCommand = connection.CreateCommand())
                    {
                        // The check is on the value 'nodejs-old' alone. If one fallback row holds
                        // 'nodejs-old' and another holds 'nodejs', the whole step is skipped and
                        // the 'nodejs' row stays as it is.
                        checkCommand.CommandText = @"
                            SELECT COUNT(*) FROM settings
                            WHERE name = 'fallback_server' AND value = 'nodejs-old'";
                        alreadyRepaired = Convert.ToInt32(checkCommand.ExecuteScalar()) > 0;
                    }

                    if (alreadyRepaired)
                    {
                        ctx.Logger.LogInformation("fallback_server already uses nodejs-old, skipping");
                        return MigrationStepResult.Success("fallback_server naming already up to date");
                    }

                    ctx.Logger.LogInformation("Updating fallback_server from nodejs to nodejs-old...");
                    using (var updateCommand = connection.CreateCommand())
                    {
                        // This runs whatever the first step found. With no fallback 'nodejs' row
                        // it updates nothing and still returns success.
                        updateCommand.CommandText = @"
                            UPDATE settings SET value = 'nodejs-old', updated_at = datetime('now')
                            WHERE name = 'fallback_server' AND value = 'nodejs'";
                        // The affected-row count is discarded, so the result does not show whether
                        // any row actually changed.
                        updateCommand.ExecuteNonQuery();
                    }

                    ctx.Logger.LogInformation("fallback_server naming updated");
                    return MigrationStepResult.Success("fallback_server naming repair completed");
                }
                catch (Exception ex)
                {
                    ctx.Logger.LogError(ex, "fallback_server naming repair failed");
                    return MigrationStepResult.Failure($"fallback_server naming repair failed: {ex.Message}", ex);
                }
            })
            .DependsOn("repair_primary_server_naming")
            .IsIdempotent(true)
            .SupportsRollback(false)
            .RequiresTransaction(true)
            .WithMaxRetries(2)
            .Done()
            .Build();
    }
}
