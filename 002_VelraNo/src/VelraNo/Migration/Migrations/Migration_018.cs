/*
 * Rebuilds the command shim for every language build recorded in phpCliVersions, as the single
 * step of migration 018, which moves the schema from 18 to 19. RegenerateLanguageShimsAsync reads
 * the installed names, looks up the binDir rows for each name, and calls a callback once per
 * (name, binDir) pair. When no callback is given, it uses a PackageInstaller that writes the CMD
 * file. The step declares that it needs no transaction, and the database is only read. Any
 * exception is turned into a failure result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;
using VelraNo.PackageManager;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// PHP Language Shim Regeneration
/// Introduced in VelraNo 1.0.703 (schema v19)
///
/// Regenerates the CMD shims in the VelraNo bin directory for every installed
/// language version so their bodies match the current package installer
/// template.
/// </summary>
public class Migration_018
{
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("018")
            .IntroducedIn("1.0.703")
            .WithSchemaVersion(18, 19)
            .WithName("PHP Language Shim Regeneration")
            .WithDescription("Regenerates php.cmd and every CMD shim under ~/VelraNo/bin/versions/ so their bodies match the current VelraNoHelper template for the active VelraNo home path")
            .WithAuthor("VelraNo Feature Team")
            .AddStep<DataMigrationStep>("regenerate-php-language-shims")
                .WithName("Regenerate PHP language shims")
                .WithDescription("Rebuild VelraNo/bin/<lang>.cmd for every installed PHP version")
                .WithProperty(step => step.CustomDataProcessor, (Func<IMigrationContext, Task<MigrationStepResult>>)(async context =>
                {
                    // Shims written before an exception stay as written, and the failure result
                    // does not say how many were regenerated.
                    try
                    {
                        int count = await RegenerateLanguageShimsAsync(context.DatabaseConnection);

                        context.Logger.LogInformation($"PHP language shim regeneration completed: {count} shims regenerated");
                        return MigrationStepResult.Success($"Regenerated {count} PHP language shim(s)");
                    }
                    catch (Exception ex)
                    {
                        context.Logger.LogError(ex, "Failed to regenerate PHP language shims during migration");
                        return MigrationStepResult.Failure($"PHP language shim regeneration failed: {ex.Message}", ex);
                    }
                }))
                .IsIdempotent()
                .SupportsRollback(false)
                .RequiresTransaction(false)
                .WithMaxRetries(2)
            .Done()
            .Build();
    }

    /// <summary>
    /// Walks `phpCliVersions` and calls `regenerate(langName, binDir)` for
    /// every installed build. When no callback is given, the package
    /// installer rewrites the CMD shim. Returns the count of entries that
    /// were iterated.
    /// </summary>
    public static async Task<int> RegenerateLanguageShimsAsync(
        IDbConnection connection,
        Func<string, string, Task>? regenerate = null)
    {
        int count = 0;
        // ??= supplies the default only when the caller passes null, so a caller can substitute a
        // callback that writes no files.
        regenerate ??= (langName, binDir) => new PackageInstaller(langName, binDir, null).AddCMDFileToBinAsync();

        // GetInstalledLanguages returns a fully read list, so its reader is disposed before
        // GetBinDir opens another reader on the same connection.
        foreach (var langName in GetInstalledLanguages(connection))
        {
            // Example: rows php82 with binDir A and php83 with binDir B give two callbacks and a
            // count of 2. Two rows both named php82 list that name twice, and each lookup returns
            // both dirs, which gives four callbacks.
            foreach (var binDir in GetBinDir(connection, langName))
            {
                await regenerate(langName, binDir);
                // count tallies callbacks that finished without throwing, not files confirmed as
                // changed.
                count++;
            }
        }

        return count;
    }

    private static List<string> GetInstalledLanguages(IDbConnection connection)
    {
        var languages = new List<string>();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT name FROM phpCliVersions";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // Null or empty names are skipped, and the rest are lowercased; that lowercased value
            // is both the lookup key in GetBinDir and the name passed to the callback.
            var name = reader["name"]?.ToString();
            if (!string.IsNullOrEmpty(name))
            {
                languages.Add(name.ToLowerInvariant());
            }
        }
        return languages;
    }

    private static List<string> GetBinDir(IDbConnection connection, string langName)
    {
        var dirs = new List<string>();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT binDir FROM phpCliVersions WHERE name = @name
            """;

        var nameParam = command.CreateParameter();
        nameParam.ParameterName = "@name";
        nameParam.Value = langName;
        command.Parameters.Add(nameParam);

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var path = reader["binDir"]?.ToString();
            // Rows with a null or empty binDir are skipped, so a language without a usable
            // directory produces no callback.
            if (!string.IsNullOrEmpty(path))
            {
                dirs.Add(path);
            }
        }
        return dirs;
    }
}
