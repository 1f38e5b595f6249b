/*
 * Adds a name column to phpRewriteRules when it is missing, then writes one row per PhpRewriteRule
 * enum value, pairing its seed name with its integer value. This is the single data step of
 * migration 017, which moves the schema from 17 to 18. The step delegate opens the connection if
 * needed and passes it to ApplyRewriteRuleNameColumn, which is public and takes only a connection.
 * ColumnExists supplies the check that keeps the ALTER from running on a table that already has
 * the column.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;
using VelraNo.ConfigTemplate;
using VelraNo.Models;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// Rewrite Rules Name Column Migration
/// Introduced in VelraNo 1.0.703 (schema v18)
///
/// Adds a `name` column to `phpRewriteRules` and back-fills built-in rule
/// names from the seed data so existing installations keep working after
/// upgrade.
/// </summary>
public class Migration_017
{
    public static IMigration Create()
    {
        return MigrationBuilder.Create()
            .WithId("017")
            .IntroducedIn("1.0.703")
            .WithSchemaVersion(17, 18)
            .WithName("Rewrite Rules Name Column")
            .WithDescription("Adds a `name` column to phpRewriteRules for user-managed custom rewrite rules and back-fills built-in rule names from seed data")
            .WithAuthor("VelraNo Feature Team")
            .AddStep<DataMigrationStep>("update-php-rewrite-rule-schema")
                .WithName("Update rewrite rule schema")
                .WithDescription("Insert or update built-in rewrite rules and ensure the `name` column exists")
                .WithProperty(step => step.CustomDataProcessor, (Func<IMigrationContext, Task<MigrationStepResult>>)(context =>
                {
                    try
                    {
                        var connection = context.DatabaseConnection;
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }

                        // ruleCount is the sum of the counts the inserts reported and is used only
                        // for the log line and the success message.
                        int ruleCount = ApplyRewriteRuleNameColumn(connection);

                        context.Logger.LogInformation($"Rewrite rule migration completed: {ruleCount} rules inserted/updated");
                        return Task.FromResult(MigrationStepResult.Success($"Successfully updated PHP rewrite rules: {ruleCount} rules added/updated"));
                    }
                    catch (Exception ex)
                    {
                        context.Logger.LogError(ex, "Failed to update rewrite rules during migration");
                        return Task.FromResult(MigrationStepResult.Failure($"PHP rewrite rule migration failed: {ex.Message}", ex));
                    }
                }))
                .IsIdempotent()
                .SupportsRollback(false)
                .RequiresTransaction(true)
                .WithMaxRetries(2)
            .Done()
            .Build();
    }

    /// <summary>
    /// Shared implementation: adds `name` column if missing, then
    /// INSERT OR REPLACE every built-in rewrite rule from the seed data.
    /// Returns the count of rows passed through INSERT OR REPLACE.
    /// </summary>
    public static int ApplyRewriteRuleNameColumn(IDbConnection connection)
    {
        // 1. Add `name` column if missing
        if (!ColumnExists(connection, "phpRewriteRules", "name"))
        {
            // This runs only when the column is absent; the added TEXT column has no default, so
            // rows already in the table get NULL in name.
            using var alterCommand = connection.CreateCommand();
            alterCommand.CommandText = """
                ALTER TABLE phpRewriteRules ADD COLUMN name TEXT
                """;
            alterCommand.ExecuteNonQuery();
        }

        // 2. Insert or update built-in rewrite rules
        int ruleCount = 0;
        // The column step has to come first because the INSERT below names the column.
        // Enum.GetValues yields every defined member, and an enum with no members gives a count of
        // 0.
        foreach (PhpRewriteRule rule in Enum.GetValues(typeof(PhpRewriteRule)))
        {
            using var command = connection.CreateCommand();
            // In SQLite, INSERT OR REPLACE deletes any existing row that conflicts with a unique
            // or primary-key constraint and then inserts this one, instead of failing the
            // statement.
            command.CommandText = """
                INSERT OR REPLACE INTO phpRewriteRules (name, rule)
                VALUES (@name, @rule)
                """;

            var nameParam = command.CreateParameter();
            nameParam.ParameterName = "@name";
            nameParam.Value = RewriteRuleSeeds.ToRuleName(rule);
            command.Parameters.Add(nameParam);

            var ruleParam = command.CreateParameter();
            ruleParam.ParameterName = "@rule";
            // The rule column holds the enum member's integer value; for example, a member defined
            // as 3 is stored as 3.
            ruleParam.Value = (int)rule;
            command.Parameters.Add(ruleParam);

            // Adds the affected-row count the provider reports for each statement.
            ruleCount += command.ExecuteNonQuery();
        }

        return ruleCount;
    }

    private static bool ColumnExists(IDbConnection connection, string tableName, string columnName)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"""
            SELECT COUNT(*) FROM pragma_table_info('{tableName}')
            WHERE name = @columnName
            """;

        var param = command.CreateParameter();
        param.ParameterName = "@columnName";
        param.Value = columnName;
        command.Parameters.Add(param);

        // Convert.ToInt64 accepts the integer that COUNT(*) returns; any positive count means the
        // column exists.
        return Convert.ToInt64(command.ExecuteScalar()) > 0;
    }
}
