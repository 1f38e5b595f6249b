namespace VelraNo.Migration.Core;

/// <summary>
/// 备份类型
/// </summary>
public enum BackupType
{
    Database,
    FileSystem,
    Configuration,
    Full
}
