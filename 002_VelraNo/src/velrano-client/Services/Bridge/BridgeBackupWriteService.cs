using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Resources.Languages;
using VelraNo.Utils;
using VelraNo.ViewModels.BackupItems;

namespace VelraNo.Services.Bridge;

/// <summary>
/// 备份的写操作（创建 / 还原 / 删除），供 BridgeServer 远程调用。
/// </summary>
public static class BridgeBackupWriteService
{
    private static string[] Cats => BackupPathResolver.Categories;

    private static string BackupBaseDir() => BackupPathResolver.ResolveBackupBaseDir();

    // ---- create ----

    public static Task<BackupCreateResult> CreateAsync(string category, IReadOnlyList<string> ids)
    {
        return Task.Run(() =>
        {
            try
            {
                if (!Cats.Contains(category, StringComparer.OrdinalIgnoreCase))
                    return BackupCreateResult.Fail(Rain.cdq + category + Rain.cdR
                        + string.Join(Rain.aHA, Cats));

                var outputDir = Path.Combine(BackupBaseDir(), category.ToLowerInvariant());
                Directory.CreateDirectory(outputDir);

                switch (category.ToLowerInvariant())
                {
                    case Rain.aJL:
                        return BackupCreateResult.Ok(CreateWebsitesBackup(outputDir));
                    case Rain.aJl:
                        return BackupCreateResult.Ok(CreateRuntimeBackup(outputDir, ids));
                    case Rain.aJM:
                        return BackupCreateResult.Ok(CreateCustomServicesBackup(outputDir, ids));
                    case Rain.tZ or Rain.tY:
                        return BackupCreateResult.Ok(CreateMySqlClusterBackup(
                            category.ToLowerInvariant(), outputDir, ids));
                    case Rain.tz:
                        return BackupCreateResult.Ok(CreatePostgreSqlBackup(outputDir, ids));
                    default:
                        return BackupCreateResult.Fail(Rain.cdr + category);
                }
            }
            catch (Exception ex)
            {
                return BackupCreateResult.Fail(ex.Message);
            }
        });
    }

    private static string CreateWebsitesBackup(string outputDir)
    {
        var root = PathConvertor.GetFullPath(AppSettings.basePath, Rain.ajW)!;
        var sourceDir = PathConvertor.GetFullPath(AppSettings.basePath, Rain.auG, Rain.Mm)!;
        var copyDir = PathConvertor.GetFullPath(AppSettings.basePath, Rain.auG, Rain.aug)!;
        FolderHelper.CopyFolder(sourceDir, copyDir, true, false);
        var ticks = DateTime.Now.Ticks;
        var outputZip = Path.Combine(outputDir, $"{Rain.auH}{ticks}{Rain.aJk}");
        var copyZip = Path.Combine(outputDir, $"{Rain.auh}{ticks}{Rain.aJk}");
        ZipFile.CreateFromDirectory(root, outputZip);
        ZipFile.CreateFromDirectory(copyDir, copyZip);
        if (Directory.Exists(copyDir)) Directory.Delete(copyDir, true);
        return Path.GetFileName(outputZip);
    }

    private static string CreateRuntimeBackup(string outputDir, IReadOnlyList<string> ids)
    {
        var websites = DatabaseHelper.GetAllWebsites()
                                     .Where(w => ids != null && ids.Count > 0
                                         ? ids.Contains(w.Name, StringComparer.OrdinalIgnoreCase)
                                         : true)
                                     .ToList();
        var last = Rain.Px;
        foreach (var w in websites)
        {
            if (string.IsNullOrEmpty(w.PublicRootPath) || !Directory.Exists(w.PublicRootPath)) continue;
            var safeName = BackupPathResolver.SanitizeFileNameComponent(w.Name);
            var outputZip = Path.Combine(outputDir, $"{safeName}{Rain.aeu}{DateTime.Now.Ticks}{Rain.aJk}");
            ZipFile.CreateFromDirectory(w.PublicRootPath, outputZip);
            BackupPathResolver.WriteSidecar(outputZip, Rain.aJl, w.Name);
            last = Path.GetFileName(outputZip);
        }
        return last;
    }

