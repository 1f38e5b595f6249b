/*
 * Runs a set of registered migrations against a context. Callers register IMigration instances
 * with unique ids, then ExecuteAsync takes every registered migration in MigrationId order, tries
 * to make a full backup, and runs each migration's pre-check, ordered steps and post-validation. A
 * step may be skipped, run in a transaction, retried when it throws, and validated. Any failure
 * that is not ignored throws a MigrationException, which ExecuteAsync turns into a failure result
 * after trying to restore the backup. Progress goes to the context's Progress reporter, if it has
 * one, before the run and before each step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Migration.Exceptions;
using VelraNo.Migration.Models;
using VelraNo.Utils;

namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移执行引擎，负责编排和执行版本迁移
/// </summary>
public class MigrationEngine
{
    /// <summary>
    /// Registration order does not matter, because GetMigrationsToRun sorts this list by
    /// MigrationId before anything runs.
    /// </summary>
    private readonly List<IMigration> _migrations;

    public MigrationEngine()
    {
        _migrations = new List<IMigration>();
    }

    /// <summary>
    /// 注册迁移
    /// </summary>
    /// <param name="migration">迁移实例</param>
    public void RegisterMigration(IMigration migration)
    {
        if (migration == null)
            throw new ArgumentNullException(nameof(migration));

        // Duplicate check is a linear scan over the list; a repeated id throws and leaves the list
        // unchanged.
        if (_migrations.Any(m => m.MigrationId == migration.MigrationId))
        {
            throw new InvalidOperationException($"Migration '{migration.MigrationId}' is already registered.");
        }

        _migrations.Add(migration);
        DebugLog.Log($"[Migration] Registered: {migration.Name} ({migration.MigrationId})", "MigrationEngine");
    }

    /// <summary>
    /// 批量注册迁移
    /// </summary>
    /// <param name="migrations">迁移列表</param>
    public void RegisterMigrations(IEnumerable<IMigration> migrations)
    {
        if (migrations == null)
            throw new ArgumentNullException(nameof(migrations));

        // Items are registered one at a time, so if a later item is null or a duplicate, the
        // earlier items in the sequence stay registered.
        foreach (var migration in migrations)
        {
            RegisterMigration(migration);
        }
    }

    /// <summary>
    /// 执行迁移
    /// </summary>
    /// <param name="context">迁移上下文</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>迁移结果</returns>
    public async Task<MigrationResult> ExecuteAsync(IMigrationContext context, CancellationToken cancellationToken = default)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));

        var stopwatch = Stopwatch.StartNew();
        var executedMigrations = new List<string>();
        // Stays null when backup creation throws; in that case neither failure branch below
        // attempts a restore.
        string? backupFilePath = null;

        try
        {
            DebugLog.Log($"[Migration] Starting migration from {context.CurrentVersion} to {context.TargetVersion}", "MigrationEngine");
            var migrationsToRun = GetMigrationsToRun(context.CurrentVersion, context.TargetVersion);

            if (migrationsToRun.Count == 0)
            {
                DebugLog.Log("[Migration] No migrations to execute", "MigrationEngine");
                // Returns before any backup is made, so this result carries no backup path and an
                // empty id list.
                return MigrationResult.Success(TimeSpan.Zero, Array.Empty<string>(), null);
            }

            DebugLog.Log($"[Migration] Found {migrationsToRun.Count} migration(s) to execute", "MigrationEngine");
            // Initial report shows 0 of N migrations done, no current migration or step, and a
            // percentage of 0.
            ReportProgress(context, 0, migrationsToRun.Count, 0, 0, null, null);

            // 创建备份点
            try
            {
                DebugLog.Log("[Migration] Creating backup before migration...", "MigrationEngine");
                backupFilePath = await context.CreateBackupAsync(BackupType.Full, "Before migration");
                DebugLog.Log($"[Migration] Backup created at: {backupFilePath}", "MigrationEngine");
            }
            catch (Exception ex)
            {
                // A backup failure is only logged, so the migrations still run but have no restore
                // point.
                DebugLog.Log($"[Migration] Warning: Failed to create backup: {ex.Message}", "MigrationEngine");
                // 继续执行，但记录警告
            }

            // 执行所有迁移
            int completedCount = 0;
            foreach (var migration in migrationsToRun)
            {
                // This check sits outside the inner try, so a cancellation seen here goes straight
                // to the OperationCanceledException branch below.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    await ExecuteMigrationAsync(migration, context, completedCount, migrationsToRun.Count, cancellationToken);
                    // Only migrations that fully complete are recorded, in run order; the list is
                    // returned only on success.
                    executedMigrations.Add(migration.MigrationId);
                    completedCount++;
                    DebugLog.Log($"[Migration] Completed: {migration.Name} ({completedCount}/{migrationsToRun.Count})", "MigrationEngine");
                }
                catch (Exception ex)
                {
                    // Any exception from the migration is wrapped here into a new
                    // MigrationException carrying this migration's id. That includes a
                    // MigrationException thrown inside it and a cancellation raised during its
                    // steps. Wrapped exceptions reach the general catch below, not the
                    // cancellation branch.
                    DebugLog.Log($"[Migration] Failed: {migration.Name} - {ex.Message}", "MigrationEngine");
                    throw new MigrationException($"Migration '{migration.Name}' failed.", ex)
                    {
                        MigrationId = migration.MigrationId
                    };
                }
            }

            stopwatch.Stop();
            DebugLog.Log($"[Migration] All migrations completed successfully in {stopwatch.Elapsed}", "MigrationEngine");

            return MigrationResult.Success(stopwatch.Elapsed, executedMigrations.ToArray(), backupFilePath);
        }
        catch (OperationCanceledException)
        {
            DebugLog.Log("[Migration] Migration was cancelled", "MigrationEngine");
            stopwatch.Stop();

            // 尝试回滚
            if (!string.IsNullOrEmpty(backupFilePath))
            {
                // A restore is attempted on cancellation as well; the failure result then carries
                // no exception object.
                await RestoreFromBackupAsync(context, backupFilePath);
            }

            return MigrationResult.Failure("Migration was cancelled.", stopwatch.Elapsed, null);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[Migration] Migration failed: {ex.Message}", "MigrationEngine");
            stopwatch.Stop();

            // 尝试自动回滚
            if (!string.IsNullOrEmpty(backupFilePath))
            {
                await RestoreFromBackupAsync(context, backupFilePath);
            }

            // For a step error this is the wrapper's message, such as "Migration 'X' failed."; the
            // step's own error stays reachable through ex.
            return MigrationResult.Failure(ex.Message, stopwatch.Elapsed, ex);
        }
    }

    /// <summary>
    /// 执行单个迁移
    /// </summary>
    private async Task ExecuteMigrationAsync(
        IMigration migration,
        IMigrationContext context,
        int completedMigrations,
        int totalMigrations,
        CancellationToken cancellationToken)
    {
        DebugLog.Log($"[Migration] Executing migration: {migration.Name}", "MigrationEngine");

        // 预检查
        var precheckResult = await migration.PreCheckAsync(context);
        // A failed pre-check throws before any step runs, so no step of this migration has touched
        // the context.
        if (!precheckResult.CanExecute)
        {
            throw new MigrationException($"Pre-check failed: {precheckResult.Reason}")
            {
                MigrationId = migration.MigrationId
            };
        }

        // 获取所有步骤并按顺序执行
        var steps = migration.Steps.OrderBy(s => s.Order).ToList();
        // Counts only steps that passed validation. For three steps with the second skipped, the
        // reported CompletedSteps before each step is 0, 1, 1.
        int completedSteps = 0;

        // Steps run in ascending Order; OrderBy is stable, so steps with equal Order keep their
        // declared sequence.
        foreach (var step in steps)
        {
            cancellationToken.ThrowIfCancellationRequested();

            DebugLog.Log($"[Migration] Executing step: {step.Name} (StepId: {step.StepId})", "MigrationEngine");
            // Progress is reported before the skip check, so a step that is then skipped still
            // shows briefly as the current step.
            ReportProgress(context, completedMigrations, totalMigrations, completedSteps, steps.Count, migration.Name, step.Name);

            // 检查步骤是否可以执行
            if (!await step.CanExecuteAsync(context))
            {
                DebugLog.Log($"[Migration] Step skipped (CanExecuteAsync returned false): {step.Name}", "MigrationEngine");
                // A skipped step bypasses both execution and ValidateAsync.
                continue;
            }

            // 执行步骤（带重试）
            var stepResult = await ExecuteStepWithRetryAsync(step, context, cancellationToken);

            if (!stepResult.IsSuccess)
            {
                // An ignored failure still goes through ValidateAsync below, so a step with
                // IgnoreFailure set can still abort the migration if its validation returns false.
                if (step.IgnoreFailure)
                {
                    DebugLog.Log($"[Migration] Step failed but IgnoreFailure is true: {step.Name} - {stepResult.ErrorMessage}", "MigrationEngine");
                }
                else
                {
                    throw new MigrationException($"Step '{step.Name}' failed: {stepResult.ErrorMessage}")
                    {
                        MigrationId = migration.MigrationId
                    };
                }
            }

            // 验证步骤
            var validationResult = await step.ValidateAsync(context);
            if (!validationResult)
            {
                throw new MigrationException($"Step validation failed: {step.Name}")
                {
                    MigrationId = migration.MigrationId
                };
            }

            completedSteps++;
        }

        // 后置验证
        var postValidationResult = await migration.PostValidateAsync(context);
        if (!postValidationResult.IsValid)
        {
            // All post-validation errors are joined into one comma-separated message.
            var errors = string.Join(", ", postValidationResult.Errors);
            throw new MigrationException($"Post-validation failed: {errors}")
            {
                MigrationId = migration.MigrationId
            };
        }
    }

    /// <summary>
    /// 执行步骤（带重试）
    /// </summary>
    private async Task<MigrationStepResult> ExecuteStepWithRetryAsync(
        IMigrationStep step,
        IMigrationContext context,
        CancellationToken cancellationToken)
    {
        int attempt = 0;
        Exception? lastException = null;

        // The attempt count starts at 0, so MaxRetries = 2 gives up to three tries (attempts 0, 1,
        // 2), with RetryDelayMs waited before the second and third. Only thrown exceptions are
        // retried; a step that returns a failure result is handed back at once. If MaxRetries is
        // negative the loop never runs, and a failure result with no exception is returned.
        while (attempt <= step.MaxRetries)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                if (attempt > 0)
                {
                    DebugLog.Log($"[Migration] Retrying step: {step.Name} (Retry {attempt})", "MigrationEngine.Retry");
                    await Task.Delay(step.RetryDelayMs, cancellationToken);
                }

                // 执行步骤
                if (step.RequiresTransaction)
                {
                    // The step runs through the context's ExecuteInTransactionAsync wrapper; an
                    // exception from it is retried like any other.
                    return await context.ExecuteInTransactionAsync(async () => await step.ExecuteAsync(context));
                }
                else
                {
                    return await step.ExecuteAsync(context);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including one thrown by Task.Delay, is rethrown rather than
                // counted as a failed attempt.
                throw;
            }
            catch (Exception ex)
            {
                lastException = ex;
                DebugLog.Log($"[Migration] Step execution failed: {step.Name} (Attempt {attempt + 1}/{step.MaxRetries + 1}): {ex.Message}", "MigrationEngine.Retry");
                attempt++;
            }
        }

        // 所有重试都失败
        return MigrationStepResult.Failure(
            $"Step failed after {step.MaxRetries + 1} attempts: {lastException?.Message}",
            lastException
        );
    }

    /// <summary>
    /// 获取需要执行的迁移（按顺序排序）
    /// </summary>
    private List<IMigration> GetMigrationsToRun(Version currentVersion, Version targetVersion)
    {
        DebugLog.Log("[Migration] GetMigrationsToRun - Filtering and sorting migrations", "MigrationEngine");

        // Every registered migration is returned, ordered by MigrationId using that type's default
        // ordering; no filtering is applied here.
        var migrations = _migrations
            .OrderBy(m => m.MigrationId)
            .ToList();

        DebugLog.Log($"[Migration] Total {migrations.Count} migrations to run (all registered migrations)", "MigrationEngine");

        return migrations;
    }

    /// <summary>
    /// 从备份恢复
    /// </summary>
    private async Task RestoreFromBackupAsync(IMigrationContext context, string backupFilePath)
    {
        try
        {
            DebugLog.Log($"[Migration] Restoring from backup: {backupFilePath}", "MigrationEngine");
            await context.RestoreBackupAsync(backupFilePath);
            DebugLog.Log("[Migration] Restore completed", "MigrationEngine");
        }
        catch (Exception ex)
        {
            // Restore errors are only logged, so the failure result does not show whether the
            // rollback succeeded.
            DebugLog.Log($"[Migration] Warning: Restore failed: {ex.Message}", "MigrationEngine");
        }
    }

    /// <summary>
    /// 报告进度
    /// </summary>
    private void ReportProgress(
        IMigrationContext context,
        int completedMigrations,
        int totalMigrations,
        int completedSteps,
        int totalSteps,
        string? currentMigration,
        string? currentStep)
    {
        // With no reporter on the context, nothing is built or sent.
        if (context.Progress != null)
        {
            // PercentComplete counts whole migrations only: with 1 of 4 done it is 25 whatever the
            // step counts are, and a zero total gives 0 instead of dividing by zero.
            var progress = new MigrationProgress
            {
                TotalMigrations = totalMigrations,
                CompletedMigrations = completedMigrations,
                TotalSteps = totalSteps,
                CompletedSteps = completedSteps,
                CurrentMigration = currentMigration,
                CurrentStep = currentStep,
                PercentComplete = totalMigrations > 0 ? completedMigrations * 100d / totalMigrations : 0d
            };
            context.Progress.Report(progress);
        }
    }

    /// <summary>
    /// 获取已注册的迁移列表
    /// </summary>
    public IReadOnlyList<IMigration> GetRegisteredMigrations()
    {
        // AsReadOnly wraps the live list rather than copying it, so migrations registered later
        // also appear through the returned view.
        return _migrations.AsReadOnly();
    }
}
