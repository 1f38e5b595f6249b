/*
 * Example migrations and a runner built on the VelraNo migration framework. Three static factories
 * use the fluent MigrationBuilder to declare migrations as ordered, named steps. Each step sets
 * its typed properties through WithProperty and lists the step ids it needs through DependsOn.
 * ExecuteMigrationExample builds a BackupManager and a MigrationContext from the caller's
 * connection, configuration and logger. It registers two of the factory migrations with a
 * MigrationEngine, runs them, and turns the outcome or any exception into a logged message and a
 * boolean.
 */
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Migration.Steps;
using System;
using System.Data;
using System.Threading.Tasks;

namespace VelraNo.Migration.Examples
{
    /// <summary>
    /// VelraNo 迁移框架使用示例
    /// </summary>
    public class SimpleMigrationExample
    {
        /// <summary>
        /// 创建一个简单的数据库迁移
        /// </summary>
        public static IMigration CreateSimpleDatabaseMigration()
        {
            // Two steps over PostgreSQL-style SQL (SERIAL, ON CONFLICT). The schema step uses IF
            // NOT EXISTS throughout, which is what makes IsIdempotent(true) honest. Its validation
            // script counts information_schema tables named users, so an existing table gives a
            // count of 1. The data step names "schema-create-users" in DependsOn, and that string
            // must match the first step's id exactly. ON CONFLICT (username) DO NOTHING lets the
            // insert run again without adding a second admin row.
            return MigrationBuilder.Create()
                .WithId("CreateUserTable")
                .IntroducedIn("1.0.0")
                .WithName("创建用户表")
                .WithDescription("创建用户表及相关索引")
                .WithAuthor("VelraNo Team")
                
                .AddStep<DatabaseSchemaMigrationStep>("schema-create-users")
                    .WithName("创建用户表结构")
                    .WithDescription("创建 users 表，包含基本字段和索引")
                    .WithProperty(s => s.SqlScript, @"
                        CREATE TABLE IF NOT EXISTS users (
                            id SERIAL PRIMARY KEY,
                            username VARCHAR(50) UNIQUE NOT NULL,
                            email VARCHAR(100) UNIQUE NOT NULL,
                            password_hash VARCHAR(255) NOT NULL,
                            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                            updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                        );
                        
                        CREATE INDEX IF NOT EXISTS idx_users_username ON users(username);
                        CREATE INDEX IF NOT EXISTS idx_users_email ON users(email);
                    ")
                    .WithProperty(s => s.ValidationSqlScript, @"
                        SELECT COUNT(*) as count FROM information_schema.tables 
                        WHERE table_name = 'users'
                    ")
                    .IsIdempotent(true)
                    .RequiresTransaction(true)
                    .Done()
                .AddStep<DataMigrationStep>("data-insert-admin")
                    .WithName("插入默认管理员账户")
                    .WithDescription("创建默认的管理员用户账户")
                    .WithProperty(s => s.SqlScript, @"
                        INSERT INTO users (username, email, password_hash, created_at)
                        VALUES ('admin', 'admin@local.example', '$2b$10$defaulthashvalue', CURRENT_TIMESTAMP)
                        ON CONFLICT (username) DO NOTHING;
                    ")
                    .DependsOn("schema-create-users")
                    .RequiresTransaction(true)
                    .Done()
                
                .Build();
        }

        /// <summary>
        /// 创建一个复杂的多步骤迁移
        /// </summary>
        public static IMigration CreateComplexMigration()
        {
            // Three steps chained by DependsOn: directories, then tables, then config copy. Paths
            // use brace tokens such as {VelraNoRoot} rather than absolute paths. The rollback
            // script drops project_environments before projects because the former references
            // projects(id). The copy step is the only one with retry settings: up to 3 retries
            // with a delay value of 1000.
            return MigrationBuilder.Create()
                .WithId("VelraNoAdvancedFeatures")
                .IntroducedIn("2.0.0")
                .WithName("VelraNo 高级功能支持")
                .WithDescription("添加对高级功能的支持，包括项目管理、团队协作等")
                .WithAuthor("VelraNo Team")
                
                // 步骤1: 创建目录结构
                .AddStep<FileSystemMigrationStep>("create-directories")
                    .WithName("创建项目目录结构")
                    .WithProperty(s => s.OperationType, FileSystemOperationType.CreateDirectory)
                    .WithProperty(s => s.TargetPath, @"{VelraNoRoot}/projects")
                    .SupportsRollback(true)
                    .Done()
                
                // 步骤2: 创建数据库模式
                .AddStep<DatabaseSchemaMigrationStep>("create-project-tables")
                    .WithName("创建项目相关表结构")
                    .WithProperty(s => s.SqlScript, @"
                        CREATE TABLE IF NOT EXISTS projects (
                            id SERIAL PRIMARY KEY,
                            name VARCHAR(100) NOT NULL UNIQUE,
                            description TEXT,
                            path VARCHAR(500) NOT NULL,
                            status VARCHAR(20) DEFAULT 'active',
                            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                            updated_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP
                        );
                        
                        CREATE TABLE IF NOT EXISTS project_environments (
                            id SERIAL PRIMARY KEY,
                            project_id INTEGER REFERENCES projects(id) ON DELETE CASCADE,
                            name VARCHAR(50) NOT NULL,
                            config JSONB,
                            created_at TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
                            UNIQUE(project_id, name)
                        )
                    ")
                    .WithProperty(s => s.RollbackSqlScript, @"
                        DROP TABLE IF EXISTS project_environments;
                        DROP TABLE IF EXISTS projects;
                    ")
                    .DependsOn("create-directories")
                    .SupportsRollback(true)
                    .RequiresTransaction(true)
                    .Done()
                
                // 步骤3: 复制默认配置
                .AddStep<FileSystemMigrationStep>("copy-default-configs")
                    .WithName("复制默认项目配置")
                    .WithProperty(s => s.OperationType, FileSystemOperationType.CopyDirectory)
                    .WithProperty(s => s.SourcePath, @"{VelraNoTemp}/templates/projects")
                    .WithProperty(s => s.TargetPath, @"{VelraNoRoot}/config/projects/templates")
                    .WithProperty(s => s.Recursive, true)
                    .DependsOn("create-project-tables")
                    .WithMaxRetries(3)
                    .WithRetryDelay(1000)
                    .Done()
                
                .Build();
        }

        /// <summary>
        /// 执行示例迁移的完整流程
        /// </summary>
        public static async Task<bool> ExecuteMigrationExample(
            IDbConnection connection,
            Microsoft.Extensions.Configuration.IConfiguration configuration,
            Microsoft.Extensions.Logging.ILogger logger)
        {
            // The logger is cast to ILogger<BackupManager>. A plain ILogger of another type makes
            // the cast yield null, and the throw expression then raises ArgumentException. The
            // catch below logs that exception and the method returns false.
            try
            {
                // 创建备份管理器
                var backupManager = new BackupManager(
                    logger as Microsoft.Extensions.Logging.ILogger<BackupManager> ?? 
                    throw new ArgumentException("Logger must be typed for BackupManager"), 
                    configuration, 
                    connection);

                // 创建迁移上下文
                using var context = new MigrationContext(
                    sourceVersion: new Version("1.0.0"),
                    targetVersion: new Version("2.0.0"),
                    databaseConnection: connection,
                    configuration: configuration,
                    logger: logger,
                    backupManager: backupManager,
                    progressReporter: new Progress<MigrationProgress>(progress =>
                    {
                        // Progress<T> runs this handler on the synchronization context captured
                        // when it was constructed. PercentComplete is formatted with one decimal,
                        // so 42.857 is logged as "42.9".
                        logger.LogInformation($"进度: {progress.PercentComplete:F1}% - {progress.CurrentMigration} - {progress.CurrentStep}");
                    })
                );

                // 创建迁移引擎并注册迁移
                var migrationEngine = new MigrationEngine();
                // Only the simple and complex migrations are registered here.
                // CreateCustomStepMigration is not passed to the engine by this method.
                migrationEngine.RegisterMigration(CreateSimpleDatabaseMigration());
                migrationEngine.RegisterMigration(CreateComplexMigration());

                // The context is declared with using, so it is disposed when the try block exits,
                // whether by return or by exception.
                logger.LogInformation("开始执行迁移...");

                // 执行迁移
                var result = await migrationEngine.ExecuteAsync(context);

                // A failed run comes back as a result with IsSuccess false, while an exception
                // skips this check and goes to the catch. Both paths end in false.
                if (result.IsSuccess)
                {
                    logger.LogInformation($"迁移执行成功! 耗时: {result.Duration}");
                    // MigrationsApplied is joined with ", ", so two entries appear as "A, B" and
                    // an empty collection logs an empty list.
                    logger.LogInformation($"已应用的迁移: {string.Join(", ", result.MigrationsApplied)}");
                    
                    // BackupId may be null or empty, and in that case the backup line is not
                    // logged at all.
                    if (!string.IsNullOrEmpty(result.BackupId))
                    {
                        logger.LogInformation($"备份ID: {result.BackupId}");
                    }
                    
                    return true;
                }
                else
                {
                    // Only ErrorMessage is logged on this path; no exception object is attached,
                    // unlike the catch below.
                    logger.LogError($"迁移执行失败: {result.ErrorMessage}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is passed as the first argument so the logger records its stack
                // trace as well as the message.
                logger.LogError(ex, "执行迁移时发生异常");
                return false;
            }
        }

        /// <summary>
        /// 创建自定义步骤示例
        /// </summary>
        public static IMigration CreateCustomStepMigration()
        {
            // The custom step supplies a CustomDataProcessor delegate instead of a SQL script. The
            // delegate receives the migration context and returns a MigrationStepResult. It
            // reaches the database through context.DatabaseConnection rather than a connection of
            // its own.
            return MigrationBuilder.Create()
                .WithId("CustomDataProcessing")
                .IntroducedIn("1.5.0")
                .WithName("自定义数据处理")
                .AddStep<DataMigrationStep>("custom-data-transform")
                    .WithName("执行自定义数据转换")
                    .WithProperty(s => s.CustomDataProcessor, async (context) =>
                    {
                        // The try/catch turns any error into a Failure result, so the delegate
                        // reports problems through its return value rather than by throwing.
                        try
                        {
                            context.Logger.LogInformation("执行自定义数据处理...");
                            
                            // 自定义数据处理逻辑
                            var connection = context.DatabaseConnection;
                            // The command is disposed at the end of the delegate, while the
                            // connection belongs to the context and is left open.
                            using var command = connection.CreateCommand();
                            
                            // 示例：查询用户数量
                            command.CommandText = "SELECT COUNT(*) FROM users";
                            // IDbCommand offers only a synchronous ExecuteScalar, so Task.Run
                            // moves it off the calling thread. Convert.ToInt32 accepts whatever
                            // numeric type the provider returns, so a 64-bit count of 12 becomes
                            // 12. A count beyond the int range throws OverflowException, which the
                            // catch turns into a Failure.
                            var userCount = Convert.ToInt32(await Task.Run(() => command.ExecuteScalar()));
                            
                            context.Logger.LogInformation($"当前用户数量: {userCount}");
                            
                            // The count is placed in the success message so it travels back with
                            // the step result as well as appearing in the log.
                            return MigrationStepResult.Success($"自定义处理完成，用户总数: {userCount}");
                        }
                        catch (Exception ex)
                        {
                            // Both the message text and the exception object go into the Failure
                            // result.
                            return MigrationStepResult.Failure($"自定义处理失败: {ex.Message}", ex);
                        }
                    })
                    .WithMaxRetries(3)
                    .Done()
                .Build();
        }
    }
}
