/*
 * Builds a three-step test migration for a SQLite database with a fluent builder. The first step
 * creates a config table and index, the second inserts three seed rows, and the third runs a
 * custom processor that rewrites those rows. DependsOn fixes the order as create, then insert,
 * then process. Each step requests a transaction, and the processor attaches its command to the
 * context's current transaction when one exists.
 */
using System;
using System.Threading.Tasks;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Steps;
using VelraNo.Migration.Models;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Migrations;

/// <summary>
/// 简单测试迁移 - 验证迁移系统功能
/// </summary>
public class Migration_Test_Simple
{
    /// <summary>
    /// 创建简单测试迁移
    /// </summary>
    /// <returns>迁移实例</returns>
    public static IMigration Create()
    {
        // Each AddStep opens a step chain that Done closes, and Build turns the whole chain into
        // the returned IMigration. The timestamp parameter is read from DateTime.UtcNow when
        // Create is called, not when the step runs. The validation query counts sqlite_master rows
        // with this table's name, so it returns 1 once the table exists.
        return MigrationBuilder.Create()
            .WithId("test_simple_001")
            .WithName("简单测试迁移")
            .WithDescription("验证迁移系统的基本功能")
            .WithAuthor("VelraNo System")
            .IntroducedIn(VelraNoMigrationConstants.CURRENT_VERSION)
            
            // 第一步：创建测试配置表
            .AddStep<DatabaseSchemaMigrationStep>("create_test_config_table")
                .WithName("创建测试配置表")
                .WithDescription("创建用于测试的配置表")
                .WithProperty(s => s.SqlScript, @"
CREATE TABLE IF NOT EXISTS test_migration_config (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    config_key VARCHAR(100) UNIQUE NOT NULL,
    config_value TEXT,
    created_at DATETIME DEFAULT CURRENT_TIMESTAMP,
    updated_at DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE INDEX IF NOT EXISTS idx_test_config_key ON test_migration_config(config_key);
")
                .WithProperty(s => s.ValidationSqlScript, @"
SELECT COUNT(*) 
FROM sqlite_master 
WHERE type = 'table' AND name = 'test_migration_config'
")
                .WithProperty(s => s.RollbackSqlScript, @"
DROP TABLE IF EXISTS test_migration_config;
")
                .IsIdempotent(true)
                .SupportsRollback(true)
                .RequiresTransaction(true)
                .Done()
            
            // 第二步：插入测试数据
            .AddStep<DataMigrationStep>("insert_test_data")
                .WithName("插入测试数据")
                .WithDescription("插入必要的测试配置数据")
                .WithProperty(s => s.SqlScript, @"
INSERT OR REPLACE INTO test_migration_config (config_key, config_value, updated_at)
VALUES
    ('migration_test_mode', 'enabled', CURRENT_TIMESTAMP),
    ('test_value_1', 'initial_value', CURRENT_TIMESTAMP),
    ('last_updated', '', CURRENT_TIMESTAMP);
")
                .WithProperty(s => s.Parameters, new()
                {
                    ["test_mode"] = "enabled",
                    ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                })
                .DependsOn("create_test_config_table")
                .IsIdempotent(false)
                .RequiresTransaction(true)
                .WithMaxRetries(2)
                .Done()
            
            // 第三步：自定义数据处理逻辑
            .AddStep<DataMigrationStep>("process_test_data")
                .WithName("处理测试数据")
                .WithDescription("演示自定义数据处理逻辑")
                .WithProperty(s => s.CustomDataProcessor, async (context) => 
                {
                    // Any exception from the command is caught below and returned as a failed step
                    // result, so it does not propagate to the caller.
                    try
                    {
                        // 简单的自定义处理逻辑
                        using var command = context.DatabaseConnection.CreateCommand();
                        
                        // 更新最后更新时间
                        command.CommandText = @"
                            UPDATE test_migration_config 
                            SET config_value = CASE 
                                WHEN config_key = 'last_updated' THEN CURRENT_TIMESTAMP
                                WHEN config_key = 'test_value_1' THEN config_value || '_processed'
                                ELSE config_value 
                            END,
                            updated_at = CURRENT_TIMESTAMP
                        ";
                        
                        // 如果需要，可以绑定到当前事务
                        if (context.CurrentTransaction != null)
                        {
                            // Without this assignment the command is not tied to the step's open
                            // transaction, so the update would not be part of the transaction this
                            // step requires.
                            command.Transaction = context.CurrentTransaction;
                        }
                        
                        // ExecuteNonQuery is synchronous, so Task.Run moves it onto the thread
                        // pool, and the boxed count is converted back to int. The UPDATE has no
                        // WHERE clause, so it touches every row: after the three seeded rows,
                        // rowsAffected is 3.
                        var rowsAffected = Convert.ToInt32(await Task.Run(() => (object)command.ExecuteNonQuery()));
                        
                        context.Logger.LogInformation($"测试数据处理完成，影响行数: {rowsAffected}");
                        
                        // Zero affected rows, for example on an empty table, counts as failure. A
                        // count of 3 yields the message "成功处理 3 条测试数据".
                        return rowsAffected > 0 
                            ? MigrationStepResult.Success($"成功处理 {rowsAffected} 条测试数据")
                            : MigrationStepResult.Failure("测试数据处理失败");
                    }
                    catch (Exception ex)
                    {
                        context.Logger.LogError(ex, "测试数据处理时发生异常");
                        var errorMessage = "数据处理异常: " + ex.Message;
                        // The exception is passed along with the prefixed message, so callers
                        // receive both the text and the original exception.
                        return MigrationStepResult.Failure(errorMessage, ex);
                    }
                })
                .DependsOn("insert_test_data")
                .RequiresTransaction(true)
                .Done()
            
            .Build();
    }
}
