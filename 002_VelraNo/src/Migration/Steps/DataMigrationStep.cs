using System.Data;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Steps;

/// <summary>
/// Database-level migration step for complex data migrations.
/// Handles data transformation, batch processing, and custom migration logic.
/// </summary>
public class DataMigrationStep : MigrationStepBase
{
    private readonly string _name = "Data";
    private string _sqlScript = string.Empty;
    private Dictionary<string, object?> _parameters = new();
    private int _batchSize = 1000;
    private int _commandTimeout = 60;
    private Func<IMigrationContext, Task<MigrationStepResult>>? _customDataProcessor;
    private Action<int, int>? _progressCallback;

    public override string Name => _name;
    public override MigrationStepType Type => MigrationStepType.Database;

    /// <summary>
    /// Gets or sets the SQL script for data migration.
    /// </summary>
    public string SqlScript
    {
        get => _sqlScript;
        set => _sqlScript = value;
    }

    /// <summary>
    /// Gets or sets the parameters for the SQL script.
    /// </summary>
    public Dictionary<string, object?> Parameters
    {
        get => _parameters;
        set => _parameters = value;
    }

    /// <summary>
    /// Gets or sets the batch size for processing large datasets.
    /// </summary>
    public int BatchSize
    {
        get => _batchSize;
        set => _batchSize = value;
    }

    /// <summary>
    /// Gets or sets the command timeout in seconds.
    /// </summary>
    public int CommandTimeout
    {
        get => _commandTimeout;
        set => _commandTimeout = value;
    }

    /// <summary>
    /// Gets or sets a custom data processor function.
    /// </summary>
    public Func<IMigrationContext, Task<MigrationStepResult>>? CustomDataProcessor
    {
        get => _customDataProcessor;
        set => _customDataProcessor = value;
    }

    /// <summary>
    /// Gets or sets a progress callback for batch processing.
    /// </summary>
    public Action<int, int>? ProgressCallback
    {
        get => _progressCallback;
        set => _progressCallback = value;
    }

    public override async Task<MigrationStepResult> ExecuteAsync(IMigrationContext context)
    {
        // Use custom data processor if provided
        if (_customDataProcessor != null)
        {
            ReportProgress(0, "Running custom data processor...");

            // A custom processor takes precedence, so SqlScript, Parameters and CommandTimeout are
            // ignored. Its result is returned unchanged, and its exceptions are not caught here.
            var result = await _customDataProcessor(context);

            return result;
        }

        // Use SQL script
        if (string.IsNullOrWhiteSpace(_sqlScript))
        {
            return MigrationStepResult.Failure("No SQL script or custom processor specified for data migration");
        }

        try
        {
            ReportProgress(0, "Preparing data migration...");

            using var command = context.DatabaseConnection.CreateCommand();
            command.CommandText = _sqlScript;
            command.CommandTimeout = _commandTimeout;

            // Apply transaction if available
            if (context.CurrentTransaction != null)
            {
                // The command is enlisted in the migration's transaction so it commits or rolls
                // back with the other steps.
                command.Transaction = context.CurrentTransaction;
            }

            // Add parameters
            foreach (var param in _parameters)
            {
                var dbParam = command.CreateParameter();
                // Keys are prefixed with "@" unless they already start with it, so "id" and "@id"
                // produce the same parameter name.
                dbParam.ParameterName = param.Key.StartsWith("@") ? param.Key : $"@{param.Key}";
                // A null value is sent as DBNull.Value, because ADO.NET treats a null parameter
                // Value as not supplied rather than as SQL NULL.
                dbParam.Value = param.Value ?? DBNull.Value;
                command.Parameters.Add(dbParam);
            }

            ReportProgress(30, "Executing data migration...");
            context.Logger.LogDebug($"Data migration SQL: {_sqlScript}");

            // Execute the command
            var rowsAffected = await Task.Run(() => command.ExecuteNonQuery());

            ReportProgress(100, $"Migrated {rowsAffected} rows");
            context.Logger.LogInformation($"Data migration completed, affected rows: {rowsAffected}");

            return MigrationStepResult.Success($"Data migration completed, {rowsAffected} rows processed");
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, "Data migration failed");
            return MigrationStepResult.Failure($"Data migration failed: {ex.Message}", ex);
        }
    }

    public override Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
    {
        // Data migrations typically cannot be easily rolled back without a specific rollback script
        context.Logger.LogWarning("Data migration rollback is not supported. Consider creating a separate rollback migration step.");

        // Rollback always fails, so callers must supply a separate step to undo the data changes.
        return Task.FromResult(MigrationStepResult.Failure("Data migration rollback is not supported"));
    }

    /// <summary>
    /// Executes SQL in batches for large data migrations.
    /// </summary>
    protected async Task<int> ProcessInBatchesAsync(IMigrationContext context, string selectSql,
        Func<IDataReader, Task> processor)
    {
        var totalProcessed = 0;

        using var command = context.DatabaseConnection.CreateCommand();
        command.CommandText = selectSql;
        command.CommandTimeout = _commandTimeout;

        if (context.CurrentTransaction != null)
        {
            command.Transaction = context.CurrentTransaction;
        }

        using var reader = await Task.Run(() => command.ExecuteReader());

        var batchCount = 0;
        while (await Task.Run(() => reader.Read()))
        {
            await processor(reader);

            totalProcessed++;
            batchCount++;

            // Progress is reported only after each full batch. With 2500 rows and a batch size of
            // 1000, it is reported at 1000 and 2000, and the last 500 rows are not reported. A
            // batch size of zero or less reports after every row.
            if (batchCount >= _batchSize)
            {
                _progressCallback?.Invoke(totalProcessed, batchCount);
                // The total row count is not known ahead of time, so the percentage stays fixed at
                // 50.
                ReportProgress(50, $"Processed {totalProcessed} rows...");

                batchCount = 0;
            }
        }

        return totalProcessed;
    }
}
