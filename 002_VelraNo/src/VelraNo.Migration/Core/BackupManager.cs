using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Npgsql;
using MySqlConnector;
using System.Data;
using System.Data.Common;
using FlyWithLove;

namespace VelraNo.Migration.Core;

/// <summary>
/// 备份管理器
/// 负责创建、管理和恢复系统备份
/// </summary>
public class BackupManager : IBackupManager
{
    private readonly ILogger<BackupManager> _logger;
    private readonly IConfiguration _configuration;
    private readonly string _backupDirectory;
    private readonly IDbConnection _connection;

    public BackupManager(ILogger<BackupManager> logger, IConfiguration configuration, IDbConnection connection)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        _backupDirectory = _configuration["Migration:BackupPath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Terms.app, Terms.backup, Terms.migration);

        // 确保备份目录存在
        if (!Directory.Exists(_backupDirectory))
        {
            Directory.CreateDirectory(_backupDirectory);
            _logger.LogInformation(Texts.BackupManager_BackupManager_Backup_directory_created___0_, _backupDirectory);
        }
    }

    /// <summary>
    /// 创建完整系统备份
    /// </summary>
    /// <returns>备份ID</returns>
    public async Task<string> CreateFullBackupAsync()
    {
        var component = Terms.full;
        // 生成备份ID
        var backupId = GenerateBackupId(component);

        _logger.LogInformation(Texts.BackupManager_FullBackup__backupId__GetBackupDataPath(), backupId);

        try
        {
            // 创建备份目录
            var backupPath = GetBackupPath(backupId);
            Directory.CreateDirectory(backupPath);

            // 备份数据库
            var dbBackupId = await CreateDatabaseBackupAsync();
            var dbBackupPath = GetBackupPath(dbBackupId);
            File.Copy(dbBackupPath, Path.Combine(backupPath, $"{Terms.database}.bak"));

            // 备份配置文件
            var configBackupId = await CreateConfigurationBackupAsync();
            var configBackupPath = GetBackupPath(configBackupId);
            var configTargetPath = Path.Combine(backupPath, Terms.config);
            
            if (Directory.Exists(configBackupPath))
            {
                CopyDirectory(configBackupPath, configTargetPath);
            }
            else if (File.Exists(configBackupPath))
            {
                Directory.CreateDirectory(configTargetPath);
                File.Copy(configBackupPath, Path.Combine(configTargetPath, $"{Terms.settings}.json"));
            }

            // 创建备份信息
            var backupInfo = new BackupInfo
            {
                Id = backupId,
                Type = BackupType.Full,
                Path = backupPath,
                Size = GetDirectorySize(backupPath),
                CreatedAt = DateTime.UtcNow,
                IsCompressed = false
            };

            // 保存备份信息
            SaveBackupInfo(backupInfo);

            _logger.LogInformation(Texts.BackupManager_FullBackup__backupId__GetBackupDataPath(), backupId);
            return backupId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_FullBackup_Failed___0_, backupId);
            throw;
        }
    }

    /// <summary>
    /// 创建数据库备份
    /// </summary>
    /// <returns>备份ID</returns>
    public async Task<string> CreateDatabaseBackupAsync()
    {
        var component = Terms.database;
        // 生成备份ID
        var backupId = GenerateBackupId(component);

        _logger.LogInformation(Texts.BackupManager_DatabaseBackup_GetBackupDataPath(), backupId);

        try
        {
            var backupPath = GetBackupPath(backupId);

            // 根据数据库类型执行不同的备份策略
            if (_connection is SqliteConnection sqliteConnection)
            {
                string connectionString = sqliteConnection.ConnectionString;

                // Check if this is an external hook database
                if (IsExternalHookDatabase(connectionString))
                {
                    // For external hook databases, copy the original file directly
                    _logger.LogDebug(Texts.BackupManager_Backing_up_external_hook_database);
                    var originalDbPath = ExtractDataSourcePath(connectionString);

                    if (string.IsNullOrEmpty(originalDbPath))
                    {
                        throw new InvalidOperationException(Texts.BackupManager_Could_not_resolve_database_path);
                    }

                    // Prepare the database file before it is copied
                    await Task.Run(() =>
                    {
                        using var command = sqliteConnection.CreateCommand();
                        command.CommandText = Terms.hook_db_prepare_command;
                        command.ExecuteNonQuery();
                        _logger.LogDebug(Texts.BackupManager_Hook_database_prepared_for_copy);
                    });

                    // Copy the main database file using original file copy method
                    await Task.Run(() =>
                    {
                        File.Copy(originalDbPath, backupPath, true);
                    });

                    _logger.LogDebug(Texts.BackupManager_Copied_database_file__0__to__1_, originalDbPath, backupPath);

                    // Copy associated files (WAL, SHM) if they exist
                    var walPath = originalDbPath + Terms.wal;
                    var shmPath = originalDbPath + Terms.shm;

                    if (File.Exists(walPath))
                    {
                        await Task.Run(() => File.Copy(walPath, backupPath + Terms.wal, true));
                        _logger.LogDebug(Texts.BackupManager_Copied_WAL_file___0_, walPath);
                    }

                    if (File.Exists(shmPath))
                    {
                        await Task.Run(() => File.Copy(shmPath, backupPath + Terms.shm, true));
                        _logger.LogDebug(Texts.BackupManager_Copied_SHM_file___0_, shmPath);
                    }
                }
                else
                {
                    _logger.LogDebug(Texts.BackupManager_Backing_up_internal_database);
                    // For internal databases, use SQLite's backup API
                    var backupConnectionString = new SqliteConnectionStringBuilder
                    {
                        DataSource = backupPath,
                        Mode = SqliteOpenMode.ReadWriteCreate
                    }.ToString();

                    using var backupConnection = new SqliteConnection(backupConnectionString);

                    // 使用SQLite的备份API
                    await Task.Run(() =>
                    {
                        backupConnection.Open();
                        ((SqliteConnection)_connection).BackupDatabase(backupConnection);
                    });

                    _logger.LogDebug(Texts.BackupManager_Database_backed_up_to___0_, backupPath);
                }
            }
            else
            {
                throw new NotSupportedException($"Unsupported database type: {_connection.GetType().Name}");
            }

            // 创建备份信息
            var backupInfo = new BackupInfo
            {
                Id = backupId,
                Type = BackupType.Database,
                Path = backupPath,
                Size = new FileInfo(backupPath).Length,
                CreatedAt = DateTime.UtcNow,
                IsCompressed = false,
                Checksum = await CalculateFileChecksumAsync(backupPath)
            };

            // 保存备份信息
            SaveBackupInfo(backupInfo);

            _logger.LogInformation(Texts.BackupManager_DatabaseBackup__backupId__GetBackupDataPath(), backupId, backupInfo.Size);
            return backupId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_DatabaseBackup_Failed___0_, backupId);
            throw;
        }
    }

    /// <summary>
    /// 创建文件系统备份
    /// </summary>
    /// <param name="path">要备份的路径</param>
    /// <returns>备份ID</returns>
    public async Task<string> CreateFileSystemBackupAsync(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException(Texts.BackupManager_path_cannot_be_empty, nameof(path));
        }

        // 生成备份ID
        var component = Terms.files;
        var backupId = GenerateBackupId(component);

        _logger.LogInformation(Texts.BackupManager_FileSystemBackup__path__GetBackupDataPath(), backupId, path);

        try
        {
            var backupPath = GetBackupPath(backupId);

            // 复制文件或目录
            if (Directory.Exists(path))
            {
                await Task.Run(() => CopyDirectory(path, backupPath));
            }
            else if (File.Exists(path))
            {
                await Task.Run(() => File.Copy(path, backupPath, true));
            }
            else
            {
                throw new FileNotFoundException($"Source path does not exist: {path}");
            }

            // 创建备份信息
            var backupInfo = new BackupInfo
            {
                Id = backupId,
                Type = BackupType.FileSystem,
                Path = backupPath,
                Size = Directory.Exists(backupPath) ? GetDirectorySize(backupPath) : new FileInfo(backupPath).Length,
                CreatedAt = DateTime.UtcNow,
                IsCompressed = false
            };

            // 保存备份信息
            SaveBackupInfo(backupInfo);

            _logger.LogInformation(Texts.BackupManager_FileSystemBackup__backupId__GetBackupDataPath(), backupId, backupInfo.Size);
            return backupId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_FileSystemBackup_Failed___0_, backupId);
            throw;
        }
    }

    /// <summary>
    /// 创建配置备份
    /// </summary>
    /// <returns>备份ID</returns>
    public async Task<string> CreateConfigurationBackupAsync()
    {
        var component = Terms.config;
        // 生成备份ID
        var backupId = GenerateBackupId(component);

        _logger.LogInformation(Texts.BackupManager_ConfigurationBackup_GetBackupDataPath(), backupId);

        try
        {
            var backupPath = GetBackupPath(backupId);

            // 确保备份目录存在
            Directory.CreateDirectory(backupPath);

            // 备份配置文件
            var configFiles = new[]
            {
                Terms.appsettings__json,
                $"{Terms.appsettings__Development}.json",
                $"{Terms.appsettings__Production}.json"
            };

            var sourceDir = AppDomain.CurrentDomain.BaseDirectory;
            
            foreach (var fileName in configFiles)
            {
                var sourcePath = Path.Combine(sourceDir, fileName);
                if (File.Exists(sourcePath))
                {
                    var targetPath = Path.Combine(backupPath, fileName);
                    await Task.Run(() => File.Copy(sourcePath, targetPath, true));
                    _logger.LogDebug(Texts.BackupManager_Backed_up_config_file___0_, fileName);
                }
            }

            // 创建备份信息
            var backupInfo = new BackupInfo()
            {
                Id = backupId,
                Type = BackupType.Configuration,
                Path = backupPath,
                Size = GetDirectorySize(backupPath),
                CreatedAt = DateTime.UtcNow,
                IsCompressed = false
            };

            // 保存备份信息
            SaveBackupInfo(backupInfo);

            _logger.LogInformation(Texts.BackupManager_ConfigurationBackup__backupId__GetBackupDataPath(), backupId);
            return backupId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_ConfigurationBackup_Failed___0_, backupId);
            throw;
        }
    }

    /// <summary>
    /// 创建步骤备份
    /// </summary>
    /// <param name="step">迁移步骤</param>
    /// <returns>备份ID</returns>
    public Task<string> CreateStepBackupAsync(IMigrationStep step)
    {
        return step.Type switch
        {
            VelraNo.Migration.Models.MigrationStepType.Database => CreateDatabaseBackupAsync(),
            VelraNo.Migration.Models.MigrationStepType.FileSystem => Task.FromResult(GenerateBackupId(Terms.file)),
            VelraNo.Migration.Models.MigrationStepType.Configuration => CreateConfigurationBackupAsync(),
            _ => Task.FromResult(GenerateBackupId(Terms.file))
        };
    }

    /// <summary>
    /// 恢复备份
    /// </summary>
    /// <param name="backupId">备份ID</param>
    /// <returns></returns>
    public async Task RestoreBackupAsync(string backupId)
    {
        if (string.IsNullOrWhiteSpace(backupId))
        {
            throw new ArgumentException(Texts.BackupManager_backupId_cannot_be_empty, nameof(backupId));
        }

        _logger.LogInformation(Texts.BackupManager_Restoring_backup__0_, backupId);

        try
        {
            var backupInfo = LoadBackupInfo(backupId);
            if (backupInfo == null)
            {
                throw new InvalidOperationException($"Backup not found: {backupId}");
            }

            if (!Directory.Exists(backupInfo.Path) && !File.Exists(backupInfo.Path))
            {
                throw new FileNotFoundException($"Backup path does not exist: {backupInfo.Path}");
            }

            // 根据备份类型执行不同的恢复策略
            switch (backupInfo.Type)
            {
                case BackupType.Database:
                    await RestoreDatabaseBackupAsync(backupInfo);
                    break;
                case BackupType.FileSystem:
                    await RestoreFileSystemBackupAsync(backupInfo);
                    break;
                case BackupType.Configuration:
                    await RestoreConfigurationBackupAsync(backupInfo);
                    break;
                case BackupType.Full:
                    await RestoreFullBackupAsync(backupInfo);
                    break;
            }

            _logger.LogInformation(Texts.BackupManager_Backup__0__restored_successfully, backupId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_Failed_to_restore_backup___0_, backupId);
            throw;
        }
    }

    /// <summary>
    /// 列出所有备份
    /// </summary>
    /// <returns>备份列表</returns>
    public Task<IEnumerable<BackupInfo>> ListBackupsAsync()
    {
        try
        {
            var backups = new List<BackupInfo>();
            
            // 扫描备份目录
            var backupFiles = Directory.GetFiles(_backupDirectory, $"*{Terms._json}", SearchOption.AllDirectories);
            
            foreach (var file in backupFiles)
            {
                try
                {
                    var content = File.ReadAllText(file);
                    var backupInfo = JsonSerializer.Deserialize<BackupInfo>(content);
                    if (backupInfo != null)
                    {
                        backups.Add(backupInfo);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, Texts.BackupManager_Failed_to_load_backup_info_from__0_, file);
                }
            }

            return Task.FromResult<IEnumerable<BackupInfo>>(backups.OrderByDescending(b => b.CreatedAt));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_Failed_to_list_backups);
            throw;
        }
    }

    /// <summary>
    /// 删除备份
    /// </summary>
    /// <param name="backupId">备份ID</param>
    /// <returns></returns>
    public Task DeleteBackupAsync(string backupId)
    {
        if (string.IsNullOrWhiteSpace(backupId))
        {
            throw new ArgumentException(Texts.BackupManager_backupId_cannot_be_empty, nameof(backupId));
        }

        return Task.Run(() =>
        {
            _logger.LogInformation(Texts.BackupManager_Deleting_backup___0_, backupId);

            try
            {
                var backupInfo = LoadBackupInfo(backupId);
                if (backupInfo == null)
                {
                    _logger.LogWarning(Texts.BackupManager_Backup_not_found___0_, backupId);
                    return;
                }

                // 删除备份文件
                if (Directory.Exists(backupInfo.Path))
                {
                    Directory.Delete(backupInfo.Path, true);
                }
                else if (File.Exists(backupInfo.Path))
                {
                    File.Delete(backupInfo.Path);
                }

                // 删除备份信息文件
                var infoPath = GetBackupInfoPath(backupId);
                if (File.Exists(infoPath))
                {
                    File.Delete(infoPath);
                }

                _logger.LogInformation(Texts.BackupManager_Backup__0__deleted_successfully, backupId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, Texts.BackupManager_Failed_to_delete_backup___0_, backupId);
                throw;
            }
        });
    }

    /// <summary>
    /// 清理旧备份
    /// </summary>
    /// <param name="keepCount">保留备份数量</param>
    /// <returns></returns>
    public async Task CleanupOldBackupsAsync(int keepCount = 5)
    {
        _logger.LogInformation(Texts.BackupManager_Cleaning_up_old_backups__keeping__0_, keepCount);

        try
        {
            var backups = await ListBackupsAsync();
            var backupsToDelete = backups.OrderByDescending(b => b.CreatedAt).Skip(keepCount).ToList();

            foreach (var backup in backupsToDelete)
            {
                await DeleteBackupAsync(backup.Id);
            }

            _logger.LogInformation(Texts.BackupManager_Cleanup_completed__deleted__0__old_backups, backupsToDelete.Count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_Failed_to_cleanup_old_backups);
            throw;
        }
    }

    /// <summary>
    /// 验证备份完整性
    /// </summary>
    /// <param name="backupId">备份ID</param>
    /// <returns>是否有效</returns>
    public async Task<bool> ValidateBackupAsync(string backupId)
    {
        try
        {
            var backupInfo = LoadBackupInfo(backupId);
            if (backupInfo == null)
                return false;

            // 检查备份文件是否存在
            if (!Directory.Exists(backupInfo.Path) && !File.Exists(backupInfo.Path))
                return false;

            // 如果有校验和，验证完整性
            if (!string.IsNullOrEmpty(backupInfo.Checksum) && File.Exists(backupInfo.Path))
            {
                var actualChecksum = await CalculateFileChecksumAsync(backupInfo.Path);
                return actualChecksum == backupInfo.Checksum;
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, Texts.BackupManager_Failed_to_validate_backup___0_, backupId);
            return false;
        }
    }

    #region 私有方法

    /// <summary>
    /// 生成备份ID
    /// </summary>
    private string GenerateBackupId(string type)
    {
        return $"{type}_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}";
    }

    /// <summary>
    /// 获取备份路径
    /// </summary>
    private string GetBackupPath(string backupId)
    {
        return Path.Combine(_backupDirectory, backupId);
    }

    /// <summary>
    /// 获取备份信息文件路径
    /// </summary>
    private string GetBackupInfoPath(string backupId)
    {
        return Path.Combine(_backupDirectory, backupId + Terms._json);
    }

    /// <summary>
    /// 保存备份信息
    /// </summary>
    private void SaveBackupInfo(BackupInfo backupInfo)
    {
        var infoPath = GetBackupInfoPath(backupInfo.Id);
        var json = JsonSerializer.Serialize(backupInfo, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(infoPath, json);
    }

    /// <summary>
    /// 加载备份信息
    /// </summary>
    private BackupInfo? LoadBackupInfo(string backupId)
    {
        var infoPath = GetBackupInfoPath(backupId);
        if (!File.Exists(infoPath))
            return null;

        var json = File.ReadAllText(infoPath);
        return JsonSerializer.Deserialize<BackupInfo>(json);
    }

    /// <summary>
    /// 计算文件校验和
    /// </summary>
    private async Task<string> CalculateFileChecksumAsync(string filePath)
    {
        using var md5 = MD5.Create();
        using var stream = File.OpenRead(filePath);
        var hash = await md5.ComputeHashAsync(stream);
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    /// <summary>
    /// 获取目录大小
    /// </summary>
    private long GetDirectorySize(string directoryPath)
    {
        var directory = new DirectoryInfo(directoryPath);
        return directory.GetFiles(Terms.Star_Dot_Star, SearchOption.AllDirectories).Sum(file => file.Length);
    }

    /// <summary>
    /// 复制目录
    /// </summary>
    private void CopyDirectory(string sourceDir, string targetDir)
    {
        Directory.CreateDirectory(targetDir);

        // 复制文件
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(file);
            var targetFile = Path.Combine(targetDir, fileName);
            File.Copy(file, targetFile, true);
        }

        // 复制子目录
        foreach (var dir in Directory.GetDirectories(sourceDir))
        {
            var dirName = Path.GetFileName(dir);
            var targetSubDir = Path.Combine(targetDir, dirName);
            CopyDirectory(dir, targetSubDir);
        }
    }

    /// <summary>
    /// 恢复数据库备份
    /// </summary>
    private async Task RestoreDatabaseBackupAsync(BackupInfo backupInfo)
    {
        var connectionStringPath = ExtractDataSourcePath(_connection.ConnectionString);
        
        if (string.IsNullOrEmpty(connectionStringPath))
        {
            throw new InvalidOperationException(Texts.BackupManager_Database_path_not_found_in_connection_string);
        }

        // 确保没有数据库连接正在使用
        if (File.Exists(connectionStringPath))
        {
            _connection.Close();
            await Task.Delay(100); // 等待连接完全关闭

            // 复制备份文件
            File.Copy(backupInfo.Path, connectionStringPath, true);
        }
    }

    /// <summary>
    /// 恢复文件系统备份
    /// </summary>
    private Task RestoreFileSystemBackupAsync(BackupInfo backupInfo)
    {
        // 这里需要知道原始恢复路径，通常保存在备份信息中
        _logger.LogWarning(Texts.BackupManager_FileSystem_restore_requires_original_path_information);
        return Task.CompletedTask;
    }

    /// <summary>
    /// 恢复配置备份
    /// </summary>
    private Task RestoreConfigurationBackupAsync(BackupInfo backupInfo)
    {
        var sourceDir = AppDomain.CurrentDomain.BaseDirectory;
        
        if (Directory.Exists(backupInfo.Path))
        {
            // 恢复配置文件
            foreach (var sourcePath in Directory.GetFiles(backupInfo.Path))
            {
                var fileName = Path.GetFileName(sourcePath);
                var targetPath = Path.Combine(sourceDir, fileName);
                File.Copy(sourcePath, targetPath, true);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// 恢复完整备份
    /// </summary>
    private async Task RestoreFullBackupAsync(BackupInfo backupInfo)
    {
        var backupRoot = backupInfo.Path;

        // 先恢复数据库
        var datePath = Path.Combine(backupRoot, $"{Terms.database}.bak");
        if (File.Exists(datePath))
        {
            await RestoreDatabaseBackupAsync(new BackupInfo 
            { 
                Id = Terms._data, 
                Type = BackupType.Database, 
                Path = datePath, 
                CreatedAt = DateTime.UtcNow 
            });
        }

        // 再恢复配置
        var configPath = Path.Combine(backupRoot, Terms.config);
        if (Directory.Exists(configPath))
        {
            await RestoreConfigurationBackupAsync(new BackupInfo
            {
                Id = Terms._data,
                Type = BackupType.Configuration,
                Path = configPath,
                CreatedAt = DateTime.UtcNow
            });
        }
    }

    /// <summary>
    /// 提取连接字符串中的数据源路径
    /// </summary>
    /// <param name="connectionString">数据库连接字符串</param>
    /// <returns>数据库文件路径</returns>
    private string? ExtractDataSourcePath(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return null;

        // Parse SQLite connection string: "Data Source=D:\path\to\database.db;"
        var parts = connectionString.Split(';');
        foreach (var part in parts)
        {
            var trimmedPart = part.Trim();
            if (trimmedPart.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
            {
                return trimmedPart.Substring(12).Trim(); // "Data Source=".Length = 12
            }
            else if (trimmedPart.StartsWith("DataSource=", StringComparison.OrdinalIgnoreCase))
            {
                return trimmedPart.Substring(11).Trim(); // "DataSource=".Length = 11
            }
        }

        return null;
    }

    /// <summary>
    /// 检查是否是Hook数据库连接字符串
    /// </summary>
    /// <param name="connectionString">数据库连接字符串</param>
    /// <returns>是否是Hook数据库</returns>
    private bool IsExternalHookDatabase(string connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return false;

        // Check if any part of the connection string starts with the hook database marker
        var parts = connectionString.Split(';');
        foreach (var part in parts)
        {
            if (part.Trim().StartsWith(Terms.hook__db, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    #endregion
}
