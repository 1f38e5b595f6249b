/*
 * Carries out one configured file-system action as a migration step: creating, deleting, copying
 * or moving a file or directory, or running a caller-supplied delegate instead. ExecuteAsync picks
 * a private handler from OperationType, and the handlers read the shared SourcePath, TargetPath,
 * Recursive, Overwrite and SearchPattern properties. When SupportsRollback is true, the two delete
 * handlers rename the target to a timestamped backup path instead of removing it, and record the
 * pair in _preservedItems. RollbackAsync later walks that list newest-first and moves each backup
 * back to its original location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Steps
{
    /// <summary>
    /// Handles file system operations during migration such as creating, 
    /// copying, moving, or deleting directories and files.
    /// </summary>
    public class FileSystemMigrationStep : MigrationStepBase
    {
        private readonly string _name = "文件系统操作 | File system operation";
        /// <summary>
        /// Backups made by the delete handlers, in the order they were made; only
        /// DeleteDirectoryAsync and DeleteFileAsync add entries, so copy and move operations leave
        /// nothing for RollbackAsync to restore.
        /// </summary>
        private readonly List<DirectoryFilePair> _preservedItems = new();

        public override string Name => _name;
        public override MigrationStepType Type => MigrationStepType.FileSystem;

        /// <summary>
        /// Gets or sets the type of file system operation to perform.
        /// </summary>
        public FileSystemOperationType OperationType { get; set; }

        /// <summary>
        /// Gets or sets the source path for the operation (for copy/move operations).
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets or sets the target path for the operation.
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// Gets or sets whether the operation should be performed recursively (for directory operations).
        /// </summary>
        public bool Recursive { get; set; }

        /// <summary>
        /// Gets or sets whether existing files/directories should be overwritten.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Gets or sets the search pattern used when enumerating files.
        /// </summary>
        public string SearchPattern { get; set; }

        /// <summary>
        /// Gets or sets the custom operation delegate.
        /// </summary>
        public Func<IMigrationContext, Task<MigrationStepResult>> CustomFileSystemOperation { get; set; }

        public override async Task<MigrationStepResult> ExecuteAsync(IMigrationContext context)
        {
            // A set delegate replaces the whole switch, and it runs outside the try block, so any
            // exception it throws reaches the caller instead of becoming a Failure result.
            if (CustomFileSystemOperation != null)
            {
                ReportProgress(0, "执行自定义文件系统操作 Executing custom file operation");
                return await CustomFileSystemOperation(context);
            }

            try
            {
                ReportProgress(0, $"开始执行文件系统操作 Starting file system operation: {OperationType}");

                MigrationStepResult result;

                // Each handler returns a Failure result for missing or absent inputs, while
                // exceptions from System.IO calls, such as an existing target with Overwrite
                // false, fall through to the catch below.
                switch (OperationType)
                {
                    case FileSystemOperationType.CreateDirectory:
                        result = await CreateDirectoryAsync(context);
                        break;
                    case FileSystemOperationType.DeleteDirectory:
                        result = await DeleteDirectoryAsync(context);
                        break;
                    case FileSystemOperationType.CopyFile:
                        result = await CopyFileAsync(context);
                        break;
                    case FileSystemOperationType.MoveFile:
                        result = await MoveFileAsync(context);
                        break;
                    case FileSystemOperationType.DeleteFile:
                        result = await DeleteFileAsync(context);
                        break;
                    case FileSystemOperationType.CopyDirectory:
                        result = await CopyDirectoryAsync(context);
                        break;
                    case FileSystemOperationType.MoveDirectory:
                        result = await MoveDirectoryAsync(context);
                        break;
                    default:
                        // An unknown enum value returns before the completion progress, so only
                        // the initial 0% report is made.
                        return MigrationStepResult.Failure($"Unsupported file system operation: {OperationType}");
                }

                // The 100% report is sent only for success; a Failure result returned by a handler
                // is passed on without it.
                if (result.IsSuccess)
                {
                    ReportProgress(100, "文件系统操作完成 File system operation completed");
                }

                return result;
            }
            catch (Exception ex)
            {
                context.Logger.LogError(ex, "文件系统操作失败 File system operation failed: {OperationType}", OperationType);
                return MigrationStepResult.Failure($"文件系统操作失败 File system operation failed: {ex.Message}", ex);
            }
        }

        public override Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
        {
            try
            {
                context.Logger.LogInformation("开始回滚文件系统操作 Starting file system operation rollback: {OperationType}", OperationType);

                // Reversing restores later backups first, so the last deletion is undone first;
                // for example, deleting a file inside a directory and then the directory itself is
                // undone by restoring the directory and then the file.
                foreach (var item in _preservedItems.AsEnumerable().Reverse())
                {
                    try
                    {
                        // In each entry, TargetPath is the backup location and SourcePath is where
                        // the item lived before deletion, so each move below goes from backup to
                        // original.
                        if (item.IsDirectory)
                        {
                            if (Directory.Exists(item.TargetPath))
                            {
                                // Directory.Move has no overwrite option, so if something now
                                // exists at the original path the move throws and the inner catch
                                // logs it.
                                Directory.Move(item.TargetPath, item.SourcePath);
                            }
                        }
                        else
                        {
                            if (File.Exists(item.TargetPath))
                            {
                                // The overwrite argument true replaces any file recreated at the
                                // original path since the deletion.
                                File.Move(item.TargetPath, item.SourcePath, true);
                            }
                        }
                    }
                    catch (Exception restoreEx)
                    {
                        // A failed restore is logged and the loop goes on, so one bad entry does
                        // not stop the others from being restored.
                        context.Logger.LogWarning(restoreEx, "回滚时恢复路径失败 Failed to restore path during rollback: {Path}", item.SourcePath);
                    }
                }

                // A success result is returned once the loop ends, whether or not any individual
                // restore failed.
                return Task.FromResult(MigrationStepResult.Success("File system rollback not supported. Manual cleanup required."));
            }
            catch (Exception ex)
            {
                context.Logger.LogError(ex, "回滚文件系统操作失败 Failed to rollback file system operation");
                return Task.FromResult(MigrationStepResult.Failure($"回滚失败 Rollback failed: {ex.Message}", ex));
            }
        }

        private Task<MigrationStepResult> CreateDirectoryAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("目标路径未指定 Target path not specified"));
            }

            // An existing directory counts as success, so running the step again does not fail.
            if (Directory.Exists(TargetPath))
            {
                context.Logger.LogInformation("目录已存在 Directory already exists: {Path}", TargetPath);
                return Task.FromResult(MigrationStepResult.Success("创建目录完成 Directory exists"));
            }

            Directory.CreateDirectory(TargetPath);
            context.Logger.LogInformation("创建目录 Created directory: {Path}", TargetPath);

            return Task.FromResult(MigrationStepResult.Success("创建目录成功 Directory created: " + TargetPath));
        }

        private Task<MigrationStepResult> DeleteDirectoryAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("目标路径未指定 Target path not specified"));
            }

            // A missing target is treated as already deleted and reported as success.
            if (!Directory.Exists(TargetPath))
            {
                context.Logger.LogInformation("不存在目录 Directory does not exist: {Path}", TargetPath);
                return Task.FromResult(MigrationStepResult.Success("删除目录完成 Directory does not exist"));
            }

            if (SupportsRollback)
            {
                // The backup sits next to the original, so Directory.Move here is a rename within
                // the same parent; for example "data/cache" becomes "data/cache.velrano_backup_"
                // followed by a 14-digit timestamp.
                var backupPath = CreateBackupPath(TargetPath);
                Directory.Move(TargetPath, backupPath);
                _preservedItems.Add(new DirectoryFilePair
                {
                    SourcePath = TargetPath,
                    TargetPath = backupPath,
                    IsDirectory = true
                });
            }
            else
            {
                // With Recursive false, Directory.Delete throws for a non-empty directory, and
                // ExecuteAsync turns that into a Failure result.
                Directory.Delete(TargetPath, Recursive);
            }
            context.Logger.LogInformation("删除目录 Deleted directory: {Path}", TargetPath);

            return Task.FromResult(MigrationStepResult.Success("删除目录成功 Directory deleted: " + TargetPath));
        }

        private Task<MigrationStepResult> CopyFileAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源路径或目标路径未指定 Source or target path not specified"));
            }

            if (!File.Exists(SourcePath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源文件不存在 Source file not found: " + SourcePath));
            }

            // Path.GetDirectoryName gives an empty string or null for a bare file name or a root,
            // so the check below skips creating a parent in those cases.
            var targetDir = Path.GetDirectoryName(TargetPath);
            if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // With Overwrite false, File.Copy throws when the target already exists.
            File.Copy(SourcePath, TargetPath, Overwrite);
            context.Logger.LogInformation("复制文件 Copied file: {Source} -> {Target}", SourcePath, TargetPath);

            return Task.FromResult(MigrationStepResult.Success("复制文件成功 File copied: " + SourcePath + " -> " + TargetPath));
        }

        private Task<MigrationStepResult> MoveFileAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源路径或目标路径未指定 Source or target path not specified"));
            }

            if (!File.Exists(SourcePath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源文件不存在 Source file not found: " + SourcePath));
            }

            // The parent of the target is created first so that File.Move does not throw when the
            // folder is missing.
            var targetDir = Path.GetDirectoryName(TargetPath);
            if (!string.IsNullOrEmpty(targetDir) && !Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            // Moved files are not recorded in _preservedItems, so RollbackAsync cannot undo this
            // move.
            File.Move(SourcePath, TargetPath, Overwrite);
            context.Logger.LogInformation("移动文件 Moved file: {Source} -> {Target}", SourcePath, TargetPath);

            return Task.FromResult(MigrationStepResult.Success("移动文件成功 File moved: " + SourcePath + " -> " + TargetPath));
        }

        private Task<MigrationStepResult> DeleteFileAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("目标路径未指定 Target path not specified"));
            }

            if (!File.Exists(TargetPath))
            {
                context.Logger.LogInformation("不存在文件 File does not exist: {Path}", TargetPath);
                return Task.FromResult(MigrationStepResult.Success("删除文件完成 File does not exist"));
            }

            if (SupportsRollback)
            {
                var backupPath = CreateBackupPath(TargetPath);
                // The backup move uses no overwrite flag, so it throws if a file with the same
                // backup name already exists.
                File.Move(TargetPath, backupPath);
                _preservedItems.Add(new DirectoryFilePair
                {
                    SourcePath = TargetPath,
                    TargetPath = backupPath,
                    IsDirectory = false
                });
            }
            else
            {
                File.Delete(TargetPath);
            }
            context.Logger.LogInformation("删除文件 Deleted file: {Path}", TargetPath);

            return Task.FromResult(MigrationStepResult.Success("删除文件成功 File deleted: " + TargetPath));
        }

        /// <summary>
        /// Directory contents are copied by CopyDirectoryRecursive; nothing is recorded for
        /// rollback.
        /// </summary>
        private Task<MigrationStepResult> CopyDirectoryAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源路径或目标路径未指定 Source or target path not specified"));
            }

            if (!Directory.Exists(SourcePath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源目录不存在 Source directory not found: " + SourcePath));
            }

            // 递归复制目录
            //
            // Copy Directory recursively
            CopyDirectoryRecursive(SourcePath, TargetPath, Recursive);

            context.Logger.LogInformation("复制目录 Copied directory: {Source} -> {Target}", SourcePath, TargetPath);

            return Task.FromResult(MigrationStepResult.Success("复制目录成功 Directory copied: " + SourcePath + " -> " + TargetPath));
        }

        private Task<MigrationStepResult> MoveDirectoryAsync(IMigrationContext context)
        {
            if (string.IsNullOrWhiteSpace(SourcePath) || string.IsNullOrWhiteSpace(TargetPath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源路径或目标路径未指定 Source or target path not specified"));
            }

            if (!Directory.Exists(SourcePath))
            {
                return Task.FromResult(MigrationStepResult.Failure("源目录不存在 Source directory not found: " + SourcePath));
            }

            // Unlike the file handlers, this one does not create the target's parent directory,
            // and Directory.Move throws if TargetPath already exists.
            Directory.Move(SourcePath, TargetPath);
            context.Logger.LogInformation("移动目录 Moved directory: {Source} -> {Target}", SourcePath, TargetPath);

            return Task.FromResult(MigrationStepResult.Success("移动目录成功 Directory moved: " + SourcePath + " -> " + TargetPath));
        }

        /// <summary>
        /// Copies the files in sourceDir that match SearchPattern, or all files when it is null,
        /// into targetDir, then descends into subdirectories only when recursive is true.
        /// </summary>
        private void CopyDirectoryRecursive(string sourceDir, string targetDir, bool recursive)
        {
            var dir = new DirectoryInfo(sourceDir);
            // This check repeats the one in CopyDirectoryAsync for the top call, and also covers
            // nested calls.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("源目录不存在 Source directory not found: " + sourceDir);
            }

            // 创建目标目录
            //
            // Create target directory
            Directory.CreateDirectory(targetDir);

            // 复制文件
            //
            // Copy files
            var files = dir.GetFiles(SearchPattern ?? "*");
            // The files are copied into targetDir by name only, keeping the original file names.
            foreach (var file in files)
            {
                var targetFilePath = Path.Combine(targetDir, file.Name);
                // Overwrite applies to each file on its own, so with Overwrite false the first
                // name collision throws and stops the copy part way through.
                file.CopyTo(targetFilePath, Overwrite);
            }

            // 递归复制子目录
            //
            // Copy subdirectories recursively
            if (recursive)
            {
                // Every subdirectory is listed, because SearchPattern filters only files; a folder
                // whose name does not match the pattern is still copied.
                var subDirs = dir.GetDirectories();
                foreach (var subDir in subDirs)
                {
                    var targetSubDir = Path.Combine(targetDir, subDir.Name);
                    // Nested calls always pass true, so the top-level Recursive flag alone decides
                    // whether any depth below the first level is copied.
                    CopyDirectoryRecursive(subDir.FullName, targetSubDir, true);
                }
            }
        }

        /// <summary>
        /// Builds the backup name by appending a suffix and the local time to the second to the
        /// full path; for example "a.txt" becomes "a.txt.velrano_backup_" followed by 14 digits in
        /// year, month, day, hour, minute, second order.
        /// </summary>
        internal static string CreateBackupPath(string targetPath)
        {
            // InvariantCulture keeps the digits the same whatever the current culture is.
            var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            return targetPath + ".velrano_backup_" + timestamp;
        }
    }

    /// <summary>
    /// A record of one backup: SourcePath is the original location and TargetPath the backup, with
    /// IsDirectory choosing between the Directory and File move APIs during rollback.
    /// </summary>
    internal class DirectoryFilePair
    {
        public string SourcePath { get; set; } = string.Empty;
        public string TargetPath { get; set; } = string.Empty;
        public bool IsDirectory { get; set; }
    }
}
