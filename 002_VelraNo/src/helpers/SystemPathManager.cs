/*
 * Rebuilds the search path so that directories the app manages are placed before, after or among
 * the other entries according to a PathPriorityMode, and on Windows also sets machine-level
 * variables for installed PostgreSQL, MySQL and MariaDB. UpdateSystemEnvironment holds a
 * process-wide semaphore and runs four independent steps, gathering their failures into one
 * message. On Windows the current machine Path is split by ClassifyPathEntries into three ordered,
 * de-duplicated groups, which one of three builders concatenates before writing it back. On macOS
 * and Linux the environment variable is left alone; instead a marker-delimited block in a profile
 * file is replaced with one generated by CreateBlockLines. CollectManagedPaths supplies the
 * candidate directories for both routes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Helpers
{
    /// <summary>
    /// System path and environment variable manager
    /// </summary>
    public static class SystemPathManager
    {
    /// <summary>
    /// Single-slot gate, so only one caller at a time reads, reorders and writes the path or the
    /// profile file; otherwise two concurrent updates could interleave and one would overwrite the
    /// other's result.
    /// </summary>
    private static readonly SemaphoreSlim ProfileUpdateSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Relative path fragments that identify app-managed service folders.
        /// IsObsoleteBasePathBinDirectory uses them to recognise leftovers from an install root
        /// other than the current one. Path.Combine inserts the platform separator, so a fragment
        /// only matches entries written with that separator.
        /// </summary>
        private static readonly string[] ManagedPathMarkers =
        {
            Path.Combine("Cellar", "pgsql17", "current"),
            Path.Combine("Cellar", "php", "current"),
            Path.Combine("Cellar", "mysql80", "current"),
            Path.Combine("Cellar", "php-dev", "current"),
            Path.Combine("Cellar", "mariadb", "current"),
            Path.Combine("Cellar", "nodejs", "current"),
            Path.Combine("Cellar", "python"),
            Path.Combine("Cellar", "mysql"),
            Path.Combine("Cellar", "sqlite3"),
            Path.Combine("Cellar", "pgsql"),
            Path.Combine("Cellar", "mongodb"),
            Path.Combine("Cellar", "nodejs24"),
            Path.Combine("Cellar", "golang"),
            Path.Combine("Cellar", "golang126"),
            Path.Combine("Cellar", "redis"),
            Path.Combine("Cellar", "memcached")
        };

        /// <summary>
        /// Update system PATH
        /// </summary>
        /// <param name="mode">Path priority mode</param>
        /// <returns>(success, error message)</returns>
        public static (bool success, string? error) UpdateSystemEnvironment(PathPriorityMode mode = PathPriorityMode.VelraNoFirst)
        {
            // Wait blocks the calling thread. Release sits in the finally block, so the gate is
            // freed even if a step throws something the inner catches miss.
            ProfileUpdateSemaphore.Wait();
            try
            {
                // Each step below runs in its own try block, so a failure in one is recorded here
                // and the remaining steps still run.
                var errors = new List<string>();

                // 1. Update PATH
                try
                {
                    // On Windows this writes the machine Path, which can throw SecurityException
                    // when the process lacks rights; that case gets its own message.
                    UpdateNativeEnvironment(mode);
                }
                catch (System.Security.SecurityException)
                {
                    var error = "与 VelraNo 的规则冲突了, 请向 ";
                    DebugLog.Log("权限不足: " + error, "VelraNo", "DEBUG");
                    errors.Add(error);
                }
                catch (Exception ex)
                {
                    var error = "更新 PATH 失败: " + ex.Message;
                    DebugLog.Log(error, "VelraNo", "DEBUG");
                    errors.Add(error);
                }

                // 2. Setup PostgreSQL 17 default environment variables (Windows only)
                try
                {
                    // The three database setup methods return at once on non-Windows platforms, so
                    // on macOS and Linux only the PATH step can add an error.
                    SetupPostgreSQLEnvironment();
                }
                catch (Exception ex)
                {
                    var error = "设置 PostgreSQL 环境变量失败: " + ex.Message;
                    DebugLog.Log(error, "VelraNo", "DEBUG");
                    errors.Add(error);
                }

                // 3. Setup MySQL 8.0 default environment variables (Windows only)
                try
                {
                    SetupMySQLEnvironment();
                }
                catch (Exception ex)
                {
                    var error = "设置 MySQL 环境变量失败: " + ex.Message;
                    DebugLog.Log(error, "VelraNo", "DEBUG");
                    errors.Add(error);
                }

                // 4. Setup MariaDB default environment variables (Windows only)
                try
                {
                    SetupMariaDBEnvironment();
                }
                catch (Exception ex)
                {
                    var error = "设置 MariaDB 环境变量失败: " + ex.Message;
                    DebugLog.Log(error, "VelraNo", "DEBUG");
                    errors.Add(error);
                }

                // Failure messages are joined with newlines; for example, PATH and MariaDB
                // failures give two lines and success is false. Success is true only when all four
                // steps completed.
                if (errors.Count > 0)
                {
                    return (false, string.Join("\n", errors));
                }
                else
                {
                    return (true, null);
                }
            }
            finally
            {
                // Pairs with the Wait above; every exit from the try, including the early returns,
                // passes through here.
                ProfileUpdateSemaphore.Release();
            }
        }

        /// <summary>
        /// Native env: Update shell profile on macOS/Linux, or the PATH environment variable on Windows
        /// </summary>
    private static void UpdateNativeEnvironment(PathPriorityMode mode)
        {
            // When no candidate directories exist, nothing is written, so an existing path or
            // profile block is left unchanged rather than stripped.
            var managedPaths = CollectManagedPaths();
            if (!managedPaths.Any())
            {
                DebugLog.Log("没有可用的 VelraNo 托管路径，跳过 PATH 更新。", "PATH Update", "DEBUG");
                return;
            }

            // macOS and Linux take the profile-file route and return here; the code below runs
            // only on other platforms.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                DebugLog.Log($"通过 launchctl 设置 PATH 优先级 [{mode}]...", "PATH Update", "DEBUG");
                ApplyPathToLaunchctl(managedPaths, mode);

                DebugLog.Log($"成功通过 launchctl 设置 PATH 优先级 [{mode}]", "PATH Update", "DEBUG");
                DebugLog.Log("注意：PATH 更改将在下次 shell 会话时生效，新终端窗口可能需要几秒钟才能继承更改。", "PATH Update", "DEBUG");
                return;
            }

            // On Windows this resolves to the machine-level variable named "Path". A missing
            // variable reads as an empty string, so classification then works only from the
            // managed entries.
            var envTarget = GetEnvironmentVariableTarget();
            var variableName = GetPathVariableName();
            string currentPath = Environment.GetEnvironmentVariable(variableName, envTarget) ?? string.Empty;

            DebugLog.Log($"当前 PATH 优先级 [{mode}]...", "PATH Update", "DEBUG");

            // Build new PATH according to priority mode
            string newPath;
            // Unknown enum values fall back to the app-first ordering.
            switch (mode)
            {
                case PathPriorityMode.VelraNoFirst:
                    newPath = BuildPrioritizedPath(currentPath, managedPaths);
                    break;
                case PathPriorityMode.SystemFirst:
                    newPath = BuildSystemFirstPath(currentPath, managedPaths);
                    break;
                case PathPriorityMode.Fallback:
                    newPath = BuildFallbackPath(currentPath, managedPaths);
                    break;
                default:
                    newPath = BuildPrioritizedPath(currentPath, managedPaths);
                    break;
            }

            // Update the environment variable if path has changed
            if (newPath != currentPath)
            {
                // The write happens only when the rebuilt string differs, so a repeated call with
                // the same mode and directories makes no change.
                Environment.SetEnvironmentVariable(variableName, newPath, envTarget);
                DebugLog.Log($"成功设置 PATH 优先级 [{mode}]", "PATH Update", "DEBUG");
                DebugLog.Log("注意：PATH 更改将在下次 PHP-CLI 加载时生效。", "PATH Update", "DEBUG");
            }
            else
            {
                DebugLog.Log("PATH 已经是最新的，无需更新。", "PATH Update", "DEBUG");
            }
        }

        /// <summary>
        /// Builds the ordered list of candidate directories. On Windows it starts with fixed
        /// per-user locations under the roaming application data and user profile folders; on Unix
        /// it starts with per-user folders under home. It then appends base-path folders and
        /// service folders only if they exist on disk. Order matters, because ClassifyPathEntries
        /// keeps the first occurrence of each entry.
        /// </summary>
        private static List<ManagedPathEntry> CollectManagedPaths()
        {
            var basePath = AppSettings.basePath;
            var serverBasePath = Path.Combine(basePath, "Cellar");
            string currentUserProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var entries = new List<ManagedPathEntry>();

            // Windows entries use the two-argument constructor, which stores the first argument as
            // PathValue and the directory as ExpandedPath. These fixed entries are added whether
            // or not the directories exist.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var phpUserChoice = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SetVersion");
                entries.Add(new ManagedPathEntry("VelraNo PHP User Choice", phpUserChoice));

                var phpCliVersion = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TargetVersion", "opt", "bin");
                entries.Add(new ManagedPathEntry("VelraNo PHP CLI Version", phpCliVersion));

                var userBinPath = Path.Combine(currentUserProfilePath, "VelraNo", "bin");
                entries.Add(new ManagedPathEntry("VelraNo Private Bin", userBinPath));

                var userOptimalPath = Path.Combine(currentUserProfilePath, "mysql80", "bin");
                entries.Add(new ManagedPathEntry("VelraNo Private Optimal", userOptimalPath));

            }
            else
            {
                // Unix/Mac
                entries.Add(ManagedPathEntry.Create(Path.Combine(currentUserProfilePath, "VelraNo", "bin")));
                // These per-user Unix entries are also added without an existence check. The same
                // home-relative VelraNo bin folder is appended twice.
                entries.Add(ManagedPathEntry.Create(Path.Combine(currentUserProfilePath, "CaskData", "opt", "bin")));
                entries.Add(ManagedPathEntry.Create(Path.Combine(currentUserProfilePath, "CaskData", "brew", "opt", "bin")));
                entries.Add(ManagedPathEntry.Create(Path.Combine(currentUserProfilePath, "VelraNo", "bin")));
                entries.Add(ManagedPathEntry.Create(Path.Combine(currentUserProfilePath, "mysql80", "bin")));
            }

            // Base path bin (common to all platforms)
            AddIfExists(entries, Path.Combine(basePath, "bin"));

            // The base-path opt folder is a candidate only outside Windows.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                AddIfExists(entries, Path.Combine(basePath, "opt"));
            }

            // The php-dev opt folder is checked separately from the php-dev service entry added
            // below, so both can appear.
            string phpCliPath = Path.Combine(serverBasePath, "php-dev", "current", "opt");
            AddIfExists(entries, phpCliPath);

            // Each service contributes one entry only when its "current" folder exists. The calls
            // run in a fixed order, which becomes the relative order of those directories in the
            // generated path.
            AddServiceIfExists(entries, serverBasePath, "pgsql17");
            AddServiceIfExists(entries, serverBasePath, "php");
            AddServiceIfExists(entries, serverBasePath, "mysql80");
            AddServiceIfExists(entries, serverBasePath, "php-dev");
            AddServiceIfExists(entries, serverBasePath, "mariadb");
            AddServiceIfExists(entries, serverBasePath, "nodejs");

            return entries;
        }

        /// <summary>
        /// Appends the directory only when it exists at call time; a missing folder is silently
        /// skipped.
        /// </summary>
        private static void AddIfExists(List<ManagedPathEntry> entries, string path)
        {
            if (Directory.Exists(path))
            {
                entries.Add(ManagedPathEntry.Create(path));
            }
        }

        /// <summary>
        /// Prefers current/bin and falls back to current itself. For example, if
        /// Cellar/nodejs/current exists but has no bin folder, Cellar/nodejs/current is added.
        /// </summary>
        private static void AddServiceIfExists(List<ManagedPathEntry> entries, string serverBasePath, string serviceName)
        {
            string currentServicePath = Path.Combine(serverBasePath, serviceName, "current");
            if (!Directory.Exists(currentServicePath))
            {
                return;
            }

            string currentInternalPath = Path.Combine(currentServicePath, "bin");
            // Only one directory per service is ever added, never both current and current/bin.
            string versionedPath = Directory.Exists(currentInternalPath) ? currentInternalPath : currentServicePath;
            entries.Add(ManagedPathEntry.Create(versionedPath));
        }

        /// <summary>
        /// Set up PostgreSQL 17 default environment variable (points to the current installation directory)
        /// </summary>
        private static void SetupPostgreSQLEnvironment()
        {
            // The three setup methods below share this shape: work only on Windows, clear a stale
            // machine value, and then point the variable at the current install.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return; // Windows only

            // Machine-level variables need elevated rights to write, so the Set calls below can
            // throw; UpdateSystemEnvironment catches that.
            string? existingValue = Environment.GetEnvironmentVariable("PGSQL17", EnvironmentVariableTarget.Machine);

            // Remove a stale value that points to a missing directory outside the base path
            if (!string.IsNullOrEmpty(existingValue) && !existingValue.Contains(AppSettings.basePath, StringComparison.OrdinalIgnoreCase) && !Directory.Exists(existingValue))
            {
                // A value is cleared only when it is non-empty, does not contain the base path
                // text, and names a missing directory. A value inside the base path is kept even
                // if its folder is gone, because the next step may overwrite it.
                Environment.SetEnvironmentVariable("PGSQL17", null, EnvironmentVariableTarget.Machine);
                DebugLog.Log("移除无效的 PGSQL17 环境变量: " + existingValue, "VelraNo", "DEBUG");
                existingValue = null;
            }

            var pgsqlCurrentStrategyPath = Path.Combine(AppSettings.basePath, "Cellar", "pgsql17", "current");

            // Writes only when the install folder exists and the stored value differs by exact,
            // case-sensitive string comparison. A value differing only in letter case is therefore
            // rewritten.
            if (Directory.Exists(pgsqlCurrentStrategyPath) && existingValue != pgsqlCurrentStrategyPath)
            {
                Environment.SetEnvironmentVariable("PGSQL17", pgsqlCurrentStrategyPath, EnvironmentVariableTarget.Machine);
                DebugLog.Log("成功设置 PGSQL17 环境变量为: " + pgsqlCurrentStrategyPath, "VelraNo", "DEBUG");
            }
        }

        /// <summary>
        /// Set up MySQL 8.0 default environment variable (points to the current installation directory)
        /// </summary>
        private static void SetupMySQLEnvironment()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return; // Windows only

            // Same clear-then-set sequence as the PostgreSQL method, applied to the MYSQL80
            // variable.
            string? existingValue = Environment.GetEnvironmentVariable("MYSQL80", EnvironmentVariableTarget.Machine);

            // Remove a stale value that points to a missing directory outside the base path
            if (!string.IsNullOrEmpty(existingValue) && !existingValue.Contains(AppSettings.basePath, StringComparison.OrdinalIgnoreCase) && !Directory.Exists(existingValue))
            {
                Environment.SetEnvironmentVariable("MYSQL80", null, EnvironmentVariableTarget.Machine);
                DebugLog.Log("移除无效的 MYSQL80 环境变量: " + existingValue, "VelraNo", "DEBUG");
                existingValue = null;
            }

            var mysqlCurrentStrategyPath = Path.Combine(AppSettings.basePath, "Cellar", "mysql80", "current");

            if (Directory.Exists(mysqlCurrentStrategyPath) && existingValue != mysqlCurrentStrategyPath)
            {
                Environment.SetEnvironmentVariable("MYSQL80", mysqlCurrentStrategyPath, EnvironmentVariableTarget.Machine);
                DebugLog.Log("成功设置 MYSQL80 环境变量为: " + mysqlCurrentStrategyPath, "VelraNo", "DEBUG");
            }
        }

        /// <summary>
        /// Set up MariaDB default environment variable (points to the first version directory found)
        /// </summary>
        private static void SetupMariaDBEnvironment()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return; // Windows only

            // Same stale-value check as above. Unlike the other two methods, this variable points
            // to a subfolder found by a directory scan, not to the current folder.
            string? existingValue = Environment.GetEnvironmentVariable("MARIADB", EnvironmentVariableTarget.Machine);

            // Remove a stale value that points to a missing directory outside the base path
            if (!string.IsNullOrEmpty(existingValue) && !existingValue.Contains(AppSettings.basePath, StringComparison.OrdinalIgnoreCase) && !Directory.Exists(existingValue))
            {
                Environment.SetEnvironmentVariable("MARIADB", null, EnvironmentVariableTarget.Machine);
                DebugLog.Log("移除无效的 MARIADB 环境变量: " + existingValue, "VelraNo", "DEBUG");
                existingValue = null;
            }

            // Missing install folder means the variable is left as it is after the stale check.
            var mariadbCurrentStrategyPath = Path.Combine(AppSettings.basePath, "Cellar", "mariadb", "current");

            // Check if MariaDB is installed
            if (!Directory.Exists(mariadbCurrentStrategyPath))
                return;

            // Scan for available MariaDB versions
            var binPath = Path.Combine(mariadbCurrentStrategyPath, "Cellar", "mariadb", "bin");
            if (Directory.Exists(binPath))
            {
                // GetDirectories returns whatever subfolders exist under this nested bin path.
                // Only the first is used; when there are none, nothing is set.
                var versionDirs = Directory.GetDirectories(binPath);
                if (versionDirs.Length > 0)
                {
                    // Which folder comes first depends on the order the file system returns
                    // entries in; that order is not sorted here.
                    var winSqlBinPath = versionDirs[0];
                    if (existingValue != winSqlBinPath)
                    {
                        Environment.SetEnvironmentVariable("MARIADB", winSqlBinPath, EnvironmentVariableTarget.Machine);
                        DebugLog.Log("成功设置 MARIADB 环境变量为: " + winSqlBinPath, "VelraNo", "DEBUG");
                    }
                }
            }
        }

    /// <summary>
    /// Split PATH entries into Cellar paths, user VelraNo paths and other paths
    /// </summary>
    private static (List<string> prioritizedEntries, List<string> postSerBayEntries, List<string> nonVelraNoEntries) ClassifyPathEntries(
        string currentPath,
        List<ManagedPathEntry> managedPaths)
    {
        // Returns three lists for the builders. The first holds entries whose expanded text
        // contains the base path; the second holds per-user app folders; the third holds
        // everything else from the current path. Each list keeps first-seen order and drops
        // duplicates. Duplicates are judged by a comparer that ignores case on Windows only.
        var basePath = AppSettings.basePath;
        var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        // One HashSet per group blocks repeats within that group. Because the if/else chain places
        // each entry in a single group, a string is never listed twice overall.
        var pathComparer = GetPathEntryComparer();
        var prioritizedEntries = new HashSet<string>(pathComparer);
        var prePathEntries = new HashSet<string>(pathComparer);
        var nonVelraNoEntries = new HashSet<string>(pathComparer);
        var prioritizedList = new List<string>();
        var prePriorityList = new List<string>();
        var nonVelraNoList = new List<string>();

        // Managed entries are classified first, so they lead their group ahead of existing path
        // entries. Entries that match neither app test are not added to the third group, so a
        // managed directory outside both tests is dropped.
        foreach (var entry in managedPaths)
        {
            if (string.IsNullOrWhiteSpace(entry.PathValue))
            {
                continue;
            }

            // For example, with base path C:\VN, the Path
            // "C:\Windows;C:\VN\Cellar\php\current;C:\Windows" yields first group
            // [C:\VN\Cellar\php\current] and third group [C:\Windows]; the second C:\Windows is
            // discarded as a duplicate.
            if (IsVelraNoCellarPath(entry.PathValue, basePath))
            {
                if (prioritizedEntries.Add(entry.PathValue))
                {
                    prioritizedList.Add(entry.PathValue);
                }
            }
            else if (IsUserVelraNoPath(entry.PathValue, userProfilePath, applicationDataPath))
            {
                if (prePathEntries.Add(entry.PathValue))
                {
                    prePriorityList.Add(entry.PathValue);
                }
            }
        }

        // RemoveEmptyEntries plus the whitespace filter drop blanks such as the gap in "A;;B" or a
        // trailing separator.
        var currentEntries = currentPath
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Where(entry => !string.IsNullOrWhiteSpace(entry))
            .ToList();

        foreach (var entry in currentEntries)
        {
            // Stale app folders from another install root are dropped before grouping, so a
            // rewrite also removes them from the path.
            if (IsObsoleteBasePathBinDirectory(entry, basePath))
            {
                DebugLog.Log("移除已删除的 VelraNo 根 bin 路径: " + entry, "PATH Update", "DEBUG");
                continue;
            }

            if (IsVelraNoCellarPath(entry, basePath))
            {
                if (prioritizedEntries.Add(entry))
                {
                    prioritizedList.Add(entry);
                }
            }
            else if (IsUserVelraNoPath(entry, userProfilePath, applicationDataPath))
            {
                if (prePathEntries.Add(entry))
                {
                    prePriorityList.Add(entry);
                }
            }
            else if (nonVelraNoEntries.Add(entry))
            {
                nonVelraNoList.Add(entry);
            }
        }

        // The lists are returned, not the sets, because only the lists preserve insertion order.
        return (prioritizedList, prePriorityList, nonVelraNoList);
    }

    /// <summary>
    /// Build VelraNo-first PATH
    /// Order: VelraNo Cellar Paths + User VelraNo Paths + System Paths
    /// </summary>
    private static string BuildPrioritizedPath(
        string currentPath,
        List<ManagedPathEntry> managedPaths)
    {
        // The group order here is base-path entries, then per-user entries, then everything else.
        // The separator is ';' on Windows and ':' elsewhere.
        var (prioritizedEntries, prePriorityEntries, nonVelraNoEntries) = ClassifyPathEntries(currentPath, managedPaths);
        var finalPath = new List<string>();
        finalPath.AddRange(prioritizedEntries);
        finalPath.AddRange(prePriorityEntries);
        finalPath.AddRange(nonVelraNoEntries);

        return string.Join(Path.PathSeparator.ToString(), finalPath);
    }

    /// <summary>
    /// Build system-first PATH
    /// Order: System Paths + VelraNo Cellar Paths + User VelraNo Paths
    /// </summary>
    private static string BuildSystemFirstPath(
        string currentPath,
        List<ManagedPathEntry> managedPaths)
    {
        // Same classification, but the existing non-app entries come first, followed by base-path
        // then per-user entries.
        var (prioritizedEntries, prePriorityEntries, nonVelraNoEntries) = ClassifyPathEntries(currentPath, managedPaths);

        var finalPath = new List<string>();
        finalPath.AddRange(nonVelraNoEntries);
        finalPath.AddRange(prioritizedEntries);
        finalPath.AddRange(prePriorityEntries);

        return string.Join(Path.PathSeparator.ToString(), finalPath);
    }

    /// <summary>
    /// Build fallback PATH
    /// Order: System Paths + User VelraNo Paths + VelraNo Cellar Paths
    /// </summary>
    private static string BuildFallbackPath(
        string currentPath,
        List<ManagedPathEntry> managedPaths)
    {
        // Differs from the system-first ordering only by putting per-user entries before base-path
        // entries.
        var (prioritizedEntries, prePriorityEntries, nonVelraNoEntries) = ClassifyPathEntries(currentPath, managedPaths);

        var finalPath = new List<string>();
        finalPath.AddRange(nonVelraNoEntries);
        finalPath.AddRange(prePriorityEntries);
        finalPath.AddRange(prioritizedEntries);

        return string.Join(Path.PathSeparator.ToString(), finalPath);
    }

    /// <summary>
    /// A case-insensitive substring test on the expanded entry, so "%X%\tools" counts when %X%
    /// expands to text containing the base path. Any entry whose text contains the base path
    /// anywhere matches.
    /// </summary>
    private static bool IsVelraNoCellarPath(string pathEntry, string basePath)
    {
        return Environment.ExpandEnvironmentVariables(pathEntry).Contains(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Detects PATH entries that refer to VelraNo binaries that no longer exist.
    /// These are entries outside the current base path that look like VelraNo bin folders.
    /// </summary>
    private static bool IsObsoleteBasePathBinDirectory(string pathEntry, string basePath)
    {
        // True means the entry should be removed. It requires all three: the entry is outside the
        // current base path, it looks app-managed, and it does not exist on disk.
        string expandedPath = Environment.ExpandEnvironmentVariables(pathEntry);
        if (expandedPath.Contains(basePath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        bool looksManaged = false;
        // For example, with base path C:\VN, the entry D:\old\Cellar\php\current contains the
        // marker Cellar\php\current; if D:\old\... is missing, the method returns true.
        foreach (string marker in ManagedPathMarkers)
        {
            if (expandedPath.Contains(marker, StringComparison.OrdinalIgnoreCase))
            {
                looksManaged = true;
                break;
            }
        }

        if (!looksManaged)
        {
            // Trailing separators are trimmed first, so that "C:\Tools\VelraNo\bin\" still yields
            // "bin" as its last segment.
            string trimmedPath = expandedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string folderName = Path.GetFileName(trimmedPath);
            string? parentPath = Path.GetDirectoryName(trimmedPath);
            // Second recognition rule: a folder named bin whose parent name contains "VelraNo",
            // ignoring case, such as C:\Tools\VelraNo\bin.
            if (string.Equals(folderName, "bin", StringComparison.OrdinalIgnoreCase)
                && parentPath != null
                && Path.GetFileName(parentPath).Contains("VelraNo", StringComparison.OrdinalIgnoreCase))
            {
                looksManaged = true;
            }
        }

        if (!looksManaged)
        {
            return false;
        }

        // Entries that look managed but still exist are kept, so only missing folders are pruned.
        if (!Directory.Exists(expandedPath))
        {
            DebugLog.Log("检测到不存在的 VelraNo 路径: " + pathEntry, "PATH Update", "DEBUG");
            return true;
        }

        return false;
    }

    /// <summary>
    /// Recognises per-user app folders. It checks two literal unexpanded tokens first, and then
    /// tests whether the expanded entry contains any of several user-profile or roaming-data roots.
    /// All tests are case-insensitive substring checks.
    /// </summary>
    private static bool IsUserVelraNoPath(string pathEntry, string userProfilePath, string applicationDataPath)
    {
        // The literal check catches entries still written with variables and a backslash, before
        // expansion changes their text.
        if (pathEntry.Contains("%APPDATA%\\VelraNo", StringComparison.OrdinalIgnoreCase)
            || pathEntry.Contains("%USERPROFILE%\\VelraNo", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        string expandedPath = Environment.ExpandEnvironmentVariables(pathEntry);
        // Roots are rebuilt on every call from the folder paths passed in. The list contains one
        // repeated root, which has no effect on an Any test.
        var userRoots = new[]
        {
            Path.Combine(applicationDataPath, "SetVersion"),
            Path.Combine(applicationDataPath, "TargetVersion"),
            Path.Combine(userProfilePath, "VelraNo"),
            Path.Combine(userProfilePath, "mysql80"),
            Path.Combine(userProfilePath, "VelraNo"),
            Path.Combine(userProfilePath, "CaskData"),
            Path.Combine(userProfilePath, "CaskData", "brew")
        };

        // Substring matching means an entry below a root, such as <profile>\CaskData\opt\bin, also
        // matches.
        return userRoots.Any(root => expandedPath.Contains(root, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Windows writes the machine-wide variable; elsewhere the user scope is used. On Windows this
    /// needs administrative rights.
    /// </summary>
    private static EnvironmentVariableTarget GetEnvironmentVariableTarget()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? EnvironmentVariableTarget.Machine
            : EnvironmentVariableTarget.User;
    }

    /// <summary>
    /// Windows stores the variable as "Path", while Unix-like systems use "PATH", where names are
    /// case-sensitive.
    /// </summary>
    private static string GetPathVariableName()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? "Path"
            : "PATH";
    }

    /// <summary>
    /// Immutable pair of a value used for path classification and the directory text used when
    /// generating the shell block. Create sets both to the same string; the two-argument
    /// constructor sets them separately.
    /// </summary>
    private readonly struct ManagedPathEntry
    {
        public ManagedPathEntry(string pathValue, string expandedPath)
        {
            PathValue = pathValue;
            ExpandedPath = expandedPath;
        }

        public string PathValue { get; }

        public string ExpandedPath { get; }

        /// <summary>
        /// Builds an entry whose PathValue and ExpandedPath are the same, unmodified text.
        /// </summary>
        public static ManagedPathEntry Create(string candidatePath)
        {
            return new ManagedPathEntry(candidatePath, candidatePath);
        }
    }

    /// <summary>
    /// Rewrites the profile file: it reads the existing lines, removes an earlier marker block,
    /// appends a freshly generated one and writes the file back. The LaunchAgents location is used
    /// only if that file already exists; otherwise the file under ~/VelraNo is created or updated.
    /// </summary>
    private static void ApplyPathToLaunchctl(IReadOnlyList<ManagedPathEntry> managedPaths, PathPriorityMode mode)
    {
        string homeDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string preferredProfilePath = Path.Combine(homeDirectory, "Library", "LaunchAgents", "VelraNo.PathPriority.plist");
        string defaultProfilePath = Path.Combine(homeDirectory, "VelraNo", "VelraNo.PathPriority.plist");

        // Use the preferred profile if it exists, otherwise the default one
        string profileScriptPath = File.Exists(preferredProfilePath) ? preferredProfilePath : defaultProfilePath;

        // A missing file is treated as empty, so the first run produces a file holding only the
        // new block.
        var lines = File.Exists(profileScriptPath)
            ? new List<string>(File.ReadAllLines(profileScriptPath))
            : new List<string>();

        // These marker strings must stay identical to the ones written by CreateBlockLines, or
        // older blocks would no longer be found and would pile up.
        const string startMarker = "# >>> VelraNo PATH initialize >>>";
        const string endMarker = "# <<< VelraNo PATH initialize <<<";
        int startIdx = -1;
        int endIdx = -1;

        // The scan stops at the first end marker. A start marker seen after that is ignored, and
        // if the end comes before any start, no block is removed.
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i].Contains(startMarker))
            {
                startIdx = i;
            }
            else if (lines[i].Contains(endMarker))
            {
                endIdx = i;
                break;
            }
        }

        // A block is removed only when both markers are found. For example, with start at index 3
        // and end at index 9, seven lines are removed.
        if (startIdx >= 0 && endIdx >= 0)
        {
            // Blank lines directly after the removed block are also dropped, so repeated rewrites
            // do not collect empty lines.
            lines.RemoveRange(startIdx, endIdx - startIdx + 1);

            // Remove empty lines left behind
            while (startIdx < lines.Count && string.IsNullOrWhiteSpace(lines[startIdx]))
            {
                lines.RemoveAt(startIdx);
            }
        }

        var newBlock = CreateBlockLines(managedPaths, mode, homeDirectory);

        // A file holding nothing but whitespace is replaced by the block alone, with no leading
        // blank line.
        if (lines.Count == 0 || lines.All(string.IsNullOrWhiteSpace))
        {
            lines.Clear();
            lines.AddRange(newBlock);
        }
        else
        {
            // Adds one blank line to separate existing content from the new block, but only when
            // the last line is not already blank.
            if (!string.IsNullOrWhiteSpace(lines[lines.Count - 1]))
            {
                lines.Add(string.Empty);
            }
            lines.AddRange(newBlock);
        }

        // Creates the parent folder, such as ~/VelraNo when the default location is used;
        // otherwise WriteAllLines would fail on a first run.
        Directory.CreateDirectory(Path.GetDirectoryName(profileScriptPath)!);
        File.WriteAllLines(profileScriptPath, lines);
        DebugLog.Log($"成功更新环境变量至: {profileScriptPath}", "PATH Update", "DEBUG");
    }

    /// <summary>
    /// Generates the marker-delimited shell text: header comments, a variable holding the base
    /// path, then one command that sets PATH. The managed directories are split into base-path
    /// entries and other entries, and the mode decides their order and whether they go before or
    /// after the existing PATH.
    /// </summary>
    private static List<string> CreateBlockLines(IReadOnlyList<ManagedPathEntry> managedPaths, PathPriorityMode mode, string homeDirectory)
    {
        var block = new List<string>();
        string basePath = AppSettings.basePath;

        block.Add("# >>> VelraNo PATH initialize >>>");
        block.Add($"# PATH Priority Mode: {mode}");
        block.Add($"# Updated at {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        block.Add(string.Empty);

        // Display-only comment text: when the base path is under home, the home prefix is shown as
        // ~.
        string pathDisplay = basePath.Replace(homeDirectory, "~");
        block.Add("# VelraNo base directory: \"" + pathDisplay + "\"");
        block.Add("HOME_VELRANO_DIRECTORY=\"" + basePath + "\"");
        block.Add(string.Empty);

        // Build PATH entries
        var pathEntries = new List<string>();
        var nonVelraNoPaths = new List<string>();

        foreach (var entry in managedPaths)
        {
            if (string.IsNullOrWhiteSpace(entry.ExpandedPath))
                continue;

            // The base path is replaced before home on purpose. For example, with home /home/u and
            // base path /home/u/VN, /home/u/VN/bin becomes $HOME_VELRANO_DIRECTORY/bin; replacing
            // home first would turn it into $HOME/VN/bin and the base-path replacement would never
            // match.
            string displayPath = entry.ExpandedPath.Replace(basePath, "$HOME_VELRANO_DIRECTORY").Replace(homeDirectory, "$HOME");

            // This split is a case-sensitive substring test on the raw path, unlike the
            // case-insensitive test used on Windows.
            if (entry.ExpandedPath.Contains(basePath, StringComparison.Ordinal))
            {
                pathEntries.Add(displayPath);
            }
            else
            {
                nonVelraNoPaths.Add(displayPath);
            }
        }

        // Build the final PATH based on priority mode
        var finalPathEntries = new List<string>();

        // For the app-first and system-first modes, base-path entries are listed first; for
        // fallback, the other entries are listed first. The mode is also used again below to
        // decide whether the whole list goes before or after the existing PATH.
        switch (mode)
        {
            case PathPriorityMode.VelraNoFirst:
                block.Add("# VelraNo paths (highest priority)");
                finalPathEntries.AddRange(pathEntries);

                if (nonVelraNoPaths.Any())
                {
                    block.Add("# Other paths");
                    finalPathEntries.AddRange(nonVelraNoPaths);
                }
                break;

            case PathPriorityMode.SystemFirst:
                block.Add("# System paths (highest priority)");
                finalPathEntries.AddRange(pathEntries);

                if (nonVelraNoPaths.Any())
                {
                    block.Add("# Other paths");
                    finalPathEntries.AddRange(nonVelraNoPaths);
                }
                break;

            // Modes not covered by the cases add no comment lines and leave the list empty, which
            // still yields a command with an empty segment.
            case PathPriorityMode.Fallback:
                if (nonVelraNoPaths.Any())
                {
                    block.Add("# Other paths");
                    finalPathEntries.AddRange(nonVelraNoPaths);
                }
                block.Add("# VelraNo paths (low priority)");
                finalPathEntries.AddRange(pathEntries);
                break;
        }

        block.Add(string.Empty);

        // Linux has neither path_helper nor launchctl: the shell that sources the block exports PATH itself
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            // For example, the entries [$HOME_VELRANO_DIRECTORY/bin, $HOME/VelraNo/bin] in
            // app-first mode give: export
            // PATH="$HOME_VELRANO_DIRECTORY/bin:$HOME/VelraNo/bin:$PATH". The other modes append
            // the list after $PATH instead.
            block.Add(mode == PathPriorityMode.VelraNoFirst
                ? "export PATH=\"" + string.Join(":", finalPathEntries) + ":$PATH\""
                : "export PATH=\"$PATH:" + string.Join(":", finalPathEntries) + "\"");
        }
        // Generate single launchctl setenv command with fallback to path_helper output
        else if (mode == PathPriorityMode.VelraNoFirst)
        {
            // path_helper -s prints a line like PATH="..."; awk splits on double quotes and prints
            // the quoted value. If that value is empty, the shell's current $PATH is used. The
            // managed entries are then placed before this base value with launchctl setenv.
            block.Add("__velrano_system_path=\"$(/usr/libexec/path_helper -s | awk -F'\"' '/PATH=/ {print $2}')\"; if [ -z \"$__velrano_system_path\" ]; then __velrano_system_path=\"$PATH\"; fi; /bin/launchctl setenv PATH \"" + string.Join(":", finalPathEntries) + ":$__velrano_system_path\"");
        }
        else
        {
            // Same base-path lookup, with the managed entries placed after the system value for
            // every mode other than app-first.
            block.Add("__velrano_system_path=\"$(/usr/libexec/path_helper -s | awk -F'\"' '/PATH=/ {print $2}')\"; if [ -z \"$__velrano_system_path\" ]; then __velrano_system_path=\"$PATH\"; fi; /bin/launchctl setenv PATH \"$__velrano_system_path:" + string.Join(":", finalPathEntries) + "\"");
        }

        block.Add(string.Empty);
        block.Add("# <<< VelraNo PATH initialize <<<");

        return block;
    }

    /// <summary>
    /// Windows path entries are matched ignoring case, so C:\Tools and c:\tools are treated as one
    /// entry; elsewhere matching is exact.
    /// </summary>
    private static StringComparer GetPathEntryComparer()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.Ordinal;
    }
}
}
