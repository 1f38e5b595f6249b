using System.Data;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移执行上下文：数据库连接、事务、日志、进度与备份。
/// </summary>
public interface IMigrationContext
{
    /// <summary>迁移前版本</summary>
    Version CurrentVersion { get; }

    /// <summary>迁移目标版本</summary>
    Version TargetVersion { get; }

    /// <summary>数据库连接</summary>
    IDbConnection DatabaseConnection { get; }

    /// <summary>当前事务（无事务时为 null）</summary>
    IDbTransaction? CurrentTransaction { get; }

    /// <summary>日志</summary>
    ILogger Logger { get; }

    /// <summary>进度报告</summary>
    IProgress<MigrationProgress>? Progress { get; }

    /// <summary>创建指定类型的备份，返回备份ID</summary>
    Task<string> CreateBackupAsync(BackupType type, string name);

    /// <summary>按备份ID恢复备份</summary>
    Task RestoreBackupAsync(string backupId);

    /// <summary>在事务中执行</summary>
    Task<T> ExecuteInTransactionAsync<T>(Func<Task<T>> action);
}
