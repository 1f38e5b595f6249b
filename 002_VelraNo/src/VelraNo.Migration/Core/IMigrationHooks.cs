namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移生命周期钩子（默认实现见 MigrationHooksBase）。
/// </summary>
public interface IMigrationHooks
{
    Task OnBeforeAllMigrationsAsync(IMigrationContext context);
    Task OnAfterAllMigrationsAsync(IMigrationContext context, bool success);
    Task OnBeforeMigrationAsync(IMigration migration, IMigrationContext context);
    Task OnAfterMigrationAsync(IMigration migration, IMigrationContext context, bool success);
    Task OnBeforeStepAsync(IMigrationStep step, IMigrationContext context);
    Task OnAfterStepAsync(IMigrationStep step, IMigrationContext context, bool success);
    Task OnErrorAsync(Exception exception, IMigrationContext context);
    Task OnBeforeRollbackAsync(IMigrationContext context);
    Task OnAfterRollbackAsync(IMigrationContext context, bool success);
}
