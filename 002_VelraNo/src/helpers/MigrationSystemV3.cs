/*
 * Brings the SQLite database schema up to the newest version the code knows about. It finds
 * migration classes through reflection and runs the pending ones through a MigrationEngine. Run
 * compares the stored schema number with the highest TargetSchemaVersion among the discovered
 * migrations. Only when the stored number is lower does it open a connection, initialize the
 * history repository, register the pending migrations in ascending target order and execute them
 * synchronously. After the run it raises the stored number on success and writes history rows for
 * the applied migrations in either case. Each helper that needs migrations runs discovery again,
 * so every call rescans the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Data.Sqlite;
using VelraNo.Migration.Core;
using VelraNo.Migration.History;
using VelraNo.Migration.Migrations;
using VelraNo.Utils;

namespace VelraNo.Helpers
{
    /// <summary>
    /// 迁移系统 V3 - 完全重写的数据库迁移系统
    /// 基于 VelraNo.Migration 迁移框架
    /// </summary>
    public static class MigrationSystemV3
    {
        /// <summary>
        /// 执行数据库迁移
        /// </summary>
        public static void Run()
        {
            // Any exception from the steps below reaches the catch at the end and is only logged,
            // so Run returns normally whether or not migration succeeded.
            try
            {
                DebugLog.Log("开始迁移系统 V3...");
                
                // 获取当前数据库版本
                var currentVersion = DatabaseHelper.GetDatabaseSchemaVersion();
                // The latest version is the highest TargetSchemaVersion across all loaded
                // migration classes, or 0 when none load; in that case any stored version of 0 or
                // more stops at the check below.
                var latestVersion = GetLatestSchemaVersionFromCode();
                
                DebugLog.Log($"当前版本: {currentVersion}, 最新版本: {latestVersion}");
                
                // 检查是否需要迁移
                if (currentVersion >= latestVersion)
                {
                    // A stored version equal to or above the code's latest skips all work,
                    // including a stored number that is ahead of the code.
                    DebugLog.Log("数据库版本已是最新，无需迁移");
                    return;
                }
                
                // 创建数据库连接
                using (var connection = DatabaseHelper.CreateConnection())
                {
                    // 创建迁移历史仓储，并完成异步初始化
                    var historyRepository = new MigrationHistoryRepository(connection);
                    // Run is synchronous, so the async initialization is pushed onto the thread
                    // pool and blocked on; it must finish before history rows are written after
                    // execution.
                    Task.Run(async () => await historyRepository.InitializeAsync()).GetAwaiter().GetResult();
                    
                    // 现在才发现和加载迁移（在数据库文件准备好和仓储初始化后执行）
                    var allMigrations = DiscoverMigrations();
                    
                    // 获取待执行的迁移
                    var pendingMigrations = allMigrations
                        .Where(m => m.TargetSchemaVersion > currentVersion)
                        .OrderBy(m => m.TargetSchemaVersion)
                        .ToList();
                    
                    // 记录无需执行的迁移
                    var skippedMigrations = allMigrations
                        .Where(m => !pendingMigrations.Contains(m))
                        .Select(m => m.MigrationId)
                        .ToList();
                    
                    // Skipped entries are the migrations whose target is at or below the stored
                    // version, found by testing membership in the pending list built just above.
                    if (skippedMigrations.Count > 0)
                    {
                        DebugLog.Log($"跳过 {skippedMigrations.Count} 个已应用的迁移: {string.Join(", ", skippedMigrations)}");
                    }
                    
                    // This is a second, separate discovery, so it guards the case where it yields
                    // nothing above the stored version even though the earlier scan that set
                    // latestVersion did.
                    if (pendingMigrations.Count == 0)
                    {
                        DebugLog.Log("没有待执行的迁移");
                        return;
                    }
                    
                    var pendingIds = pendingMigrations.Select(m => m.MigrationId).ToList();
                    DebugLog.Log($"找到 {pendingMigrations.Count} 个待执行的迁移: {string.Join(", ", pendingIds)}");
                    
                    // 创建迁移上下文
                    var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
                    // The configuration and the service provider are both empty, so the migrations
                    // and the backup manager get no settings or registered services beyond what
                    // the context passes directly.
                    var configuration = new ConfigurationBuilder().Build();
                    // The backup manager shares the same open connection that the migrations run
                    // on.
                    var backupManager = new BackupManager(loggerFactory.CreateLogger<BackupManager>(), configuration, connection);
                    var serviceProvider = new ServiceCollection().BuildServiceProvider();
                    
                    // The context's versions are parsed from BuildInfo strings, not taken from the
                    // integer schema numbers used for selection; an unparsable string makes the
                    // Version constructor throw into the outer catch.
                    using (var context = new MigrationContext(
                        currentVersion: new Version(BuildInfo.Version),
                        targetVersion: new Version(BuildInfo.DatabasePackVersion),
                        connection: connection,
                        configuration: configuration,
                        logger: loggerFactory.CreateLogger("MigrationSystemV3"),
                        serviceProvider: serviceProvider,
                        backupManager: backupManager,
                        cancellationToken: CancellationToken.None,
                        progress: new Progress<MigrationProgress>(p => DebugLog.Log($"迁移进度: {p.PercentComplete:F1}% - {p.CurrentMigration} - {p.CurrentStep}"))
                    ))
                    {
                        // 创建迁移引擎
                        var engine = new MigrationEngine();
                        
                        // 注册所有迁移到引擎中
                        foreach (var migration in pendingMigrations)
                        {
                            // Registration follows ascending TargetSchemaVersion; for example,
                            // stored version 3 with migration targets 2, 4 and 5 registers 4 and
                            // then 5.
                            engine.RegisterMigration(migration);
                        }
                        
                        // 执行迁移
                        var result = Task.Run(async () => await engine.ExecuteAsync(context)).GetAwaiter().GetResult();
                        
                        if (result.IsSuccess)
                        {
                            DebugLog.Log("迁移执行成功!");
                            DebugLog.Log($"执行时间: {result.Duration}");
                            DebugLog.Log($"执行的迁移: {string.Join(", ", result.MigrationsApplied)}");
                            
                            if (!string.IsNullOrEmpty(result.BackupId))
                            {
                                DebugLog.Log($"备份ID: {result.BackupId}");
                            }
                            
                            // 更新数据库版本
                            if (pendingMigrations.Count > 0)
                            {
                                // Pending is sorted ascending, so its last entry holds the highest
                                // target; in the 3 → 4, 5 example the stored version becomes 5.
                                var lastMigration = pendingMigrations.Last();
                                DatabaseHelper.SetDatabaseSchemaVersion(lastMigration.TargetSchemaVersion);
                                DebugLog.Log($"数据库版本已更新到: {lastMigration.TargetSchemaVersion}");
                            }
                            
                            // 记录成功的迁移历史
                            RecordMigrationHistory(historyRepository, pendingMigrations, result, true);
                        }
                        else
                        {
                            // Run writes no schema number on this path, so the next call selects
                            // pending migrations from the same stored version.
                            DebugLog.Log($"迁移执行失败: {result.ErrorMessage}");
                            if (result.Exception != null)
                            {
                                DebugLog.Log($"异常详情: {result.Exception}");
                            }
                            
                            // 记录失败的迁移历史
                            RecordMigrationHistory(historyRepository, pendingMigrations, result, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"迁移系统错误: {ex.Message}");
                DebugLog.Log($"堆栈跟踪: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// 记录迁移执行历史
        /// </summary>
        private static void RecordMigrationHistory(
            MigrationHistoryRepository historyRepository,
            List<IMigration> executedMigrations,
            VelraNo.Migration.Models.MigrationResult result,
            bool success)
        {
            // 为每个执行的迁移记录历史
            foreach (var migrationId in result.MigrationsApplied)
            {
                // Each id is handled in its own try, so a failure on one logs a warning and the
                // loop continues with the rest.
                try
                {
                    // 创建迁移历史记录
                    var migration = executedMigrations.FirstOrDefault(m => m.MigrationId == migrationId);
                    // Only ids the engine reports in MigrationsApplied are written, matched back
                    // to the pending list by MigrationId; unmatched ids are passed over without a
                    // log line. Start and completion are written back to back with the whole run's
                    // Duration, error text and BackupId, so all rows from one run carry the same
                    // values.
                    if (migration != null)
                    {
                        // 开始记录
                        var historyId = Task.Run(async () =>
                            await historyRepository.RecordMigrationStartAsync(migration)
                        ).GetAwaiter().GetResult();
                        
                        // 完成记录
                        Task.Run(async () =>
                            await historyRepository.RecordMigrationCompleteAsync(
                                historyId,
                                success,
                                result.Duration,
                                success ? null : result.ErrorMessage,
                                result.BackupId)
                        ).GetAwaiter().GetResult();
                        
                        var status = success ? "[SUCCESS]" : "[FAILED]";
                        DebugLog.Log($"  {status} 迁移历史已记录: {migrationId}");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"  [WARN] 记录迁移历史失败 ({migrationId}): {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// 当迁移历史为空时，根据数据包版本补录已随旧版本应用的迁移记录
        /// </summary>
        private static void BackfillLegacyMigrationRecords(MigrationHistoryRepository historyRepository)
        {
            // Rows are written only into a completely empty history, so repeated calls do not
            // duplicate the legacy entries.
            try
            {
                var existingHistory = Task.Run(async () => await historyRepository.GetAllAsync()).GetAwaiter().GetResult();
                if (existingHistory.Count > 0)
                {
                    DebugLog.Log("迁移历史已存在，跳过历史记录补录");
                    return;
                }

                DebugLog.Log("迁移历史为空，开始补录历史迁移记录...");

                var packVersionText = DatabaseHelper.GetDatabasePackVersion().ToString();
                long packVersionNumber = 0;
                if (Version.TryParse(packVersionText, out var packVersion))
                {
                    packVersionNumber = packVersion.Major * 10000000 + packVersion.Minor * 100000 + packVersion.Build * 10000 + packVersion.Revision;
                }
                else
                {
                    // When parsing fails the number stays 0, which is below every threshold in the
                    // list, so nothing is written.
                    DebugLog.Log("无法解析数据包版本 " + packVersionText + "，不补录任何记录");
                }

                DebugLog.Log($"当前数据包版本: {packVersionText} (数值: {packVersionNumber})");

                // 迁移ID、说明、需要的最低数据包版本数值
                var legacyMigrations = new List<(string MigrationId, string Description, long MinPackVersion)>
                {
                    ("legacy_1_19_0", "1.19.0 版本的历史迁移", 11902509L),
                    ("legacy_1_20_0", "1.20.0 版本的历史迁移", 12002509L)
                };

                var backfilledMigrations = new List<string>();
                foreach (var (migrationId, _, minPackVersion) in legacyMigrations)
                {
                    // An id whose threshold is met goes into the logged list even if no row ends
                    // up being written for it.
                    if (packVersionNumber >= minPackVersion)
                    {
                        backfilledMigrations.Add(migrationId);

                        var historyId = Task.Run(async () =>
                        {
                            // The lookup runs a full discovery for each id; with no matching class
                            // it returns 0, which skips the completion step.
                            var migration = FindMigrationById(migrationId);
                            if (migration == null)
                            {
                                return 0L;
                            }
                            return await historyRepository.RecordMigrationStartAsync(migration);
                        }).GetAwaiter().GetResult();

                        if (historyId > 0)
                        {
                            // Completion marks the row successful with zero duration and passes a
                            // fixed marker string in the backup-id position.
                            Task.Run(async () =>
                                await historyRepository.RecordMigrationCompleteAsync(
                                    historyId,
                                    true,
                                    TimeSpan.Zero,
                                    null,
                                    "manually_corrected_to_success")
                            ).GetAwaiter().GetResult();
                        }
                    }
                }

                if (backfilledMigrations.Count > 0)
                {
                    DebugLog.Log($"已补录 {backfilledMigrations.Count} 条历史迁移记录: {string.Join(", ", backfilledMigrations)}");
                }
                else
                {
                    DebugLog.Log("没有需要补录的历史迁移记录");
                }
            }
            catch (Exception ex)
            {
                // A failure partway through the loop leaves the rows already written in place and
                // is only logged.
                DebugLog.Log($"[WARN] 补录历史迁移记录失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 发现所有可用的迁移
        /// </summary>
        private static List<IMigration> DiscoverMigrations()
        {
            var migrations = new List<IMigration>();
            
            // If GetTypes throws, for example when a type in the assembly cannot load, the outer
            // catch returns the list, which is still empty at that point.
            try
            {
                // 通过反射发现VelraNo.Migration.Migrations命名空间中的所有迁移类
                var migrationTypes = typeof(Migration_000).Assembly.GetTypes()
                    .Where(t => t.Namespace == "VelraNo.Migration.Migrations" && 
                               t.IsClass && 
                               !t.IsAbstract && 
                               t.Name.StartsWith("Migration_") &&
                               !t.Name.StartsWith("Migration_Helpers") &&
                               !t.Name.StartsWith("Migration_Template"))
                    .ToList();
                
                DebugLog.Log($"发现 {migrationTypes.Count} 个迁移类型");
                
                foreach (var migrationType in migrationTypes)
                {
                    try
                    {
                        // 使用Create()静态方法创建迁移实例
                        var createMethod = migrationType.GetMethod("Create", 
                            BindingFlags.Public | BindingFlags.Static);
                        
                        // A type qualifies only with a public static Create whose declared return
                        // type is exactly IMigration; a Create declared to return a concrete class
                        // fails this check and is logged as missing.
                        if (createMethod != null && createMethod.ReturnType == typeof(IMigration))
                        {
                            // Create is invoked with no arguments, so a parameterized Create
                            // throws here and is caught for this type alone.
                            var migration = (IMigration?)createMethod.Invoke(null, null);
                            if (migration != null)
                            {
                                migrations.Add(migration);
                                DebugLog.Log($"  - 加载迁移: {migrationType.Name} ({migration.MigrationId})");
                            }
                        }
                        else
                        {
                            DebugLog.Log($"  - 跳过类型 {migrationType.Name}: 未找到 static Create() 方法");
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failing type is dropped and the loop goes on with the remaining
                        // types.
                        DebugLog.Log($"  - 加载迁移 {migrationType.Name} 失败: {ex.Message}");
                    }
                }
                
                // 按迁移ID排序
                migrations = migrations.OrderBy(m => m.MigrationId).ToList();
                
                // The list is ordered by MigrationId for logging and lookup; Run sorts again by
                // TargetSchemaVersion before executing.
                DebugLog.Log($"成功加载 {migrations.Count} 个迁移");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"发现迁移时出错: {ex.Message}");
            }
            
            return migrations;
        }
        
        /// <summary>
        /// 按 MigrationId 查找迁移类
        /// </summary>
        private static IMigration? FindMigrationById(string migrationId)
        {
            // Each call runs a full discovery with fresh instances and returns the first migration
            // with a matching id, or null.
            return DiscoverMigrations().FirstOrDefault(m => m.MigrationId == migrationId);
        }
        
        /// <summary>
        /// 从代码中获取最新的schema版本号
        /// </summary>
        public static int GetLatestSchemaVersionFromCode()
        {
            try
            {
                var migrations = DiscoverMigrations();
                if (migrations.Count == 0)
                {
                    return 0;
                }
                
                // For example, targets 2, 4 and 5 give 5 regardless of their MigrationId order.
                return migrations.Max(m => m.TargetSchemaVersion);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"获取最新版本号错误: {ex.Message}");
                // Errors also give 0, so callers cannot tell a failure from having no migrations.
                return 0;
            }
        }
    }
}
