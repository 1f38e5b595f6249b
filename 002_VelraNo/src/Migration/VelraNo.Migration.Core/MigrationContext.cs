using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Core;

/// <summary>
/// Provides context and shared services for migration execution.
/// Manages database connections, transactions, logging, and backup operations.
/// Implements IDisposable to ensure proper cleanup of resources.
/// </summary>
public class MigrationContext : IMigrationContext, IDisposable
{
    // Internal state backing fields
    private IDbTransaction? _currentTransaction;
    /// <summary>
    /// This counts the active ExecuteInTransactionAsync calls that share the one transaction. Zero
    /// means no transaction is open.
    /// </summary>
    private int _transactionNestingLevel = 0;
    private bool _disposed = false;

    // Constructor for dependency injection
    public MigrationContext(
        Version currentVersion,
        Version targetVersion,
        IDbConnection connection,
        IConfiguration configuration,
        ILogger logger,
        IServiceProvider serviceProvider,
        IBackupManager backupManager,
        CancellationToken cancellationToken = default,
        IProgress<MigrationProgress>? progress = null)
    {
        // Every service is required. Only the cancellation token and the progress reporter are
        // optional.
        CurrentVersion = currentVersion ?? throw new ArgumentNullException(nameof(currentVersion));
        TargetVersion = targetVersion ?? throw new ArgumentNullException(nameof(targetVersion));
        DatabaseConnection = connection ?? throw new ArgumentNullException(nameof(connection));
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        BackupManager = backupManager ?? throw new ArgumentNullException(nameof(backupManager));
        CancellationToken = cancellationToken;
        Progress = progress;
        // The context owns this dictionary. Dispose disposes any IDisposable values in it and then
        // clears it.
        SharedState = new Dictionary<string, object>();
    }

    /// <summary>
    /// Gets the current database schema version before migration.
    /// </summary>
    public Version CurrentVersion { get; }

    /// <summary>
    /// Gets the target database schema version after migration.
    /// </summary>
    public Version TargetVersion { get; }

    /// <summary>
    /// Gets the database connection for executing SQL commands.
    /// </summary>
    public IDbConnection DatabaseConnection { get; }

    /// <summary>
    /// Gets the current transaction if one is active, otherwise null.
    /// </summary>
    public IDbTransaction? CurrentTransaction => _currentTransaction;

    /// <summary>
    /// Gets the configuration for accessing application settings.
    /// </summary>
    public IConfiguration Configuration { get; }

    /// <summary>
    /// Gets the logger for diagnostic and progress messages.
    /// </summary>
    public ILogger Logger { get; }

    /// <summary>
    /// Gets the service provider for accessing application services.
    /// </summary>
    public IServiceProvider ServiceProvider { get; }

    /// <summary>
    /// Gets a dictionary for sharing state between migration steps.
    /// </summary>
    public Dictionary<string, object> SharedState { get; }

    /// <summary>
    /// Gets the cancellation token to observe for cancellation requests.
    /// </summary>
    public CancellationToken CancellationToken { get; }

    /// <summary>
    /// Gets the backup manager for creating and restoring backups.
    /// </summary>
    public IBackupManager BackupManager { get; }

    /// <summary>
    /// Gets the progress reporter for reporting migration progress.
    /// </summary>
    public IProgress<MigrationProgress>? Progress { get; }

    /// <summary>
    /// Executes an action within a transaction with support for nested execution.
    /// </summary>
    /// <typeparam name="T">Result type of the action.</typeparam>
    /// <param name="action">Asynchronous function to execute within the transaction.</param>
    /// <returns>The result of the action.</returns>
    public async Task<T> ExecuteInTransactionAsync<T>(Func<Task<T>> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // If transaction is already active (nested call)
        if (_currentTransaction != null)
        {
            // A nested call reuses the outer transaction and never commits or rolls back itself.
            // Its exception reaches the outermost call, which rolls back the whole transaction.
            _transactionNestingLevel++;
            Logger.LogDebug("Entering nested transaction level {Level}", _transactionNestingLevel);

            try
            {
                return await action();
            }
            finally
            {
                // This runs in finally so the level is restored even when the nested action
                // throws.
                _transactionNestingLevel--;
            }
        }

        // Create new transaction
        if (DatabaseConnection.State != ConnectionState.Open)
        {
            // The connection is opened only when needed and is never closed here. The caller keeps
            // ownership of it.
            DatabaseConnection.Open();
        }

        _currentTransaction = DatabaseConnection.BeginTransaction();
        _transactionNestingLevel = 1;

        try
        {
            Logger.LogDebug("Beginning new database transaction");
            T result = await action();

            // Commit transaction
            _currentTransaction.Commit();
            Logger.LogDebug("Transaction committed successfully");

            return result;
        }
        catch (Exception ex)
        {
            // A rollback failure is only logged, so the rethrow below still reports the action's
            // original exception.
            try
            {
                // Attempt rollback
                _currentTransaction?.Rollback();
                Logger.LogWarning(ex, "Transaction rolled back due to error");
            }
            catch (Exception rollbackEx)
            {
                Logger.LogError(rollbackEx, "Error during transaction rollback");
            }

            throw;
        }
        finally
        {
            // This reset runs after both commit and rollback, so the next call starts a fresh
            // transaction at level 1.
            _currentTransaction?.Dispose();
            _currentTransaction = null;
            _transactionNestingLevel = 0;
        }
    }

