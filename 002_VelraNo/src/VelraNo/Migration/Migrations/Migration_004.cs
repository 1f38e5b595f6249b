/*
 * Builds the migration from schema version 4 to 5, which makes sure the validator path priority
 * mode setting exists and then passes that mode to the system path manager. The first step writes
 * SYSTEM_PRIORITY only when the stored value is null or empty, so an existing choice is kept. It
 * then reads the setting again to decide between Success and Failure. The second step names the
 * first by id as a dependency and starts the environment update on a background task without
 * waiting for it. Both processors are synchronous lambdas that wrap their result in
 * Task.FromResult.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.Migration.Migrations
{
    public class Migration_004
    {
        public static Core.IMigration Create()
        {
            return Builders.MigrationBuilder.Create()
                .WithId("init_path_priority_mode_004")
                .IntroducedIn("1.34.4")
                .WithSchemaVersion(4, 5)
                .WithName("初始化路径优先级模式设置")
                .WithDescription("检查路径优先级模式设置，如果缺失则插入 SYSTEM_PRIORITY 作为默认值")
                .WithAuthor(AppSettings.organization)
                .AddStep<Steps.DataMigrationStep>("insert-path-priority-mode")
                    .WithName("插入路径优先级模式设置")
                    .WithDescription("如果路径优先级模式设置不存在，则插入 SYSTEM_PRIORITY")
                    .WithProperty(s => s.CustomDataProcessor, (context) =>
                    {
                        try
                        {
                            context.Logger.LogInformation("开始检查路径优先级模式设置");
                            
                            // 插入默认值
                            var existingValue = Helpers.DatabaseHelper.GetSettingByKeyName(SettingKeyConstants.Validators.ValidatorPathPriorityMode);
                            // Checking before the upsert keeps reruns harmless. On a second run
                            // the value is already set, the upsert is skipped and the step still
                            // succeeds, which fits IsIdempotent(true).
                            if (string.IsNullOrEmpty(existingValue))
                                                            Helpers.DatabaseHelper.UpsertSettingByKeyName(SettingKeyConstants.Validators.ValidatorPathPriorityMode, PathPriorityMode.SYSTEM_PRIORITY.ToString());
                            
                            // 验证插入结果
                            var insertedValue = Helpers.DatabaseHelper.GetSettingByKeyName(SettingKeyConstants.Validators.ValidatorPathPriorityMode);
                            // Reading the key again confirms that a value is now stored. If the
                            // read is still null or empty, the step returns Failure.
                            if (!string.IsNullOrEmpty(insertedValue))
                            {
                                context.Logger.LogInformation($"路径优先级模式设置已确保存在，当前值: {insertedValue}");
                                return Task.FromResult(MigrationStepResult.Success($"路径优先级模式设置已初始化，当前值: {insertedValue}"));
                            }
                            else
                            {
                                context.Logger.LogError($"路径优先级模式设置验证失败，当前值: {insertedValue}");
                                return Task.FromResult(MigrationStepResult.Failure($"路径优先级模式设置验证失败，当前值: {insertedValue}"));
                            }
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "插入路径优先级模式设置失败");
                            // Unlike the Failure in Migration_003, this Failure carries only the
                            // message text and not the exception object.
                            return Task.FromResult(MigrationStepResult.Failure($"插入路径优先级模式设置失败: {ex.Message}"));
                        }
                    })
                    .IsIdempotent(true)
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<Steps.DataMigrationStep>("apply-system-path-priority")
                    .WithName("应用系统路径优先级设置")
                    .WithDescription("根据数据库中的路径优先级模式设置配置系统路径环境变量")
                    .WithProperty(s => s.CustomDataProcessor, (context) =>
                    {
                        try
                        {
                            context.Logger.LogInformation("应用系统路径优先级设置");
                            
                            // 获取当前路径优先级模式设置
                            var pathPriorityMode = Helpers.DatabaseHelper.GetPathPriorityMode();
                            context.Logger.LogInformation($"当前路径优先级模式: {pathPriorityMode}");
                            
                            // 后台异步应用路径优先级设置，避免阻塞主线程
                            _ = Task.Run(() =>
                            {
                                // The background delegate catches its own exceptions and logs them
                                // as warnings, because nothing awaits the discarded task and an
                                // error thrown there could not reach the step result.
                                try
                                {
                                    Helpers.SystemPathManager.UpdateSystemEnvironment(pathPriorityMode);
                                }
                                catch (Exception ex)
                                {
                                    context.Logger.LogWarning(ex, "后台应用系统路径优先级设置失败");
                                }
                            });
                            
                            // Success is returned as soon as the task is started, so it does not
                            // mean the environment update has finished or succeeded.
                            return Task.FromResult(MigrationStepResult.Success($"系统路径优先级设置已启动应用，模式: {pathPriorityMode}"));
                        }
                        catch (Exception ex)
                        {
                            // Even an exception while reading the mode or starting the task ends
                            // in Success with the error text, so this processor never returns
                            // Failure. The step is also marked IgnoreFailure.
                            context.Logger.LogError(ex, "应用系统路径优先级设置失败");
                            return Task.FromResult(MigrationStepResult.Success($"应用系统路径优先级设置失败但不影响启动: {ex.Message}"));
                        }
                    })
                    .DependsOn("insert-path-priority-mode")
                    .IsIdempotent(true)
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .IgnoreFailure(true) // 忽略失败，因为这是优化功能，不影响基础功能
                    .WithMaxRetries(1)
                    .Done()
                .Build();
        }
    }
}
