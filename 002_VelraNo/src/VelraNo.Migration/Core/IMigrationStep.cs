using VelraNo.Migration.Models;

namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移步骤接口。StepBuilder 通过反射给实现类的可写属性赋值，所以这里只声明 getter。
/// </summary>
public interface IMigrationStep
{
    string StepId { get; }
    string Name { get; }
    string Description { get; }
    MigrationStepType Type { get; }
    int Order { get; }
    bool IsIdempotent { get; }
    bool SupportsRollback { get; }
    bool RequiresTransaction { get; }
    bool CanRunInParallel { get; }
    int MaxRetries { get; }
    int RetryDelayMs { get; }
    bool IgnoreFailure { get; }

    /// <summary>执行步骤</summary>
    Task<MigrationStepResult> ExecuteAsync(IMigrationContext context);

    /// <summary>检查步骤是否可以执行</summary>
    Task<bool> CanExecuteAsync(IMigrationContext context);

    /// <summary>回滚步骤</summary>
    Task<MigrationStepResult> RollbackAsync(IMigrationContext context);

    /// <summary>验证步骤执行结果</summary>
    Task<bool> ValidateAsync(IMigrationContext context);
}