    private static string CreateCustomServicesBackup(string outputDir, IReadOnlyList<string> ids)
    {
        var root = PathConvertor.GetFullPath(AppSettings.basePath, Rain.aJM, Rain.akS, Rain.aLN)!;
        IEnumerable<string> dirs = ids != null && ids.Count > 0
            ? ids.Select(v => Path.Combine(root, v)).Where(Directory.Exists)
            : (Directory.Exists(root) ? Directory.GetDirectories(root) : Enumerable.Empty<string>());

        var last = Rain.Px;
        foreach (var dir in dirs)
        {
            var name = Path.GetFileName(dir);
            var safeName = BackupPathResolver.SanitizeFileNameComponent(name);
            var outputZip = Path.Combine(outputDir, $"{safeName}{Rain.aeu}{DateTime.Now.Ticks}{Rain.aJk}");
            ZipFile.CreateFromDirectory(dir, outputZip);
            BackupPathResolver.WriteSidecar(outputZip, Rain.aJM, name);
            last = Path.GetFileName(outputZip);
        }
        return last;
    }

    private static string CreateMySqlClusterBackup(string category, string outputDir,
        IReadOnlyList<string> ids)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(category);
        if (string.IsNullOrEmpty(json)) return Rain.Px;

        if (JsonSerializer.Deserialize<MySQLConfigModel>(json) is not { } model) return Rain.Px;

