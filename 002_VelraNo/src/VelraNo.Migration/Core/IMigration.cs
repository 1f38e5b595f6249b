using VelraNo.Migration.Models;

namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移定义接口：一个迁移由若干步骤组成，把数据库从 MinimumSchemaVersion 升级到 TargetSchemaVersion。
/// 迁移类通过 static IMigration Create() 被 MigrationSystemV3 发现。
/// </summary>
public interface IMigration
{
    /// <summary>迁移唯一标识</summary>
    string MigrationId { get; }

    /// <summary>迁移名称</summary>
    string Name { get; }

    /// <summary>引入此迁移的应用版本</summary>
    string IntroducedInVersion { get; }

    /// <summary>执行前所需的最低 Schema 版本</summary>
    int MinimumSchemaVersion { get; }

    /// <summary>执行后数据库的 Schema 版本</summary>
    int TargetSchemaVersion { get; }

    /// <summary>迁移说明</summary>
    string Description { get; }

    /// <summary>创建时间</summary>
    DateTime CreatedAt { get; }

    /// <summary>作者</summary>
    string Author { get; }

    /// <summary>迁移步骤</summary>
    IReadOnlyList<IMigrationStep> Steps { get; }

    /// <summary>执行前检查</summary>
    Task<PreCheckResult> PreCheckAsync(IMigrationContext context);

    /// <summary>执行后验证</summary>
    Task<ValidationResult> PostValidateAsync(IMigrationContext context);

    /// <summary>计算迁移定义的校验和</summary>
    string CalculateChecksum();
}
