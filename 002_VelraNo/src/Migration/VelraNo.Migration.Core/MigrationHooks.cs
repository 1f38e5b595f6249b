using System;
using System.Threading.Tasks;

namespace VelraNo.Migration.Core;

/// <summary>
/// Provides default no-op implementations for IMigrationHooks interface methods.
/// Inherit from this class and override only the methods you need.
/// </summary>
public abstract class MigrationHooksBase : IMigrationHooks
{
    /// <summary>
    /// Called before all migrations start execution
    /// </summary>
    public virtual Task OnBeforeAllMigrationsAsync(IMigrationContext context)
    {
        // Every default returns an already-completed task. Awaiting an unoverridden hook therefore
        // finishes synchronously with no effect.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called after all migrations complete execution
    /// </summary>
    public virtual Task OnAfterAllMigrationsAsync(IMigrationContext context, bool success)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called before a migration starts execution
    /// </summary>
    public virtual Task OnBeforeMigrationAsync(IMigration migration, IMigrationContext context)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called after a migration completes execution
    /// </summary>
    public virtual Task OnAfterMigrationAsync(IMigration migration, IMigrationContext context, bool success)
    {
        // This runs whether the migration succeeded or failed. The success flag tells the two
        // cases apart.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called before a step starts execution
    /// </summary>
    public virtual Task OnBeforeStepAsync(IMigrationStep step, IMigrationContext context)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called after a step completes execution
    /// </summary>
    public virtual Task OnAfterStepAsync(IMigrationStep step, IMigrationContext context, bool success)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called when an error occurs during migration execution
    /// </summary>
    public virtual Task OnErrorAsync(Exception exception, IMigrationContext context)
    {
        // The default ignores the exception and neither handles nor rethrows it. What happens to
        // the error afterwards is decided by the caller, not by this hook.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called before rollback operation starts
    /// </summary>
    public virtual Task OnBeforeRollbackAsync(IMigrationContext context)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called after rollback operation completes
    /// </summary>
    public virtual Task OnAfterRollbackAsync(IMigrationContext context, bool success)
    {
        return Task.CompletedTask;
    }
}
