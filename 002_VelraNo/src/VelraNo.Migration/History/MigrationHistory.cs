using System;

namespace VelraNo.Migration.History;

/// <summary>
/// 迁移历史记录实体
/// </summary>
public class MigrationHistory
{
    /// <summary>
    /// 历史记录ID（自增主键）
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 迁移ID
    /// </summary>
    public string MigrationId { get; set; } = string.Empty;

    /// <summary>
    /// 迁移名称
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 引入版本号
    /// </summary>
    public string IntroducedInVersion { get; set; } = string.Empty;

    /// <summary>
    /// 执行状态：pending/running/completed/failed/rolled_back/skipped/cancelled
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// 开始执行时间
    /// </summary>
    public DateTime StartedAt { get; set; }

    /// <summary>
    /// 完成时间
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>
    /// 执行耗时（毫秒）
    /// </summary>
    public long? DurationMs { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// 执行后的备份ID（可选）
    /// </summary>
    public string? BackupId { get; set; }

    /// <summary>
    /// 迁移校验和（用于验证）
    /// </summary>
    public string? Checksum { get; set; }

    /// <summary>
    /// 执行人或执行进程标识
    /// </summary>
    public string? ExecutedBy { get; set; }
}
