using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace VelraNo.Utils
{
    // Symbolic links between a "current" location and a versioned folder or file.
    // CreateLink(linkPath, targetPath): linkPath becomes a link to targetPath.
    public static class LinkHelper
    {
        public static Task<bool> CreateLink(string linkPath, string targetPath, bool forceRecreate)
        {
            return Task.Run(() => Create(linkPath, targetPath, forceRecreate, isDirectory: true));
        }

        public static Task<bool> CreateFileLink(string linkPath, string targetPath, bool forceRecreate)
        {
            return Task.Run(() => Create(linkPath, targetPath, forceRecreate, isDirectory: false));
        }

        private static bool Create(string linkPath, string targetPath, bool forceRecreate, bool isDirectory)
        {
            try
            {
                // a link to nothing breaks whoever walks its folder (the Config backup's zip): it is made once the target is there
                if (isDirectory ? !Directory.Exists(targetPath) : !File.Exists(targetPath))
                {
                    DebugLog.Log($"[LinkHelper] {targetPath} does not exist, no link at {linkPath}");
                    return false;
                }

                FileSystemInfo existing = isDirectory ? new DirectoryInfo(linkPath) : new FileInfo(linkPath);
                if (existing.Exists || existing.LinkTarget != null)
                {
                    if (existing.LinkTarget != null &&
                        string.Equals(Path.GetFullPath(existing.LinkTarget, Path.GetDirectoryName(linkPath)!), Path.GetFullPath(targetPath), StringComparison.Ordinal) &&
                        !forceRecreate)
                    {
                        return true;
                    }

                    if (!forceRecreate && existing.LinkTarget == null)
                    {
                        DebugLog.Log($"[LinkHelper] {linkPath} exists and is not a link, leaving it");
                        return false;
                    }

                    if (existing.LinkTarget != null || existing is FileInfo)
                    {
                        existing.Delete();
                    }
                    else if (existing is DirectoryInfo dir && dir.GetFileSystemInfos().Length == 0)
                    {
                        dir.Delete();
                    }
                    else
                    {
                        DebugLog.Log($"[LinkHelper] {linkPath} is a non-empty folder, cannot replace it with a link");
                        return false;
                    }
                }

                var parent = Path.GetDirectoryName(linkPath);
                if (!string.IsNullOrEmpty(parent))
                {
                    Directory.CreateDirectory(parent);
                }

                try
                {
                    if (isDirectory)
                    {
                        Directory.CreateSymbolicLink(linkPath, targetPath);
                    }
                    else
                    {
                        File.CreateSymbolicLink(linkPath, targetPath);
                    }
                }
                catch (Exception ex) when (OperatingSystem.IsWindows())
                {
                    // Symbolic links need extra rights on Windows; fall back to a junction / hard link.
                    DebugLog.Log($"[LinkHelper] Symbolic link failed ({ex.Message}), using mklink");
                    var switchName = isDirectory ? "/J" : "/H";
                    using var process = Process.Start(new ProcessStartInfo("cmd.exe", $"/c mklink {switchName} \"{linkPath}\" \"{targetPath}\"")
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    });
                    process?.WaitForExit(10000);
                    return process is { HasExited: true, ExitCode: 0 };
                }

                DebugLog.Log($"[LinkHelper] Linked {linkPath} -> {targetPath}");
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[LinkHelper] Failed to link {linkPath} -> {targetPath}: {ex.Message}");
                return false;
            }
        }
    }
}
