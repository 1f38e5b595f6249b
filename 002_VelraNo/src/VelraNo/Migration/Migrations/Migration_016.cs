/*
 * Seeds a fixed list of ten default PHP-FPM pool rows into the phpFPM table and sets
 * autoRestartOnChange on them, as the single data step of migration 016, which moves the schema
 * from version 16 to 17. Create builds an array of anonymous default records, then registers a
 * processor delegate that captures that array and runs later with a migration context that
 * supplies the connection and logger. For each record, the processor counts the rows matching its
 * phpVersion and instanceName pair. It inserts the record when none match and otherwise runs an
 * UPDATE on the matching rows. Errors are caught inside the delegate and returned as a failure
 * result instead of being thrown.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// PHP-FPM Instance Schema Upgrade
/// Introduced in VelraNo 1.0.374
///
/// This migration inserts missing default PHP-FPM instance rows and marks
/// existing default rows with `autoRestartOnChange`. It only fills or updates
/// known default rows and does not delete user-created instances.
/// </summary>
public class Migration_016
{
    /// <summary>
    /// The defaults array is built once per Create call and captured by the processor lambda, so
    /// every run of the step iterates the same ten records. A record's identity is the (Version,
    /// Name) pair, not Name alone: "InstanceA" appears under both PHP-82 and PHP-83, and those two
    /// records match different rows because every lookup filters on both columns.
    /// </summary>
    public static IMigration Create()
    {
        // Default PHP-FPM instances to insert when missing
        var phpFPMDefaults = new[]
        {
            // PHP 8.2
            new { Version = "PHP-82", Label = "PHP-82 InstanceA", Group = "php82", SocketFile = "unix:%/var/run/php82-fpm-instancea.sock", Name = "InstanceA", AutoStart = false, MemoryMinBytes = 3260000 },

            // PHP 8.4
            new { Version = "PHP-84", Label = "PHP-84 InstanceB", Group = "php84", SocketFile = "unix:%/var/run/php84-fpm-instanceb.sock", Name = "InstanceB", AutoStart = false, MemoryMinBytes = 4030150 },

            // PHP 8.5
            new { Version = "PHP-85", Label = "PHP-85 InstanceC", Group = "php85", SocketFile = "unix:%/var/run/php85-fpm-instancec.sock", Name = "InstanceC", AutoStart = true, MemoryMinBytes = 9083000 },

            // PHP 8.3
            new { Version = "PHP-83", Label = "PHP-83 InstanceA", Group = "php83", SocketFile = "unix:%/var/run/php83-fpm-instancea.sock", Name = "InstanceA", AutoStart = false, MemoryMinBytes = 11260000 },

            // PHP 83.x series
            new { Version = "PHP-83x", Label = "PHP-83x Swoole1", Group = "php83x", SocketFile = "unix:%/var/run/php83x-fpm-swoole1.sock", Name = "Swoole1", AutoStart = true, MemoryMinBytes = 8095000 },
            new { Version = "PHP-83x", Label = "PHP-83x Swoole2", Group = "php83x", SocketFile = "unix:%/var/run/php83x-fpm-swoole2.sock", Name = "Swoole2", AutoStart = true, MemoryMinBytes = 8096000 },
            new { Version = "PHP-83x", Label = "PHP-83x Swoole3", Group = "php83x", SocketFile = "unix:%/var/run/php83x-fpm-swoole3.sock", Name = "Swoole3", AutoStart = true, MemoryMinBytes = 8097000 },

            // Legacy Swow versions
            new { Version = "PHP-82-Swow", Label = "PHP-82-Swow Swow1", Group = "php82-swow", SocketFile = "unix:%/var/run/php82swow-fpm-swow1.sock", Name = "Swow1", AutoStart = true, MemoryMinBytes = 6122000 },
            new { Version = "PHP-82-Swow", Label = "PHP-82-Swow Swow2", Group = "php82-swow", SocketFile = "unix:%/var/run/php82swow-fpm-swow2.sock", Name = "Swow2", AutoStart = true, MemoryMinBytes = 6123000 },

            // Legacy Club PHP
            new { Version = "PHP-73CLUB", Label = "PHP-73CLUB ClubInstance", Group = "php73club", SocketFile = "unix:%/var/run/php73club-fpm-clubinstance.sock", Name = "ClubInstance", AutoStart = true, MemoryMinBytes = 7190000 }
        };

        // The builder chain sets identity and metadata, AddStep opens a step whose settings
        // continue until Done returns to the migration, and Build produces the IMigration. The
        // step is declared idempotent with a retry limit of 2; because pairs that already exist
        // take the update path, a repeat run inserts nothing for them.
        return MigrationBuilder.Create()
            .WithId("016")
            .IntroducedIn("1.0.374")
            .WithSchemaVersion(16, 17)
            .WithName("PHP-FPM Instance Schema Upgrade")
            .WithDescription("Adds missing PHP-FPM instance columns and default instances for newly supported PHP versions")
            .WithAuthor("VelraNo Feature Team")
            .AddStep<DataMigrationStep>("update-php-fpm-schema")
                .WithName("Update PHP-FPM instance schema")
                .WithDescription("Insert or update default PHP-FPM instances and reconcile AutoRestartOnChange")
                .WithProperty(step => step.CustomDataProcessor, (Func<IMigrationContext, Task<MigrationStepResult>>)(context =>
                {
                    // An exception from opening the connection or from any command ends the loop
                    // at that point; the catch logs it and returns a failure, and the counts
                    // gathered so far are not reported.
                    try
                    {
                        // The connection comes from the context and is neither closed nor disposed
                        // here.
                        var connection = context.DatabaseConnection;
                        // Open is called for any state other than Open, before any command is
                        // created.
                        if (connection.State != System.Data.ConnectionState.Open)
                        {
                            connection.Open();
                        }

                        // These counters feed only the final log line and success message; a
                        // record whose UPDATE reports zero affected rows increments neither.
                        int inserted = 0;
                        int updated = 0;


                        // Records are handled in array order, each with its own existence check
                        // followed by one insert or one update command.
                        foreach (var instance in phpFPMDefaults)
                        {
                            // Check if instance already exists
                            bool exists = false;
                            using (var command = connection.CreateCommand())
                            {
                                // COUNT(*) yields one row even when nothing matches, so an empty
                                // table gives 0 rather than no result, and 0 marks the pair as
                                // new.
                                command.CommandText = """
                                    SELECT COUNT(*) FROM phpFPM
                                    WHERE phpVersion = @phpVersion AND instanceName = @instanceName
                                    """;

                                // Values are bound as parameters rather than spliced into the SQL
                                // text, so the quotes, colons and percent signs in labels and
                                // socket paths reach the database unchanged.
                                var phpVersionParam = command.CreateParameter();
                                phpVersionParam.ParameterName = "@phpVersion";
                                phpVersionParam.Value = instance.Version;
                                command.Parameters.Add(phpVersionParam);

                                var instanceNameParam = command.CreateParameter();
                                instanceNameParam.ParameterName = "@instanceName";
                                instanceNameParam.Value = instance.Name;
                                command.Parameters.Add(instanceNameParam);

                                // Convert.ToInt32 accepts whichever integer type the provider
                                // returns for COUNT(*); any count above zero, including duplicate
                                // rows for one pair, counts as existing.
                                exists = Convert.ToInt32(command.ExecuteScalar()) > 0;
                            }

                            // Example: on an empty table, all ten records take this branch, giving
                            // inserted = 10 and updated = 0; on a second run every pair is found
                            // and the else branch runs instead.
                            if (!exists)
                            {
                                // Insert new instance
                                using (var command = connection.CreateCommand())
                                {
                                    // The column list and VALUES list must stay in the same order
                                    // with matching placeholder names; the columns that are not
                                    // fields of the record receive fixed values.
                                    command.CommandText = """
                                        INSERT INTO phpFPM
                                        (phpVersion, label, poolGroup, socketFile, listenAddress, instanceName,
                                         procRequests, reloadMode, workers, autoStart, phpInisDir,
                                         memoryMinBytes, extraEnv, autoRestartOnChange)
                                        VALUES
                                        (@phpVersion, @label, @poolGroup, @socketFile, @listenAddress, @instanceName,
                                         @procRequests, @reloadMode, @workers, @autoStart, @phpInisDir,
                                         @memoryMinBytes, @extraEnv, @autoRestartOnChange)
                                        """;

                                    // Casting the first value to object makes the tuple type
                                    // (string, object), which lets strings and ints share one
                                    // array. listenAddress reuses SocketFile, AutoStart is stored
                                    // as 1 or 0, both text settings are empty strings, workers is
                                    // 1 and the other counters are 0.
                                    var parameters = new[]
                                    {
                                        ("@phpVersion", (object)instance.Version),
                                        ("@label", instance.Label),
                                        ("@poolGroup", instance.Group),
                                        ("@socketFile", instance.SocketFile),
                                        ("@listenAddress", instance.SocketFile),
                                        ("@instanceName", instance.Name),
                                        ("@procRequests", 0),
                                        ("@reloadMode", 0),
                                        ("@workers", 1),
                                        ("@autoStart", instance.AutoStart ? 1 : 0),
                                        ("@phpInisDir", ""),
                                        ("@memoryMinBytes", instance.MemoryMinBytes),
                                        ("@extraEnv", ""),
                                        ("@autoRestartOnChange", 1) // Enable auto-restart by default
                                    };

                                    // One parameter is created per tuple under the tuple's name,
                                    // so every placeholder in the INSERT needs a matching entry in
                                    // the array above.
                                    foreach (var (name, value) in parameters)
                                    {
                                        var param = command.CreateParameter();
                                        param.ParameterName = name;
                                        param.Value = value;
                                        command.Parameters.Add(param);
                                    }

                                    // The affected-row count is ignored here; inserted rises
                                    // whenever the command completes without throwing.
                                    command.ExecuteNonQuery();
                                    context.Logger.LogInformation($"Inserted default PHP-FPM instance: {instance.Label} - {instance.SocketFile}");
                                    inserted++;
                                }
                            }
                            else
                            {
                                // Update existing instance to ensure autoRestartOnChange is set
                                using (var command = connection.CreateCommand())
                                {
                                    // The UPDATE uses the same phpVersion and instanceName filter
                                    // as the existence check, so it targets the rows that check
                                    // counted, and it writes 1 whatever the previous value was.
                                    command.CommandText = """
                                        UPDATE phpFPM
                                        SET autoRestartOnChange = 1
                                        WHERE phpVersion = @phpVersion AND instanceName = @instanceName
                                        """;

                                    var phpVersionParam = command.CreateParameter();
                                    phpVersionParam.ParameterName = "@phpVersion";
                                    phpVersionParam.Value = instance.Version;
                                    command.Parameters.Add(phpVersionParam);

                                    var instanceNameParam = command.CreateParameter();
                                    instanceNameParam.ParameterName = "@instanceName";
                                    instanceNameParam.Value = instance.Name;
                                    command.Parameters.Add(instanceNameParam);

                                    // ExecuteNonQuery returns the affected-row count as the
                                    // provider reports it; updated rises only when that count is
                                    // positive, and a count of zero leads to the skip message
                                    // below.
                                    if (command.ExecuteNonQuery() > 0)
                                    {
                                        context.Logger.LogInformation($"Updated PHP-FPM instance {instance.Label} with autoRestartOnChange");
                                        updated++;
                                    }
                                    else
                                    {
                                        context.Logger.LogInformation($"{instance.Label} already has autoRestartOnChange set, skipping");
                                    }
                                }
                            }
                        }

                        context.Logger.LogInformation($"PHP-FPM migration completed: {inserted} instances inserted, {updated} instances updated");
                        // Task.FromResult wraps the result because every database call in the
                        // delegate is synchronous while the delegate type still requires a Task.
                        return Task.FromResult(MigrationStepResult.Success($"Successfully updated PHP-FPM: {inserted} inserted, {updated} updated"));
                    }
                    catch (Exception ex)
                    {
                        context.Logger.LogError(ex, "Failed to update PHP-FPM instances during migration");
                        return Task.FromResult(MigrationStepResult.Failure($"PHP-FPM migration failed: {ex.Message}", ex));
                    }
                }))
                .IsIdempotent()
                .SupportsRollback(false)
                .RequiresTransaction(true)
                .WithMaxRetries(2)
            .Done()
            .Build();
    }
}
