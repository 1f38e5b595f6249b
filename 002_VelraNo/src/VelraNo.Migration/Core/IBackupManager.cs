namespace VelraNo.Migration.Core;

/// <summary>
/// 迁移备份管理接口，返回值均为备份ID。
/// </summary>
public interface IBackupManager
{
    Task<string> CreateDatabaseBackupAsync();
    Task<string> CreateConfigurationBackupAsync();
    Task<string> CreateFullBackupAsync();
    Task RestoreBackupAsync(string backupId);
}
