namespace VelraNo.Migration.Models;

/// <summary>
/// 迁移步骤类型（BackupManager 按类型选择步骤备份方式）
/// </summary>
public enum MigrationStepType
{
    Database,
    FileSystem,
    Configuration,
    Network,
    Custom
}
