/*
 * Runs one database migration step from configured SQL text. Execution runs SqlScript, rollback
 * runs RollbackSqlScript, and validation runs ValidationSqlScript as a scalar query. Each path
 * builds a command on the context's connection, joins the context's current transaction when there
 * is one, applies CommandTimeout and binds every entry of Parameters. Exceptions are caught and
 * returned as failure results, or as false from validation, instead of being thrown to the caller.
 */
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Steps;

/// <summary>
/// Database schema migration step - Implements database table structure changes and version upgrades
/// </summary>
public class DatabaseSchemaMigrationStep : MigrationStepBase
{
    /// <summary>
    /// Step name
    /// </summary>
    public override string Name => nameof(DatabaseSchemaMigrationStep);

    /// <summary>
    /// Step type
    /// </summary>
    public override MigrationStepType Type => MigrationStepType.Database;

    /// <summary>
    /// SQL script to execute
    /// </summary>
    public string SqlScript { get; set; } = string.Empty;

    /// <summary>
    /// Parameter dictionary used to execute the SQL script
    /// </summary>
    public Dictionary<string, object> Parameters { get; set; } = new();

    /// <summary>
    /// SQL script for rollback operations (optional)
    /// </summary>
    public string? RollbackSqlScript { get; set; }

    /// <summary>
    /// SQL validation script to verify migration success (optional)
    /// </summary>
    public string? ValidationSqlScript { get; set; }

    /// <summary>
    /// Command timeout in seconds
    /// </summary>
    public int CommandTimeout { get; set; } = 30;

    /// <summary>
    /// Execute database migration
    /// </summary>
    public override async Task<MigrationStepResult> ExecuteAsync(IMigrationContext context)
    {
        // Whitespace-only text counts as empty, so no command is created and a failure result is
        // returned without touching the database.
        if (string.IsNullOrWhiteSpace(SqlScript))
        {
            return MigrationStepResult.Failure("SQL script is empty");
        }

        try
        {
            // Progress is reported at 0, 30 and 100 percent, before binding, before execution and
            // after completion.
            ReportProgress(0, "Preparing to execute migration script");
        
            // The using declaration disposes only the command when the try block ends; the
            // connection belongs to the context and stays open.
            using var command = context.DatabaseConnection.CreateCommand();
            command.CommandText = SqlScript;
            command.CommandTimeout = CommandTimeout;
            
            // ADO.NET providers such as SqlClient throw when a command runs on a connection with a
            // pending local transaction without being enlisted in it. Enlisting also lets this
            // step commit or roll back together with the rest of that transaction.
            if (context.CurrentTransaction != null)
            {
                command.Transaction = context.CurrentTransaction;
            }

            // Add parameters
            foreach (var param in Parameters)
            {
                var dbParam = command.CreateParameter();
                // Names get an "@" prefix when they lack one, so the key "Version" binds as
                // "@Version" and "@Version" is kept as it is.
                dbParam.ParameterName = param.Key.StartsWith("@") ? param.Key : "@" + param.Key;
                // A null dictionary value is sent as DBNull.Value, which ADO.NET providers use to
                // pass SQL NULL.
                dbParam.Value = param.Value ?? DBNull.Value;
                command.Parameters.Add(dbParam);
            }

            ReportProgress(30, "Executing database migration script");
            // The whole script text is written to the log at Debug level.
            context.Logger.LogDebug($"Executing SQL: {SqlScript}");

            // Synchronously execute SQL
            var rowsAffected = await Task.Run(() => command.ExecuteNonQuery());

            // The count is whatever ExecuteNonQuery returned, and many providers return -1 for DDL
            // statements, so the message can read "affected -1 rows".
            ReportProgress(100, $"Database migration execution completed, affected {rowsAffected} rows");
            context.Logger.LogInformation($"SQL execution completed, affected {rowsAffected} rows");

            return MigrationStepResult.Success($"Database migration executed successfully, affected {rowsAffected} rows");
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, "Failed to execute database migration");
            // The original exception travels in the result along with its message.
            return MigrationStepResult.Failure($"Database migration execution failed: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Rollback database migration
    /// </summary>
    public override async Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
    {
        // A step without rollback SQL reports a failed rollback rather than succeeding silently.
        if (string.IsNullOrWhiteSpace(RollbackSqlScript))
        {
            return MigrationStepResult.Failure("Rollback SQL script is empty");
        }

        try
        {
            context.Logger.LogInformation("Starting to rollback database migration");
        
            using var command = context.DatabaseConnection.CreateCommand();
            command.CommandText = RollbackSqlScript;
            command.CommandTimeout = CommandTimeout;
            
            if (context.CurrentTransaction != null)
            {
                command.Transaction = context.CurrentTransaction;
            }

            // Add parameters
            foreach (var param in Parameters)
            {
                var dbParam = command.CreateParameter();
                dbParam.ParameterName = param.Key.StartsWith("@") ? param.Key : "@" + param.Key;
                dbParam.Value = param.Value ?? DBNull.Value;
                command.Parameters.Add(dbParam);
            }

            // Rollback binds the same Parameters dictionary as execution, so both scripts see the
            // same parameter names.
            var rowsAffected = await Task.Run(() => command.ExecuteNonQuery());

            context.Logger.LogInformation($"Rollback execution completed, affected {rowsAffected} rows");

            return MigrationStepResult.Success($"Database rollback executed successfully, affected {rowsAffected} rows");
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, "Failed to rollback database migration");
            return MigrationStepResult.Failure($"Database rollback execution failed: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Validate database migration execution status
    /// </summary>
    public override async Task<bool> ValidateAsync(IMigrationContext context)
    {
        // If no validation script is set, delegate to the base implementation
        if (string.IsNullOrWhiteSpace(ValidationSqlScript))
        {
            return await base.ValidateAsync(context);
        }

        try
        {
            context.Logger.LogDebug("Validating database migration execution status");
        
            using var command = context.DatabaseConnection.CreateCommand();
            command.CommandText = ValidationSqlScript;
            command.CommandTimeout = CommandTimeout;
            
            if (context.CurrentTransaction != null)
            {
                command.Transaction = context.CurrentTransaction;
            }

            // Add parameters
            foreach (var param in Parameters)
            {
                var dbParam = command.CreateParameter();
                dbParam.ParameterName = param.Key.StartsWith("@") ? param.Key : "@" + param.Key;
                dbParam.Value = param.Value ?? DBNull.Value;
                command.Parameters.Add(dbParam);
            }

            // ExecuteScalar yields the first column of the first row. Only bool true, int or long
            // exactly 1, and the strings "1" or "true" in any case count as passed. So COUNT(*)
            // returning 2, a decimal 1, no rows (null) or a NULL cell (DBNull) all give false.
            var result = await Task.Run(() => command.ExecuteScalar());
        
            // Determine validation result based on the return value of the validation script
            var isValid = result switch
            {
                bool boolResult => boolResult,
                int intResult => intResult == 1,
                long longResult => longResult == 1L,
                string stringResult => stringResult == "1" || stringResult.Equals("true", StringComparison.OrdinalIgnoreCase),
                _ => false
            };

            if (isValid)
            {
                context.Logger.LogDebug("Database migration validation passed");
            }
            else
            {
                context.Logger.LogWarning("Database migration validation failed");
            }

            return isValid;
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, "Failed to validate database migration");
            // A query error returns false just like a failed check, so the two differ only in the
            // logged error.
            return false;
        }
    }
}
