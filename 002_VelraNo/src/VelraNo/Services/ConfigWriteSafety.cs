/*
 * Helpers for changing config files on disk. They keep a one-time backup beside each file, swap
 * content in through a sibling temp file, and restore from that backup only after the copy is
 * checked. FileSnapshotSet takes an in-memory copy of several files, so a multi-file change can be
 * rolled back later with Restore, including removing files that did not exist when the snapshot
 * was taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNo.Utils;

namespace VelraNo.Services
{
    internal static class ConfigWriteSafety
    {
        public static void BackupLegacyIfNeeded(string path, bool suppressBackup)
        {
            if (suppressBackup)
            {
                return;
            }

            BackupLegacyConfig(path);
        }

        public static void BackupLegacyConfig(string path)
        {
            var backupPath = path + VelraNoBackupService.ConfigBackupExtension;
            // An existing backup is never overwritten, so the first copy taken is kept even after
            // later writes.
            if (File.Exists(backupPath))
            {
                return;
            }

            // A missing source produces no backup, and a backup can still be made on a later call
            // once the file exists.
            if (!File.Exists(path))
            {
                return;
            }

            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.Copy(path, backupPath);
        }

        public static void WriteFileAtomically(string path, string content)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The content is written fully to "path.tmp" and then moved over the target, so the
            // target is replaced in one step rather than left half-written.
            var tempPath = path + ".tmp";
            File.WriteAllText(tempPath, content);
            File.Move(tempPath, path, overwrite: true);
        }

        public static bool RecoverFromLatestConfigBackup(string path)
        {
            var backupPath = path + VelraNoBackupService.ConfigBackupExtension;
            if (!File.Exists(backupPath))
            {
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The backup is copied to "path.restore" and checked there first. If that check
                // throws, the live config is left untouched.
                var restoredPath = path + ".restore";
                File.Copy(backupPath, restoredPath, overwrite: true);
                ValidateConfigText(restoredPath, path);
                File.Move(restoredPath, path, overwrite: true);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including invalid JSON, is logged at debug level and reported as
                // false instead of propagating.
                DebugLog.Log($"Config backup restore skipped: {path}: {ex.Message}", DebugLog.CategoryVelraNo, Models.LogLevel.Debug);
                return false;
            }
        }

        public static FileSnapshotSet Snapshot(params string[] paths)
        {
            return new FileSnapshotSet(paths);
        }

        private static void ValidateConfigText(string sourcePath, string destinationPath)
        {
            var content = File.ReadAllText(sourcePath);
            // Only a destination ending in .json is parsed. Other files just have to be readable
            // as text.
            if (string.Equals(Path.GetExtension(destinationPath), ".json", StringComparison.OrdinalIgnoreCase))
            {
                // The parse accepts comments and trailing commas. Malformed JSON throws, and a
                // bare null literal parses to null, which counts as empty.
                if (JsonNode.Parse(
                        content,
                        documentOptions: new JsonDocumentOptions
                        {
                            AllowTrailingCommas = true,
                            CommentHandling = JsonCommentHandling.Skip
                        }) == null)
                {
                    throw new InvalidDataException("JSON config backup payload is empty.");
                }
            }
        }
    }

    internal sealed class FileSnapshotSet
    {
        private readonly IReadOnlyList<(string Path, byte[]? Bytes)> _snapshots;

        public FileSnapshotSet(IEnumerable<string> paths)
        {
            // Duplicates are dropped by exact ordinal comparison, so paths that differ only in
            // case are captured twice. File contents are read now, when the set is built.
            _snapshots = paths
                .Distinct(StringComparer.Ordinal)
                .Select(path => (Path: path, Bytes: File.Exists(path) ? File.ReadAllBytes(path) : null))
                .ToList();
        }
        
        public void Restore()
        {
            foreach (var snapshot in _snapshots)
            {
                // A null capture means the file was absent, so restoring removes any file created
                // since.
                if (snapshot.Bytes == null)
                {
                    if (File.Exists(snapshot.Path))
                    {
                        File.Delete(snapshot.Path);
                    }

                    continue;
                }

                var directory = Path.GetDirectoryName(snapshot.Path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The same temp-then-move swap as WriteFileAtomically, using a .restore sibling.
                var tempPath = snapshot.Path + ".restore";
                File.WriteAllBytes(tempPath, snapshot.Bytes);
                File.Move(tempPath, snapshot.Path, overwrite: true);
            }
        }
    }
}
