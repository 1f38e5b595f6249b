/*
 * Runs create, restore and delete of backup archives on pool threads, and reports each outcome as
 * a result object rather than a thrown exception (except delete). CreateAsync checks the category
 * against BackupPathResolver.Categories, makes the category folder under the backup base directory
 * and sends the work to one per-kind creator: zipped folders for site and custom-service content,
 * helper-driven dumps for the database kinds. RestoreAsync and DeleteAsync both turn a backup id
 * into a file path through ResolveBackupFilePath. Restore picks its branch from the name of the
 * folder that holds the file, and for database kinds takes a full automatic backup before
 * restoring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;
using VelraNo.ViewModels.BackupItems;

namespace VelraNo.Services.Bridge;

/// <summary>
/// 备份的写操作（创建 / 还原 / 删除），供 BridgeServer 远程调用。
/// </summary>
public static class BridgeBackupWriteService
{
    /// <summary>
    /// Read again on every access, so each check and lookup sees the current list from
    /// BackupPathResolver.
    /// </summary>
    private static string[] Cats => BackupPathResolver.Categories;

    private static string BackupBaseDir() => BackupPathResolver.ResolveBackupBaseDir();

    // ---- create ----

    public static Task<BackupCreateResult> CreateAsync(string category, IReadOnlyList<string> ids)
    {
        // Everything inside the lambda is wrapped in try/catch, so a failure becomes a Fail result
        // carrying the exception message instead of a faulted task.
        return Task.Run(() =>
        {
            try
            {
                // The category is matched case-insensitively here. The output folder and the
                // switch both use the lowercased form, so "Runtime" and "runtime" end up in the
                // same folder.
                if (!Cats.Contains(category, StringComparer.OrdinalIgnoreCase))
                    return BackupCreateResult.Fail(daa.eqy.cdq() + category + daa.eqy.cdR()
                        + string.Join(daa.eqy.aHA(), Cats));

                var outputDir = Path.Combine(BackupBaseDir(), category.ToLowerInvariant());
                // Made before dispatch, so a category that passes the list check but matches no
                // branch still leaves an empty folder before the default Fail.
                Directory.CreateDirectory(outputDir);

                switch (category.ToLowerInvariant())
                {
                    case var c when c == daa.eqy.aJL():
                        return BackupCreateResult.Ok(CreateWebsitesBackup(outputDir));
                    case var c when c == daa.eqy.aJl():
                        return BackupCreateResult.Ok(CreateRuntimeBackup(outputDir, ids));
                    case var c when c == daa.eqy.aJM():
                        return BackupCreateResult.Ok(CreateCustomServicesBackup(outputDir, ids));
                    // Two lowercased values share the MySQL cluster path. The lowercased category
                    // is passed on so the helper sees the same name that the folder was made with.
                    case var c when c == daa.eqy.tZ() || c == daa.eqy.tY():
                        return BackupCreateResult.Ok(CreateMySqlClusterBackup(
                            category.ToLowerInvariant(), outputDir, ids));
                    case var c when c == daa.eqy.tz():
                        return BackupCreateResult.Ok(CreatePostgreSqlBackup(outputDir, ids));
                    default:
                        return BackupCreateResult.Fail(daa.eqy.cdr() + category);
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
        var root = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.ajW())!;
        var sourceDir = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.auG(), daa.eqy.Mm())!;
        var copyDir = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.auG(), daa.eqy.aug())!;
        // Copies one folder to a temporary location so that it can be zipped as its own archive.
        // The copy is removed after zipping.
        FolderHelper.CopyFolder(sourceDir, copyDir, true, false);
        // One ticks value is shared by both archive names, so the two zips from a single run carry
        // the same timestamp.
        var ticks = DateTime.Now.Ticks;
        var outputZip = Path.Combine(outputDir, $"{daa.eqy.auH()}{ticks}{daa.eqy.aJk()}");
        var copyZip = Path.Combine(outputDir, $"{daa.eqy.auh()}{ticks}{daa.eqy.aJk()}");
        ZipFile.CreateFromDirectory(root, outputZip);
        ZipFile.CreateFromDirectory(copyDir, copyZip);
        if (Directory.Exists(copyDir)) Directory.Delete(copyDir, true);
        // Only the name of the first archive is returned; the second zip is written beside it in
        // the same folder.
        return Path.GetFileName(outputZip);
    }

    private static string CreateRuntimeBackup(string outputDir, IReadOnlyList<string> ids)
    {
        // A null or empty ids list selects every website. Otherwise names are matched
        // case-insensitively, and unknown ids are simply dropped.
        var websites = DatabaseHelper.GetAllWebsites()
                                     .Where(w => ids != null && ids.Count > 0
                                         ? ids.Contains(w.Name, StringComparer.OrdinalIgnoreCase)
                                         : true)
                                     .ToList();
        // If no website produces a zip, the initial value returned by daa.eqy.Px() is what comes
        // back.
        var last = daa.eqy.Px();
        foreach (var w in websites)
        {
            // Sites with no public root path, or whose folder is missing, are skipped without
            // reporting them.
            if (string.IsNullOrEmpty(w.PublicRootPath) || !Directory.Exists(w.PublicRootPath)) continue;
            var safeName = BackupPathResolver.SanitizeFileNameComponent(w.Name);
            // Ticks are read per item, so each site's archive gets its own timestamp after its
            // sanitized name.
            var outputZip = Path.Combine(outputDir, $"{safeName}{daa.eqy.aeu()}{DateTime.Now.Ticks}{daa.eqy.aJk()}");
            ZipFile.CreateFromDirectory(w.PublicRootPath, outputZip);
            // Stores the unsanitized name with the zip. On restore, the item is found again
            // through BackupPathResolver.ResolveItemName.
            BackupPathResolver.WriteSidecar(outputZip, daa.eqy.aJl(), w.Name);
            last = Path.GetFileName(outputZip);
        }
        return last;
    }

    private static string CreateCustomServicesBackup(string outputDir, IReadOnlyList<string> ids)
    {
        var root = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.aJM(), daa.eqy.akS(), daa.eqy.aLN())!;
        // Supplied ids must be bare names: empty values, ".", "..", and anything that
        // Path.GetFileName would shorten (so anything with a separator) are removed, and ids with
        // no existing folder are skipped. With no ids, every subfolder of root is backed up, or
        // none if root is missing.
        IEnumerable<string> dirs = ids != null && ids.Count > 0
            ? ids.Where(v => !string.IsNullOrEmpty(v) && Path.GetFileName(v) == v && v != "." && v != "..")
                 .Select(v => Path.Combine(root, v)).Where(Directory.Exists)
            : (Directory.Exists(root) ? Directory.GetDirectories(root) : Enumerable.Empty<string>());

        var last = daa.eqy.Px();
        foreach (var dir in dirs)
        {
            var name = Path.GetFileName(dir);
            var safeName = BackupPathResolver.SanitizeFileNameComponent(name);
            var outputZip = Path.Combine(outputDir, $"{safeName}{daa.eqy.aeu()}{DateTime.Now.Ticks}{daa.eqy.aJk()}");
            ZipFile.CreateFromDirectory(dir, outputZip);
            BackupPathResolver.WriteSidecar(outputZip, daa.eqy.aJM(), name);
            last = Path.GetFileName(outputZip);
        }
        return last;
    }

    private static string CreateMySqlClusterBackup(string category, string outputDir,
        IReadOnlyList<string> ids)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(category);
        // With no running-instance JSON for this category, nothing is backed up and the fallback
        // string is returned.
        if (string.IsNullOrEmpty(json)) return daa.eqy.Px();

        if (JsonSerializer.Deserialize<MySQLConfigModel>(json) is not { } model) return daa.eqy.Px();

        var helper = new MySqlBackupHelper(model, category);
        // Given ids are used as database names without checking them. Otherwise all databases are
        // listed, and a null list becomes empty.
        var dbs = (ids != null && ids.Count > 0)
            ? ids.ToList()
            : helper.GetAllDatabase() ?? new List<string>();
        helper.BackupByDatabaseName(dbs);
        // The returned name is built from the category and the current ticks, not read back from
        // the helper.
        return $"{category}{daa.eqy.aeu()}{DateTime.Now.Ticks}{daa.eqy.aeV()}";
    }

    private static string CreatePostgreSqlBackup(string outputDir, IReadOnlyList<string> ids)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(daa.eqy.tz());
        if (string.IsNullOrEmpty(json)) return daa.eqy.Px();

        if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model) return daa.eqy.Px();

        var helper = new PostgreSqlBackupHelper(model, daa.eqy.tz());
        var dbs = (ids != null && ids.Count > 0)
            ? ids.ToList()
            : helper.GetAllDatabase() ?? new List<string>();
        helper.BackupByDatabaseName(dbs);
        // As with MySQL, the returned name is built from ticks rather than reported by the helper.
        return $"{daa.eqy.auI()}{DateTime.Now.Ticks}{daa.eqy.aeV()}";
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

                // The parent folder's name is the category that decides the restore branch. For
                // example, a file under base/runtime-like folder X goes to the branch whose value
                // equals X in lowercase.
                var folderName = Path.GetFileName(Path.GetDirectoryName(absPath) ?? daa.eqy.Px()) ?? daa.eqy.Px();
                // Backups in this one folder are refused for restore with a failure result.
                if (folderName.Equals(daa.eqy.aJL(), StringComparison.OrdinalIgnoreCase))
                    return BackupRestoreResult.Fail(daa.eqy.cdS());

                switch (folderName.ToLowerInvariant())
                {
                    case var c when c == daa.eqy.aJl():
                        return RestoreRuntimeFile(absPath);
                    case var c when c == daa.eqy.aJM():
                        return RestoreCustomServiceFile(absPath);
                    case var c when c == daa.eqy.tZ() || c == daa.eqy.tY():
                        // Takes a full backup of the current databases first. A failure there is
                        // only logged and the restore still goes ahead.
                        AutoBackupMySqlCluster(folderName.ToLowerInvariant(), basePath);
                        return RestoreMySqlClusterFile(folderName.ToLowerInvariant(), absPath);
                    case var c when c == daa.eqy.tz():
                        AutoBackupPgSql(basePath);
                        return RestorePostgreSqlFile(absPath);
                    default:
                        return BackupRestoreResult.Fail(daa.eqy.cdr() + folderName);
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
        // Sidecar files are never treated as backups, so they can't be restored or deleted on
        // their own.
        if (BackupPathResolver.IsSidecarFile(backupId)) return null;

        // A rooted id is accepted only if it sits somewhere under the backup base directory and
        // exists.
        if (Path.IsPathRooted(backupId) && IsUnderDir(basePath, backupId) && File.Exists(backupId)) return backupId;
        // Relative ids are tried in each category folder in list order, and the first existing
        // match wins. A candidate that escapes its category folder through ".." is rejected.
        foreach (var cat in Cats)
        {
            var candidate = Path.Combine(basePath, cat, backupId);
            if (IsUnderDir(Path.Combine(basePath, cat), candidate) && File.Exists(candidate)) return candidate;
        }
        return null;
    }

    private static bool IsUnderDir(string dir, string path)
    {
        // The trailing separator stops prefix matches between sibling folders: with dir "/b", root
        // becomes "/b/", so "/b/x.zip" passes but "/b2/x.zip" does not. The comparison ignores
        // case.
        var root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                   + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    private static BackupRestoreResult RestoreRuntimeFile(string absPath)
    {
        var itemName = BackupPathResolver.ResolveItemName(absPath);
        // Without a resolvable item name, the zip can't be tied to a website.
        if (string.IsNullOrEmpty(itemName)) return BackupRestoreResult.Fail(daa.eqy.aui() + Path.GetFileName(absPath));

        // Unlike the backup filter, this match on the website name is exact and case-sensitive.
        var website = DatabaseHelper.GetAllWebsites().FirstOrDefault(w => w.Name == itemName);
        if (website is null) return BackupRestoreResult.Fail(daa.eqy.auJ() + itemName);
        if (string.IsNullOrEmpty(website.PublicRootPath)) return BackupRestoreResult.Fail(daa.eqy.auj() + itemName + daa.eqy.auK());

        if (!Directory.Exists(website.PublicRootPath)) Directory.CreateDirectory(website.PublicRootPath);
        // Extraction overwrites matching files but leaves any existing files that are not in the
        // archive.
        ZipFile.ExtractToDirectory(absPath, website.PublicRootPath, overwriteFiles: true);
        return BackupRestoreResult.Ok;
    }

    private static BackupRestoreResult RestoreCustomServiceFile(string absPath)
    {
        var itemName = BackupPathResolver.ResolveItemName(absPath);
        if (string.IsNullOrEmpty(itemName)) return BackupRestoreResult.Fail(daa.eqy.auk() + Path.GetFileName(absPath));

        // The name is sanitized before it becomes a path part, and a name that sanitizes to empty
        // is rejected.
        var safe = BackupPathResolver.SanitizeFileNameComponent(itemName);
        if (string.IsNullOrEmpty(safe)) return BackupRestoreResult.Fail(daa.eqy.auL() + itemName);

        var dest = PathConvertor.GetFullPath(AppSettings.basePath, daa.eqy.aJM(), daa.eqy.akS(), daa.eqy.aLN(), safe)!;
        if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
        ZipFile.ExtractToDirectory(absPath, dest, overwriteFiles: true);
        return BackupRestoreResult.Ok;
    }

    private static void AutoBackupMySqlCluster(string category, string basePath)
    {
        try
        {
            // Makes sure the category folder exists before the helper writes its pre-restore
            // backup.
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
            DebugLog.Log(daa.eqy.aul() + category + daa.eqy.auM() + ex.Message,
                daa.eqy.aum(), daa.eqy.auN());
        }
    }

    private static BackupRestoreResult RestoreMySqlClusterFile(string category, string path)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(category);
        if (string.IsNullOrEmpty(json))
            return BackupRestoreResult.Fail(daa.eqy.aun() + category + daa.eqy.auO());

        if (JsonSerializer.Deserialize<MySQLConfigModel>(json) is not { } model)
            return BackupRestoreResult.Fail(daa.eqy.auo() + category + daa.eqy.auP());

        var helper = new MySqlBackupHelper(model, category);
        // The helper's success flag decides the result; the out value is thrown away.
        if (!helper.RestoreMultipleDatabases(path, out _))
            return BackupRestoreResult.Fail($"{category}{daa.eqy.aup()}");

        return BackupRestoreResult.Ok;
    }

    private static void AutoBackupPgSql(string basePath)
    {
        try
        {
            // Same pre-restore safety backup as the MySQL path. Exceptions are logged and never
            // stop the restore that follows.
            Directory.CreateDirectory(Path.Combine(basePath, daa.eqy.tz()));
            var (_, json) = MySqlBackupHelper.GetRunningDb(daa.eqy.tz());
            if (string.IsNullOrEmpty(json)) return;

            if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model) return;

            var helper = new PostgreSqlBackupHelper(model, daa.eqy.tz());
            var allDbs = helper.GetAllDatabase() ?? new List<string>();
            helper.BackupByDatabaseName(allDbs);
        }
        catch (Exception ex)
        {
            DebugLog.Log(daa.eqy.auQ() + ex.Message, daa.eqy.auq(),
                daa.eqy.auN());
        }
    }

    private static BackupRestoreResult RestorePostgreSqlFile(string path)
    {
        var (_, json) = MySqlBackupHelper.GetRunningDb(daa.eqy.tz());
        if (string.IsNullOrEmpty(json)) return BackupRestoreResult.Fail(daa.eqy.auR());

        if (JsonSerializer.Deserialize<PostgreSQLConfigModel>(json) is not { } model)
            return BackupRestoreResult.Fail(daa.eqy.aur());

        var helper = new PostgreSqlBackupHelper(model, daa.eqy.tz());
        // Only the boolean result is used; the out value is not looked at.
        if (!helper.RestoreMultipleDatabases(path, out _))
            return BackupRestoreResult.Fail(daa.eqy.auS());

        return BackupRestoreResult.Ok;
    }

    // ---- delete ----

    public static Task<BackupDeleteResult> DeleteAsync(string backupId)
    {
        return Task.Run(() =>
        {
            // Uses the same resolution as restore, so delete accepts the same ids and also refuses
            // sidecar files.
            var basePath = BackupPathResolver.ResolveBackupBaseDir();
            var absPath  = ResolveBackupFilePath(basePath, backupId);
            if (absPath is null || !File.Exists(absPath)) return BackupDeleteResult.NotFound();

            // There is no try/catch here, unlike create and restore, so an IO exception from
            // either delete faults the returned task.
            File.Delete(absPath);
            // The sidecar is removed after the archive, so the zip does not stay behind without
            // its name record.
            BackupPathResolver.DeleteSidecar(absPath);
            // Echoes the id as the caller gave it, not the resolved absolute path.
            return BackupDeleteResult.Deleted(backupId);
        });
    }
}
