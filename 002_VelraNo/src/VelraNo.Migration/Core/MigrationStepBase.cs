/*
 * Implements IMigrationStep with overridable defaults and leaves only Name, Type and ExecuteAsync
 * abstract. By default pre-checks and validation pass, and rollback returns a failure result.
 * ReportProgress passes progress to ProgressChanged subscribers. Dependencies are held in a
 * protected list that subclasses fill through AddDependency, and StepBuilder reaches it by
 * reflection on the field name.
 */
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移步骤抽象基类
/// </summary>
public abstract class MigrationStepBase : IMigrationStep
{
    public abstract string Name { get; }
    public abstract MigrationStepType Type { get; }

    /// <summary>
    /// Each instance gets its own GUID unless StepId is set, as StepBuilder does.
    /// </summary>
    public virtual string StepId { get; set; } = Guid.NewGuid().ToString();
    public virtual string Description { get; set; } = string.Empty;
    public virtual int Order { get; set; } = 0;
    public virtual bool IsIdempotent { get; set; } = false;
    public virtual bool SupportsRollback { get; set; } = false;
    public virtual bool RequiresTransaction { get; set; } = true;
    public virtual bool CanRunInParallel { get; set; } = false;

    /// <summary>
    /// StepBuilder.DependsOn looks this field up by its string name, so renaming it stops builder
    /// dependencies from being recorded.
    /// </summary>
    protected List<string> _dependsOn = new();
    /// <summary>
    /// AsReadOnly gives a wrapper over the live list, so later additions show through it.
    /// </summary>
    public IReadOnlyList<string> DependsOn => _dependsOn.AsReadOnly();

    public virtual int MaxRetries { get; set; } = 0;
    public virtual int RetryDelayMs { get; set; } = 1000;
    public virtual bool IgnoreFailure { get; set; } = false;

    /// <summary>
    /// 进度变更事件
    /// </summary>
    public event EventHandler<MigrationProgressEventArgs>? ProgressChanged;

    /// <summary>
    /// 执行步骤
    /// </summary>
    public abstract Task<MigrationStepResult> ExecuteAsync(IMigrationContext context);

    /// <summary>
    /// 检查步骤是否可以执行
    /// </summary>
    public virtual Task<bool> CanExecuteAsync(IMigrationContext context)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// 回滚步骤
    /// </summary>
    public virtual Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
    {
        // Returns a failure result with a null second argument, in line with SupportsRollback
        // defaulting to false.
        return Task.FromResult(MigrationStepResult.Failure(
            "This step does not support rollback.",
            null));
    }

    /// <summary>
    /// 验证步骤执行结果
    /// </summary>
    public virtual Task<bool> ValidateAsync(IMigrationContext context)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// 报告进度
    /// </summary>
    protected virtual void ReportProgress(double percentage, string? message = null)
    {
        // With no subscribers this does nothing; handlers run synchronously on the calling thread,
        // and the percentage is passed through without clamping.
        ProgressChanged?.Invoke(this, new MigrationProgressEventArgs
        {
            ProgressPercentage = percentage,
            Message = message
        });
    }

    /// <summary>
    /// 添加依赖
    /// </summary>
    protected void AddDependency(string stepId)
    {
        // Duplicate ids are ignored, so each id appears at most once.
        if (!_dependsOn.Contains(stepId))
        {
            _dependsOn.Add(stepId);
        }
    }

    /// <summary>
    /// 批量添加依赖
    /// </summary>
    protected void AddDependencies(IEnumerable<string> stepIds)
    {
        foreach (var stepId in stepIds)
        {
            AddDependency(stepId);
        }
    }
}