    /// <summary>
    /// Creates a backup of the specified type.
    /// </summary>
    /// <param name="type">Type of backup to create (Database, FileSystem, Configuration, or Full).</param>
    /// <param name="name">Descriptive name for the backup.</param>
    /// <returns>The unique identifier of the created backup.</returns>
    public async Task<string> CreateBackupAsync(BackupType type, string name)
    {
        Logger.LogInformation("Creating {BackupType} backup named '{BackupName}'", type, name);

        try
        {
            string backupId;

            // The name is used only in log messages and is never passed to the backup manager.
            switch (type)
            {
                case BackupType.Database:
                    backupId = await BackupManager.CreateDatabaseBackupAsync();
                    break;

                case BackupType.FileSystem:
                    // FileSystem backup would need file paths specified
                    throw new ArgumentException("FileSystem backup requires file paths. Use BackupManager.CreateFileSystemBackupAsync() directly.", nameof(type));

                case BackupType.Configuration:
                    backupId = await BackupManager.CreateConfigurationBackupAsync();
                    break;

                case BackupType.Full:
                    backupId = await BackupManager.CreateFullBackupAsync();
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown backup type");
            }

            Logger.LogInformation("Backup created successfully with ID: {BackupId}", backupId);
            return backupId;
        }
        catch (Exception ex)
        {
            // This also logs and rethrows the argument exceptions for FileSystem and for undefined
            // enum values.
            Logger.LogError(ex, "Failed to create {BackupType} backup named '{BackupName}'", type, name);
            throw;
        }
    }

    /// <summary>
    /// Restores a backup by its unique identifier.
    /// </summary>
    /// <param name="backupId">The unique identifier of the backup to restore.</param>
    /// <returns>A task representing the asynchronous restore operation.</returns>
    public async Task RestoreBackupAsync(string backupId)
    {
        // Null, empty and whitespace IDs are rejected before anything is logged or restored.
        if (string.IsNullOrWhiteSpace(backupId))
        {
            throw new ArgumentException("Backup ID cannot be null or whitespace.", nameof(backupId));
        }

        Logger.LogInformation("Restoring backup with ID: {BackupId}", backupId);

        try
        {
            await BackupManager.RestoreBackupAsync(backupId);
            Logger.LogInformation("Backup restored successfully: {BackupId}", backupId);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to restore backup: {BackupId}", backupId);
            throw;
        }
    }

    /// <summary>
    /// Disposes the migration context and cleans up all resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Protected virtual dispose method for derived class support.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing.
        if (_disposed) return;

        // Managed cleanup runs only on explicit disposal. From the finalizer the transaction,
        // logger and shared objects may already be finalized, so that path only sets the flag. The
        // database connection is never disposed here.
        if (disposing)
        {
            // Ensure any active transaction is rolled back
            if (_currentTransaction != null)
            {
                // This is reached only if disposal happens while ExecuteInTransactionAsync is
                // still running, because that method clears the field in its finally.
                try
                {
                    _currentTransaction.Rollback();
                    Logger.LogWarning("Active transaction was rolled back during disposal");
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Error rolling back transaction during disposal");
                }
                finally
                {
                    _currentTransaction.Dispose();
                    _currentTransaction = null;
                }
            }

            // Clean up shared state if it contains disposable items
            foreach (var value in SharedState.Values)
            {
                if (value is IDisposable disposable)
                {
                    // Each item is disposed independently, so one failure is logged and the
                    // remaining items are still disposed.
                    try
                    {
                        disposable.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Error disposing shared state item of type {Type}", value.GetType().Name);
                    }
                }
            }
            SharedState.Clear();
        }

        // The flag is set on both paths, so a later explicit Dispose after finalization does
        // nothing.
        _disposed = true;
    }

    /// <summary>
    /// Finalizer to ensure cleanup even if Dispose is not called.
    /// </summary>
    ~MigrationContext()
    {
        Dispose(false);
    }
}