        var helper = new MySqlBackupHelper(model, category);
        var dbs = (ids != null && ids.Count > 0)
            ? ids.ToList()
            : helper.GetAllDatabase() ?? new List<string>();
        helper.BackupByDatabaseName(dbs);
        return $"{category}{Rain.aeu}{DateTime.Now.Ticks}{Rain.aeV}";
    }

    private static string CreatePostgreSqlBackup(string outputDir, IReadOnlyList<string> ids)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(Rain.tz);
        if (string.IsNullOrEmpty(json)) return Rain.Px;

        if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model) return Rain.Px;

        var helper = new PostgreSqlBackupHelper(model, Rain.tz);
        var dbs = (ids != null && ids.Count > 0)
            ? ids.ToList()
            : helper.GetAllDatabase() ?? new List<string>();
        helper.BackupByDatabaseName(dbs);
        return $"{Rain.auI}{DateTime.Now.Ticks}{Rain.aeV}";
    }

    // ---- restore ----

    public static Task<BackupRestoreResult> RestoreAsync(string backupId)
    {
        return Task.Run(() =>
        {
            try
            {
                var basePath = BackupPathResolver.ResolveBackupBaseDir();
                var absPath  = ResolveBackupFilePath(basePath, backupId);
                if (absPath is null || !File.Exists(absPath)) return BackupRestoreResult.NotFound();

                var folderName = Path.GetFileName(Path.GetDirectoryName(absPath) ?? Rain.Px) ?? Rain.Px;
                if (folderName.Equals(Rain.aJL, StringComparison.OrdinalIgnoreCase))
                    return BackupRestoreResult.Fail(Rain.cdS);

                switch (folderName.ToLowerInvariant())
                {
                    case Rain.aJl:
                        return RestoreRuntimeFile(absPath);
                    case Rain.aJM:
                        return RestoreCustomServiceFile(absPath);
                    case Rain.tZ or Rain.tY:
                        AutoBackupMySqlCluster(folderName.ToLowerInvariant(), basePath);
                        return RestoreMySqlClusterFile(folderName.ToLowerInvariant(), absPath);
                    case Rain.tz:
                        AutoBackupPgSql(basePath);
                        return RestorePostgreSqlFile(absPath);
                    default:
                        return BackupRestoreResult.Fail(Rain.cdr + folderName);
                }
            }
            catch (Exception ex)
            {
                return BackupRestoreResult.Fail(ex.Message);
            }
        });
    }

    private static string? ResolveBackupFilePath(string basePath, string backupId)
    {
        if (BackupPathResolver.IsSidecarFile(backupId)) return null;

        if (Path.IsPathRooted(backupId) && File.Exists(backupId)) return backupId;
        foreach (var cat in Cats)
        {
            var candidate = Path.Combine(basePath, cat, backupId);
            if (File.Exists(candidate)) return candidate;
        }
        return null;
    }

    private static BackupRestoreResult RestoreRuntimeFile(string absPath)
    {
        var itemName = BackupPathResolver.ResolveItemName(absPath);
        if (string.IsNullOrEmpty(itemName)) return BackupRestoreResult.Fail(Rain.aui + Path.GetFileName(absPath));

        var website = DatabaseHelper.GetAllWebsites().FirstOrDefault(w => w.Name == itemName);
        if (website is null) return BackupRestoreResult.Fail(Rain.auJ + itemName);
        if (string.IsNullOrEmpty(website.PublicRootPath)) return BackupRestoreResult.Fail(Rain.auj + itemName + Rain.auK);

        if (!Directory.Exists(website.PublicRootPath)) Directory.CreateDirectory(website.PublicRootPath);
        ZipFile.ExtractToDirectory(absPath, website.PublicRootPath, overwriteFiles: true);
        return BackupRestoreResult.Ok;
    }

    private static BackupRestoreResult RestoreCustomServiceFile(string absPath)
    {
        var itemName = BackupPathResolver.ResolveItemName(absPath);
        if (string.IsNullOrEmpty(itemName)) return BackupRestoreResult.Fail(Rain.auk + Path.GetFileName(absPath));

        var safe = BackupPathResolver.SanitizeFileNameComponent(itemName);
        if (string.IsNullOrEmpty(safe)) return BackupRestoreResult.Fail(Rain.auL + itemName);

        var dest = PathConvertor.GetFullPath(AppSettings.basePath, Rain.aJM, Rain.akS, Rain.aLN, safe)!;
        if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
        ZipFile.ExtractToDirectory(absPath, dest, overwriteFiles: true);
        return BackupRestoreResult.Ok;
    }

    private static void AutoBackupMySqlCluster(string category, string basePath)
    {
        try
        {
            Directory.CreateDirectory(Path.Combine(basePath, category));
            var (_, json) = MySqlBackupHelper.GetRunningDb(category);
            if (string.IsNullOrEmpty(json)) return;

            if (JsonSerializer.Deserialize<MySQLConfigModel>(json) is not { } model) return;

            var helper = new MySqlBackupHelper(model, category);
            var allDbs = helper.GetAllDatabase() ?? new List<string>();
            helper.BackupByDatabaseName(allDbs);
        }
        catch (Exception ex)
        {
            DebugLog.Log(Rain.aul + category + Rain.auM + ex.Message,
                Rain.aum, Rain.auN);
        }
    }

    private static BackupRestoreResult RestoreMySqlClusterFile(string category, string path)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(category);
        if (string.IsNullOrEmpty(json))
            return BackupRestoreResult.Fail(Rain.aun + category + Rain.auO);

        if (JsonSerializer.Deserialize<MySQLConfigModel>(json) is not { } model)
            return BackupRestoreResult.Fail(Rain.auo + category + Rain.auP);

        var helper = new MySqlBackupHelper(model, category);
        if (!helper.RestoreMultipleDatabases(path, out _))
            return BackupRestoreResult.Fail($"{category}{Rain.aup}");

        return BackupRestoreResult.Ok;
    }

    private static void AutoBackupPgSql(string basePath)
    {
        try
        {
            Directory.CreateDirectory(Path.Combine(basePath, Rain.tz));
            var (_, json) = MySqlBackupHelper.GetRunningDb(Rain.tz);
            if (string.IsNullOrEmpty(json)) return;

            if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model) return;

            var helper = new PostgreSqlBackupHelper(model, Rain.tz);
            var allDbs = helper.GetAllDatabase() ?? new List<string>();
            helper.BackupByDatabaseName(allDbs);
        }
        catch (Exception ex)
        {
            DebugLog.Log(Rain.auQ + ex.Message, Rain.auq,
                Rain.auN);
        }
    }

    private static BackupRestoreResult RestorePostgreSqlFile(string path)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(Rain.tz);
        if (string.IsNullOrEmpty(json)) return BackupRestoreResult.Fail(Rain.auR);

        if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model)
            return BackupRestoreResult.Fail(Rain.aur);

        var helper = new PostgreSqlBackupHelper(model, Rain.tz);
        if (!helper.RestoreMultipleDatabases(path, out _))
            return BackupRestoreResult.Fail(Rain.auS);

        return BackupRestoreResult.Ok;
    }

    // ---- delete ----

    public static Task<BackupDeleteResult> DeleteAsync(string backupId)
    {
        return Task.Run(() =>
        {
            var basePath = BackupPathResolver.ResolveBackupBaseDir();
            var absPath  = ResolveBackupFilePath(basePath, backupId);
            if (absPath is null || !File.Exists(absPath)) return BackupDeleteResult.NotFound();

            File.Delete(absPath);
            BackupPathResolver.DeleteSidecar(absPath);
            return BackupDeleteResult.Deleted(backupId);
        });
    }
}
