/*
 * Installs and removes versioned service packages and keeps the surrounding files, links, PATH and
 * database rows consistent with what is on disk. GetExtractPath turns a service name and major
 * version into three paths: the package home, the extraction directory and the config home.
 * Install and uninstall both read these paths, as do the link helpers. InstallPackage extracts a
 * 7-Zip archive first, then writes command scripts and generates config at the same time,
 * refreshes PATH and marks the `services` row installed. UnInstallPackage clears that row before
 * it deletes files. The later steps query which versions are still installed, so links, shims and
 * empty home directories are removed only when none remain. The instance fields are set once in
 * the constructor and read by every instance method.
 */
using Microsoft.Data.Sqlite;
using VelraNo.Extensions;
using VelraNo.ViewModels;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Utils;
using VelraNo.Services;
using VelraNo.Helpers;
using VelraNo.ReferenceMessages;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Channels;
using System.Text;
using VelraNo.ServiceProcessManager;
using SharpCompress.Common;
using VelraNo.ConfigHelper;
using System.Runtime.InteropServices;
using Avalonia.Threading;

namespace VelraNo.PackageManager;

public class PackageInstaller
{
    /// <summary>
    /// Compared against the lowercased service name. Membership means the service gets a `current`
    /// link under its package home and a versioned extraction directory, unless DevSupportServices
    /// overrides it later in GetExtractPath.
    /// </summary>
    private static readonly string[] ClientModuleNames = new string[]
    {
        "php", "php74", "php73", "php72", "php71", "php70", "php56", "php55", "php54", "php53",
        "python", "python27", "python32", "python33", "python34", "python35", "python36", "python37", "python38", "python39",
        "python310", "python311", "python312", "python313", "node", "hhvm", "golang", "ruby", "rust"
    };

    /// <summary>
    /// Services extracted without a version subdirectory. GetExtractPath checks this list after
    /// ClientModuleNames, so "node", "golang", "ruby" and "rust", which appear in both lists, end
    /// up unversioned.
    /// </summary>
    private static readonly string[] DevSupportServices = new string[]
    {
        "frp", "nodejs", "node", "go", "golang", "ruby", "rust", "vscode", "cursor", "ssl", "frankenphp", "trafficserver", "varnish", "redis", "memcached"
    };

    /// <summary>
    /// Decides whether the config home is a per-service directory under BinsPath rather than the
    /// shared MainConfigPath. It also contains "nodejs" and "go", which are not client modules, so
    /// NeedEtcCurrent is false for them even though they get a BinsPath config home.
    /// </summary>
    private static readonly string[] ClientModulesRequireBoth = new string[]
    {
        "php", "php74", "php73", "php72", "php71", "php70", "php56", "php55", "php54", "php53",
        "python", "python27", "python32", "python33", "python34", "python35", "python36", "python37", "python38", "python39",
        "python310", "python311", "python312", "python313", "node", "hhvm", "nodejs", "go", "ruby", "rust"
    };

    /// <summary>
    /// These services use a different layout: the package home is HomePath/packages and extraction
    /// goes under PackagesPath/basePath instead of the per-service package directory.
    /// </summary>
    private static readonly string[] StandaloneDirectoryStructureModules = new string[]
    {
        "elasticsearch",
        "opensearch"
    };


    /// <summary>
    /// 服务名称
    /// </summary>
    private string serviceName;

    /// <summary>
    /// 服务主版本
    /// </summary>
    private string majorVersion;

    /// <summary>
    /// 服务指定版本
    /// </summary>
    private string? fullVersion;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="serviceName"></param>
    /// <param name="majorVersion"></param>
    public PackageInstaller(string serviceName, string majorVersion, string? fullVersion = null)
    {
        // None of the values are validated. serviceName must be non-null because most members call
        // ToLower or Equals on it.
        this.serviceName = serviceName;
        this.majorVersion = majorVersion;
        this.fullVersion = fullVersion;
    }


    /// <summary>
    /// 判断是否需要创建 Bin 的为 packages/$NAME/current 软链接
    /// </summary>
    /// <param name="serviceName"></param>
    /// <returns></returns>
    public static bool NeedPackageCurrent(string serviceName)
    {
        // The match is case-insensitive because of ToLower, so "PHP74" and "php74" both return
        // true.
        return ClientModuleNames.Contains(serviceName.ToLower());
    }

    /// <summary>
    /// 判断是否需要创建 Bin 的为 etc/$NAME/current 软链接
    /// </summary>
    /// <param name="serviceName"></param>
    /// <returns></returns>
    public static bool NeedEtcCurrent(string serviceName)
    {
        // Needs membership in both lists. Every ClientModuleNames entry is also in
        // ClientModulesRequireBoth except "golang", so this is true for all client modules except
        // "golang".
        return ClientModuleNames.Contains(serviceName.ToLower())
            && ClientModulesRequireBoth.Contains(serviceName.ToLower());
    }



    /// <summary>
    /// 返回当前服务版本的目录结构
    /// </summary>
    /// <param name="ServiceName">服务名称</param>
    /// <param name="MajorVersion">主版本编号</param>
    /// <returns></returns>
    public static string[] GetExtractPath(string ServiceName, string MajorVersion)
    {
        // Slot 0 is the package home, slot 1 the extraction directory and slot 2 the config home.
        // Later rules overwrite slot 1, and a null-coalescing assignment after the checks fills it
        // only when no rule matched.
        var path = new string[3];

        // 包解压到服务管理器启动二进制的位置（ServiceConfigData.VelraNoPackagePath: <程序上一级>/package/<svc>[/<ver>]）
        var PackagesPath = new ServiceConfigData().VelraNoPackagePath;
        // Default package home: the package path from ServiceConfigData joined with the service
        // name as given, with no lowercasing.
        path[0] = Path.Combine(PackagesPath, ServiceName);

        // 对于特殊目录结构的服务，需要加上 home 目录
        if (StandaloneDirectoryStructureModules.Contains(ServiceName.ToLower()))
        {
            // The standalone branch replaces both the home and the extraction path. Neither
            // service is in the later lists, so its slot 1 survives the fallback. Elasticsearch
            // gets an extra "elasticsearch" folder; opensearch extracts straight into
            // PackagesPath/basePath.
            path[0] = Path.Combine(AppSettings.HomePath, "packages");
            path[1] = ServiceName.Equals("elasticsearch", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(AppSettings.PackagesPath, AppSettings.basePath, "elasticsearch") // 保持 root 目录
                : Path.Combine(AppSettings.PackagesPath, AppSettings.basePath); // home 目录+basePath
        }

        // 对于 PHP Python 等客户端模块 packages/$NAME/$VERSION
        if (ClientModuleNames.Contains(ServiceName.ToLower()))
        {
            // Example: "php74" with version "7.4" first gets <packages>/php74/7.4 here.
            path[1] = Path.Combine(PackagesPath, ServiceName, MajorVersion);
        }

        // 针对一些特殊服务，解压的时候需要省略版本号
        if (DevSupportServices.Contains(ServiceName.ToLower()))
        {
            // This overwrites the versioned path set just above. For example, "node" with "20"
            // moves from <packages>/node/20 to <packages>/node. Services in neither list keep a
            // null slot 1 until the versioned fallback after this block.
            path[1] = Path.Combine(PackagesPath, ServiceName);
        }

        // 其他服务（数据库等）packages/$NAME/$VERSION
        path[1] ??= Path.Combine(PackagesPath, ServiceName, MajorVersion);

        // 配置文件的主目录
        if (ClientModulesRequireBoth.Contains(ServiceName.ToLower()))
        {
            // Example: "node" gets BinsPath/node, while "php74" with "7.4" gets
            // BinsPath/php74/7.4.
            if (DevSupportServices.Contains(ServiceName.ToLower()))
            {
                path[2] = Path.Combine(AppSettings.BinsPath, ServiceName);
            }
            else
            {
                path[2] = Path.Combine(AppSettings.BinsPath, ServiceName, MajorVersion);
            }
        }
        else
        {
            // Databases and other services share one config root. UnInstallPackage compares
            // against this value so it never deletes the shared root.
            path[2] = AppSettings.MainConfigPath;
        }

        DebugLog.Log($"[GetExtractPath] Package Path: {path[0]}, Executable Path: {path[1]}, Conf Path: {path[2]}");

        return path;
    }

    /// <summary>
    /// 当前基础目录
    /// </summary>
    public string BasePath => AppSettings.basePath;

    /// <summary>
    /// 添加 CMD 文件到 bin 目录
    /// </summary>
    public async Task AddCMDFileToBinAsync()
    {
        // 创建包含所有 cmd 数据的对象
        var serviceBatInfoList = new ServiceCMDInfo(serviceName, majorVersion);
        // Builds one write task per entry of ServiceCMDInfo.CMDFileInfoList; all of them run
        // concurrently.
        var cmdTasks = new List<Task>();

        foreach (var cmdInfo in serviceBatInfoList.CMDFileInfoList)
        {
            cmdTasks.Add(ProcessSingleCMDFileAsync(cmdInfo));
        }

        // Task.WhenAll rethrows only the first failure, so the catch walks every faulted task's
        // InnerExceptions to gather each message.
        try
        {
            // 等待所有任务完成
            await Task.WhenAll(cmdTasks);
        }
        catch
        {
            var failedTasks = cmdTasks.Where(t => t.IsFaulted).ToList();
            var allErrors = new List<string>();

            foreach (var failedTask in failedTasks)
            {
                if (failedTask.Exception != null)
                {
                    foreach (var innerEx in failedTask.Exception.InnerExceptions)
                    {
                        allErrors.Add($"{innerEx.Message}");
                    }
                }
            }

            var errorMessage = string.Join("\n ", allErrors);
            DebugLog.Log("[CMDGenerate][Error] " + errorMessage);

            // The error is shown and logged but not rethrown. Callers such as InstallPackage and
            // GenerateConfCmdOnly therefore continue even when scripts were not written.
            GlobalMessageService.ShowAsync("服务启动脚本写入失败: \n" + errorMessage);
        }
    }

    /// <summary>
    /// Only the file-name part of cmdInfo.FileName is kept, so any directory in it is dropped and
    /// every script lands directly in AppSettings.BatchPath.
    /// </summary>
    public static async Task ProcessSingleCMDFileAsync(CMDInfo cmdInfo)
    {
        string batPath = PathConvertor.GetFullPath(new[] { AppSettings.BatchPath, Path.GetFileName(cmdInfo.FileName) });
        // 确保目标目录存在
        var directory = Path.GetDirectoryName(batPath);

        try
        {
            if (!string.IsNullOrEmpty(directory))
            {
                // Directory.CreateDirectory does nothing when the directory already exists, so
                // repeated installs are fine here.
                Directory.CreateDirectory(directory);
            }

            // 使用无 BOM 的 UTF-8 编码写入文件，保留路径中的非 ASCII 字符
            await using var writer = new StreamWriter(batPath, false, new UTF8Encoding(false));
            // The writer above is opened with append set to false. An existing script is therefore
            // truncated and replaced, which is what lets regeneration overwrite older scripts.
            await writer.WriteAsync(cmdInfo.BatStr).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            DebugLog.Log("[BatchGenerate][Error] " + "cmd:" + batPath + ", " + ex.ToString());
            // The exception is rethrown after logging so the task faults and the caller can
            // collect the message. Exceptions other than IO and access errors are not logged here
            // but still propagate.
            throw;
        }
    }


    /// <summary>
    /// Regenerates scripts using SettingViewModel.DefaultMajorVersionValue instead of a specific
    /// version. Unlike AddCMDFileToBinAsync, a failure propagates to the caller as the first
    /// exception from Task.WhenAll.
    /// </summary>
    public static async Task RegenerateServiceCmdFileForService(string serviceName)
    {
        var serviceBatInfoList = new ServiceCMDInfo(serviceName, SettingViewModel.DefaultMajorVersionValue);
        var cmdTasks = new List<Task>();

        foreach (var cmdInfo in serviceBatInfoList.CMDFileInfoList)
        {
            cmdTasks.Add(ProcessSingleCMDFileAsync(cmdInfo));
        }

        await Task.WhenAll(cmdTasks);
    }





    /// <summary>
    /// 安装软件包
    /// </summary>
    /// <param name="zipFilePath"></param>
    /// <returns></returns>
    public async Task InstallPackage(
        string zipFilePath,
        EventHandler<ExtractionProgressEventArgs>? extractProgressHandler,
        CancellationToken cancellationToken = default
    )
    {
        // Slot 1 of GetExtractPath is the directory the archive is extracted into.
        var CurrentExtractPath = GetExtractPath(serviceName, majorVersion)[1];
        // When the extraction path is already rooted, Path.Combine ignores BasePath and returns
        // that path unchanged.
        var extractPath = Path.Combine(BasePath, CurrentExtractPath);
        DebugLog.Log($"[InstallPackage] install noticed extractPath: {extractPath}");

        // The flag is raised before any disk work and cleared in the finally block, so it resets
        // whether the install succeeds, throws or is cancelled.
        PathCleaner.IsInstallationInProgress = true;

        try
        {
            // Extraction must finish first: script and config generation that follows runs on the
            // extracted files. A failure here skips every later step, including the database
            // update.
            await ExtractToTempDirectory();

            // Scripts and config are generated concurrently. Config receives a null dbVersion
            // here, whereas GenerateConfCmdOnly passes the latest recorded version.
            var tasks = new List<Task>
            {
                AddCMDFileToBinAsync(),
                ConfHelper.GenerateConfForService(serviceName, majorVersion, dbVersion: null)
            };
            DebugLog.Log($"[InstallPackage] added {tasks.Count} async task to list");

            await Task.WhenAll(tasks);

            // The PATH refresh runs on the thread pool. A failure is logged and shown to the user
            // but does not stop the install.
            var (pathUpdated, pathMessage) = await Task.Run(() => SystemPathManager.UpdateSystemEnvironment(DatabaseHelper.GetPathPriorityMode()));
            if (!pathUpdated)
            {
                DebugLog.Log("[InstallPackage] 更新系统环境变量失败: " + pathMessage);
                GlobalMessageService.ShowAsync("更新系统环境变量失败: " + pathMessage);
            }

            DebugLog.Log($"[InstallPackage] 更新安装状态 {serviceName} {majorVersion} 开始");
            using (var connection = DatabaseHelper.CreateConnection())
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Marks this exact name and major version as installed and enabled. If no row
                // matches, zero rows change and nothing reports it.
                command.CommandText = "UPDATE services SET is_installed = 1, is_enabled = 1 WHERE service_name = @ServiceName AND major_version = @MajorVersion";
                command.Parameters.AddWithValue("@ServiceName", serviceName);
                command.Parameters.AddWithValue("@MajorVersion", majorVersion);
                command.ExecuteNonQuery();
            }
            DebugLog.Log("[InstallPackage] 更新安装状态完毕");

            // The comparison is case-insensitive but exact, so only "node" triggers the rename,
            // not "nodejs".
            if (serviceName.Equals("node", StringComparison.OrdinalIgnoreCase))
            {
                DebugLog.Log("[InstallPackage] 重命名 node shim");
                ServiceManager.RenameNodeShim(true);
            }

            // An explicit full version passed to the constructor is recorded as is; otherwise the
            // database helper records the newest known version for this major version.
            if (!string.IsNullOrEmpty(fullVersion))
            {
                DebugLog.Log($"[InstallPackage] 更新版本 {serviceName} {majorVersion} 到 {fullVersion}");
                DatabaseHelper.UpdateServiceVersion(serviceName, majorVersion, fullVersion);
            }
            else
            {
                DebugLog.Log($"[InstallPackage] 更新版本 {serviceName} {majorVersion} 到最新版本");
                DatabaseHelper.UpdateServiceToLatestVersion(serviceName, majorVersion);
            }

            DebugLog.Log("[InstallPackage] 版本记录更新完毕");
            GlobalMessageService.ShowAsync("安装完成");
            // The sender is wrapped in a WeakReference, so listeners that refresh service lists do
            // not keep this installer alive.
            WeakReferenceMessenger.Default.Send(new ServiceChangedMessage { Sender = new WeakReference(this) });
            DebugLog.Log("[InstallPackage] 已发送服务变更消息");
            DebugLog.Log("[InstallPackage] 安装完成");
        }
        finally
        {
            PathCleaner.IsInstallationInProgress = false;
        }

        // Despite its name, this local function extracts straight into the final extractPath and
        // reads the enclosing method's parameters and locals.
        async Task ExtractToTempDirectory()
        {
            try
            {
                DebugLog.Log("[ExtractToTempDirectory] start extracting");

                // 如果目标目录已存在，先删除（避免解压残留文件干扰）
                if (Directory.Exists(extractPath))
                {
                    // Any existing target is removed first so files from an earlier install cannot
                    // mix with the new archive's contents.
                    DebugLog.Log("[ExtractToTempDirectory] Installing Cleanup: " + extractPath);
                    try
                    {
                        FileHelper.RobustDeleteDirectory(extractPath, maxRetries: 3);
                    }
                    catch (Exception ex)
                    {
                        // Each lookup falls back to the built-in Chinese text when no translation
                        // is returned.
                        var errorMessageTpl1 = LanguageManager.GetTranslatedText("ERROR_EXTRACT_TARGET_DIR_FAILED")
                            ?? "清理目标解压目录 '{0}' 失败。";
                        var errorMessageTpl2 = LanguageManager.GetTranslatedText("ERROR_CHECK_OCCUPY_PROCESS")
                            ?? "请检查是否有进程仍在占用该目录中的文件。";
                        var errorMessageTpl3 = LanguageManager.GetTranslatedText("CANCEL")
                            ?? "取消";
                        var errorMessageTpl4 = LanguageManager.GetTranslatedText("RETRY")
                            ?? "重试";
                        var errorMessageTpl5 = LanguageManager.GetTranslatedText("ABORT")
                            ?? "中止";
                        var errorMessageTpl6 = LanguageManager.GetTranslatedText("IGNORE")
                            ?? "忽略";

                        // The first template is formatted with extractPath as {0}. The IOException
                        // is caught by the outer catch, which deletes the archive and rethrows.
                        throw new IOException($"{string.Format(errorMessageTpl1, extractPath)}\r\n{errorMessageTpl2}\r\n{errorMessageTpl3} {errorMessageTpl4} {errorMessageTpl5} {errorMessageTpl6}", ex);
                    }
                }

                // 解压 7zip 文件到 packages
                await SevenZipHelper.Extract7ZipFile(zipFilePath, extractPath, extractProgressHandler, cancellationToken);
                // Extract7ZipFile receives the cancellation token, so a cancellation surfaces as
                // an exception through the outer catch.
                DebugLog.Log("[ExtractToTempDirectory] 解压完成");

                // Checks for a known file after extraction. Opensearch must produce
                // elasticsearch.tar.gz under PackagesPath/basePath; elasticsearch must produce
                // elasticsearch/BinaryName. A missing file throws, and the archive is then
                // deleted.
                if (StandaloneDirectoryStructureModules.Contains(serviceName.ToLower()))
                {
                    var extractedPath = !serviceName.Equals("elasticsearch", StringComparison.OrdinalIgnoreCase)
                        ? Path.Combine(BasePath, AppSettings.PackagesPath, AppSettings.basePath, "elasticsearch.tar.gz")
                        : Path.Combine(BasePath, AppSettings.PackagesPath, AppSettings.basePath, "elasticsearch", AppSettings.BinaryName);

                    if (!File.Exists(extractedPath))
                    {
                        throw new Exception($"未找到可执行文件: {extractedPath}");
                    }

                    DebugLog.Log($"[ExtractToTempDirectory] 成功提取到 {extractedPath}");
                }

                // 清理压缩包
                if (File.Exists(zipFilePath))
                {
                    // The archive is deleted only after a successful extraction and check. A
                    // deletion error is just logged, so the install carries on.
                    try
                    {
                        File.Delete(zipFilePath);
                        DebugLog.Log("[ExtractToTempDirectory] 释放后删除包文件: " + zipFilePath);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[ExtractToTempDirectory] 警告: 删除 ZIP 包时出错: " + ex.Message);
                    }
                }

                // 创建反向写入数据库的 CreatePackageCurrentSymbolicLink 依赖
                var currentKey = SettingViewModel.GetDefaultVersionNameByServiceName(serviceName);
                // Reads the stored default version for this service, using the key name that
                // SettingViewModel derives from the service name.
                var currentSetting = DatabaseHelper.GetSettingByKeyName(currentKey);

                // Looks up the record for the current default version. If there is none, or it is
                // not installed (for example on a first install), this major version becomes the
                // default for services that use a package `current` link.
                var localeRecord = DatabaseHelper.GetServiceVersionList(serviceName).Where(v => v.ServiceName == serviceName && v.VersionNumber == currentSetting).FirstOrDefault();
                if (localeRecord == null || !localeRecord.IsInstalled)
                {
                    if (NeedPackageCurrent(serviceName))
                    {
                        DebugLog.Log($"[InstallPackage] 创建客户端模块-包主目录的关联");
                        await SettingViewModel.UpdateDefaultVersionForService(serviceName, majorVersion);
                        DebugLog.Log($"[InstallPackage] 创建客户端模块-包主目录的关联 - 完毕");
                    }
                    else
                    {
                        DebugLog.Log($"[InstallPackage] 跳过创建客户端模块-包主目录关联");
                    }
                }

                // Applies only to these three exact lowercase names, and only when their default
                // setting is empty. All three write the same "MariaDBDefault" key: mysql stores
                // "9.2", mariadb "11.4" and postgresql the string "postgresql".
                if (serviceName == "mysql" || serviceName == "mariadb" || serviceName == "postgresql")
                {
                    if (string.IsNullOrEmpty(currentSetting))
                    {
                        var defaultMariaDBmajorVersion = serviceName switch
                        {
                            "mysql" => "9.2",
                            "mariadb" => "11.4",
                            "postgresql" => "postgresql",
                            _ => serviceName,
                        };
                        DatabaseHelper.UpsertSettingByKeyName("MariaDBDefault", defaultMariaDBmajorVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the archive is deleted and the exception rethrown. InstallPackage
                // then skips its database update and its finally block resets the installation
                // flag.
                DebugLog.Log("[ExtractToTempDirectory] 安装失败: " + ex.Message);
                if (File.Exists(zipFilePath))
                {
                    try
                    {
                        FileHelper.DeleteFile(zipFilePath);
                        DebugLog.Log("[ExtractToTempDirectory] 安装失败后删除包文件: " + zipFilePath);
                    }
                    catch (Exception deleteEx)
                    {
                        DebugLog.Log("[ExtractToTempDirectory] 警告: 删除 ZIP 包时出错: " + deleteEx.Message);
                    }
                }
                throw;
            }
        }
    }


    /// <summary>
    /// 卸载软件包
    /// </summary>
    /// <returns></returns>
    public async Task UnInstallPackage()
    {
        // The row is marked uninstalled before anything else, so the installed-version query below
        // already excludes this version.
        using (var connection = DatabaseHelper.CreateConnection())
        {
            connection.Open();
            var command = connection.CreateCommand();
            command.CommandText = "UPDATE services SET is_installed = 0, is_enabled = 0 WHERE service_name = @ServiceName AND major_version = @MajorVersion";
            command.Parameters.AddWithValue("@ServiceName", serviceName);
            command.Parameters.AddWithValue("@MajorVersion", majorVersion);
            command.ExecuteNonQuery();
            DebugLog.Log($"[UnInstallPackage] {serviceName} {majorVersion} 已标记为未安装");
        }

        // File deletion runs on the thread pool. Its errors are only logged, so uninstall proceeds
        // even if directories remain.
        await Task.Run(CleanupExtractPath);

        // Counts installed rows across all major versions of this service. Zero means this was the
        // last one, which triggers full removal of shims and restores the node shim.
        var versions = DatabaseHelper.GetServiceVersionList(serviceName).Where(v => v.IsInstalled).ToArray();

        if (versions.Length == 0)
        {
            DebugLog.Log($"[InstallPackage] {serviceName} 没有可用的其他版本，将进行完全卸载");
            ShimManager.RemoveShimsForService(serviceName, majorVersion);
            if (serviceName.Equals("node", StringComparison.OrdinalIgnoreCase))
            {
                DebugLog.Log("[UnInstallPackage] 还原 node shim");
                ServiceManager.RenameNodeShim(false);
            }
        }
        else
        {
            DebugLog.Log($"[InstallPackage] {serviceName} 存在 {versions.Length} 个其他已安装版本，跳过 RemoveShimsForService");
        }

        // Post-uninstall processing is told whether the service is now fully removed.
        await PostInstall.ProcessPostUninstall(serviceName, majorVersion, versions.Length == 0);
        // PATH is recomputed from the updated database, and the returned success flag and message
        // are discarded.
        await Task.Run(() => { SystemPathManager.UpdateSystemEnvironment(DatabaseHelper.GetPathPriorityMode()); });
        await PathCleaner.CleanupOrphanedShims();
        // Link cleanup runs its own installed-version query and acts only when none remain.
        await ProcessPackageCurrentCleanup();

        // For elasticsearch only a file named elasticsearch.tar.gz under PackagesPath/basePath is
        // deleted. Every other service, opensearch included, has its slot 1 directory removed.
        void CleanupExtractPath()
        {
            var CurrentExtractPath = GetExtractPath(serviceName, majorVersion);
            var removePath = Path.Combine(BasePath, CurrentExtractPath[1]);

            try
            {
                if (serviceName.Equals("elasticsearch", StringComparison.OrdinalIgnoreCase))
                {
                    var esTarGzPath = Path.Combine(BasePath, AppSettings.PackagesPath, AppSettings.basePath, "elasticsearch.tar.gz");
                    FileHelper.DeleteFile(esTarGzPath);
                    DebugLog.Log("[CleanupExtractPath] 已删除 elasticsearch 文件: " + esTarGzPath);
                }
                else
                {
                    FileHelper.RobustDeleteDirectory(removePath, maxRetries: 3);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("[CleanupExtractPath] 删除解压目录时出错: " + ex.Message);
            }

            // etc 本身是所有服务的配置主目录，只删除服务自己的配置目录
            if (!string.IsNullOrEmpty(CurrentExtractPath[2]) && CurrentExtractPath[2] != AppSettings.MainConfigPath)
            {
                var removeConfPath = Path.Combine(BasePath, CurrentExtractPath[2]);

                try
                {
                    FileHelper.RobustDeleteDirectory(removeConfPath, maxRetries: 3);
                }
                catch (Exception ex)
                {
                    DebugLog.Log("[CleanupExtractPath] 删除解压配置目录时出错: " + ex.Message);
                }
            }
        }
    }


    /// <summary>
    /// All exceptions are caught and logged, so a cleanup failure never fails the uninstall.
    /// </summary>
    private async Task ProcessPackageCurrentCleanup()
    {
        try
        {
            var versions = DatabaseHelper.GetServiceVersionList(serviceName).Where(v => v.IsInstalled).ToArray();
            if (versions.Length == 0)
            {
                DebugLog.Log("[ProcessPackageCurrentCleanup] " + serviceName + " 没有其他已安装版本，开始清理链接");
                await Task.Run(CleanupLinks);
                DebugLog.Log("[ProcessPackageCurrentCleanup] " + serviceName + " 链接清理完毕");
            }
            else
            {
                DebugLog.Log($"{serviceName} 存在 {versions.Length} 个已安装版本，跳过清理链接");
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("[ProcessPackageCurrentCleanup] 清理失败: " + ex.Message);
        }

        // Removes the `current` link and then the home directory, in that order, so the home can
        // be found empty.
        void CleanupLinks()
        {
            var CurrentExtractPath = GetExtractPath(serviceName, majorVersion);

            // 删除名为 Default 的软链接
            if (NeedPackageCurrent(serviceName) && !string.IsNullOrEmpty(CurrentExtractPath[0]))
            {
                var packageLinkPath = Path.Combine(BasePath, CurrentExtractPath[0], AppSettings.CurrentLinkName);
                if (Directory.Exists(packageLinkPath) || File.Exists(packageLinkPath))
                {
                    try
                    {
                        if (File.Exists(packageLinkPath))
                        {
                            File.Delete(packageLinkPath);
                            DebugLog.Log($"[CleanupLinks] 通过 Directory.Delete: {packageLinkPath}");
                        }
                        else if (Directory.Exists(packageLinkPath))
                        {
                            // A non-recursive delete removes a directory link or an empty
                            // directory. On a real non-empty directory it throws, and the catch
                            // logs the error.
                            Directory.Delete(packageLinkPath, recursive: false);
                            DebugLog.Log($"[CleanupLinks] 通过 Directory.Delete: {packageLinkPath}");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[CleanupLinks] Directory.Delete error: {ex.Message}");
                    }
                }


                // The home is deleted only if nothing is left in it, so other files stay
                // untouched.
                var packageHomeDir = Path.Combine(BasePath, CurrentExtractPath[0]);
                if (Directory.Exists(packageHomeDir))
                {
                    try
                    {
                        // 只有当目录为空时才删除
                        if (!Directory.EnumerateFileSystemEntries(packageHomeDir).Any())
                        {
                            Directory.Delete(packageHomeDir, recursive: false);
                            DebugLog.Log($"[CleanupLinks] 删除服务主目录: {packageHomeDir}");
                        }
                        else
                        {
                            DebugLog.Log($"[CleanupLinks] 跳过删除服务主目录（目录不为空）: {packageHomeDir}");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[CleanupLinks] 清理服务主目录失败: {ex.Message}");
                    }
                }
            }

            // 删除配置目录的 current 软链接
            if (NeedEtcCurrent(serviceName) && !string.IsNullOrEmpty(CurrentExtractPath[2]))
            {
                // The config home is rebuilt as BasePath/BinsPath/serviceName instead of using
                // slot 2, which is only checked for being non-empty. "golang" never reaches here
                // because NeedEtcCurrent is false for it.
                var etcHomeDir = Path.Combine(BasePath, AppSettings.BinsPath, serviceName);

                var confLinkPath = Path.Combine(etcHomeDir, AppSettings.CurrentLinkName);
                if (Directory.Exists(confLinkPath) || File.Exists(confLinkPath))
                {
                    try
                    {
                        if (File.Exists(confLinkPath))
                        {
                            File.Delete(confLinkPath);
                            DebugLog.Log($"[CleanupLinks] 通过 Directory.Delete: {confLinkPath}");
                        }
                        else if (Directory.Exists(confLinkPath))
                        {
                            Directory.Delete(confLinkPath, recursive: false);
                            DebugLog.Log($"[CleanupLinks] 通过 Directory.Delete: {confLinkPath}");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[CleanupLinks] Directory.Delete error: {ex.Message}");
                    }
                }

                if (Directory.Exists(etcHomeDir))
                {
                    try
                    {
                        // 只有当目录为空时才删除
                        if (!Directory.EnumerateFileSystemEntries(etcHomeDir).Any())
                        {
                            Directory.Delete(etcHomeDir, recursive: false);
                            DebugLog.Log($"[CleanupLinks] 删除服务主配置目录: {etcHomeDir}");
                        }
                        else
                        {
                            DebugLog.Log($"[CleanupLinks] 跳过删除服务主配置目录（目录不为空）: {etcHomeDir}");
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[CleanupLinks] 清理服务主配置目录失败: {ex.Message}");
                    }
                }
            }

            // Resets the service's default-version setting to DefaultMajorVersionValue, whichever
            // link branches ran above.
            DatabaseHelper.UpdateSettingByServiceName(SettingViewModel.GetDefaultVersionNameByServiceName(serviceName), SettingViewModel.DefaultMajorVersionValue);
            DebugLog.Log($"[CleanupLinks] {serviceName} 卸载清理完成");
        }
    }


    /// <summary>
    /// Runs synchronously and blocks the caller until the process exits. Exceptions from Start
    /// propagate to the caller.
    /// </summary>
    public void ExecuteBat(string batPath)
    {
        var process = new Process
        {
            StartInfo =
            {
                FileName = batPath,
                WorkingDirectory = Path.GetDirectoryName(batPath),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Arguments = string.Empty
            }
        };
        process.Start();

        // Stderr is read asynchronously while stdout is read to the end, so a process that fills
        // one pipe cannot stall waiting on the other.
        var errorTask = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        string error = errorTask.GetAwaiter().GetResult();
        process.WaitForExit();

        DebugLog.Log("[ExecuteBat] Output: " + output);
        if (!string.IsNullOrEmpty(error))
        {
            DebugLog.Log("[ExecuteBat] Error: " + error);
        }
    }


    /// <summary>
    /// 创建当前服务的软链接
    /// </summary>
    /// <param name="forceRecreate"></param>
    /// <returns></returns>
    public async Task<bool> CreatePackageCurrentSymbolicLink(bool forceRecreate = false)
    {
        var CurrentExtractPath = GetExtractPath(serviceName, majorVersion);


        // The link sits inside the slot 0 package home and points at the slot 1 extraction
        // directory. Failure is logged and returned as false, not thrown.
        var mainLinkPath = Path.Combine(BasePath, CurrentExtractPath[0], AppSettings.CurrentLinkName);
        var targetPath = Path.Combine(BasePath, CurrentExtractPath[1]);

        DebugLog.Log($"Creating symbolic link from {mainLinkPath} to {targetPath}");

        var result = await LinkHelper.CreateLink(mainLinkPath, targetPath, forceRecreate);

        if (!result)
        {
            DebugLog.Log($"[CreatePackageCurrentSymbolicLink] Failed to create symbolic link from {mainLinkPath} to {targetPath}");
        }

        return result;
    }


    /// <summary>
    /// 判断目录结构，并直接创建指定安装服务名+版本的 Default 软链接
    /// </summary>
    /// <returns></returns>
    public static async Task<bool> CreateCurrentSymbolicLink(string serviceName, string majorVersion, string category = "packages")
    {
        // EXAMPLE: /Users/USERNAME/.velrano/packages/nodejs/current
        var mainLinkPath = Path.Combine(AppSettings.basePath, category, serviceName, AppSettings.CurrentLinkName);

        // EXAMPLE: /Users/USERNAME/.velrano/packages/nodejs/18.12.0
        var targetPath = Path.Combine(AppSettings.basePath, category, serviceName, majorVersion);

        // Unlike the instance method, these paths come directly from basePath, category and the
        // name, without GetExtractPath, and recreation is always forced.
        DebugLog.Log($"Creating symbolic link from {mainLinkPath} to {targetPath}");
        var result = await LinkHelper.CreateLink(mainLinkPath, targetPath, true);

        if (!result) 
        {
            DebugLog.Log($"[CreateCurrentSymbolicLink] Failed to create symbolic link from {mainLinkPath} to {targetPath}");
        }

        return result;
    }

    /// <summary>
    /// 创建默认的 mysql mariadb 的软链接
    /// </summary>
    /// <returns></returns>
    public static async Task<bool> CreateDefaultSQLServerSymbolicLink(string sqlServerName = "mysql", bool forceRecreate = false)
    {
        // Three links named BinaryName in the packages, bin and etc roots each point to the
        // lowercased server directory. For example, "MariaDB" targets .../mariadb in each root.
        var packageLinkPath = Path.Combine(AppSettings.basePath, AppSettings.PackagesPath, AppSettings.BinaryName);
        var packageTargetPath = Path.Combine(AppSettings.basePath, AppSettings.PackagesPath, sqlServerName.ToLower());

        var binLinkPath = Path.Combine(AppSettings.basePath, AppSettings.BinsPath, AppSettings.BinaryName);
        var binTargetPath = Path.Combine(AppSettings.basePath, AppSettings.BinsPath, sqlServerName.ToLower());

        var etcLinkPath = Path.Combine(AppSettings.basePath, AppSettings.etcPathName, AppSettings.BinaryName);
        var etcTargetPath = Path.Combine(AppSettings.basePath, AppSettings.etcPathName, sqlServerName.ToLower());

        DebugLog.Log("Creating symbolic link from " + packageLinkPath + " to " + packageTargetPath);
        DebugLog.Log("Creating bin symbolic link from " + binLinkPath + " to " + binTargetPath);
        DebugLog.Log("Creating etc symbolic link from " + etcLinkPath + " to " + etcTargetPath);

        // The links are created concurrently. The results array keeps call order (packages, bin,
        // etc), which the failure log relies on.
        var results = await Task.WhenAll(
            LinkHelper.CreateLink(packageLinkPath, packageTargetPath, forceRecreate),
            LinkHelper.CreateLink(binLinkPath, binTargetPath, forceRecreate),
            LinkHelper.CreateLink(etcLinkPath, etcTargetPath, forceRecreate));

        // 判断结果
        var allSymlinksCreated = results.All(res => res);

        if (!allSymlinksCreated)
        {
            DebugLog.Log($"[CreateDefaultSQLServerSymbolicLink] Failed to create symbolic links, packages: {results[0]}, bin: {results[1]}, etc: {results[2]}");
        }

        return allSymlinksCreated;
    }



    /// <summary>
    /// 生成服务的配置文件, 及其他特殊处理 (注意，无法重新生成默认版本PHP对应的nginx配置文件，需要手动生成)
    /// </summary>
    public async Task GenerateConfCmdOnly()
    {
        // 注意这里是安装完毕之后的文件处理
        var tasks = new List<Task>();

        // Regenerates files for an already installed version and passes its latest recorded
        // version to config generation, unlike InstallPackage, which passes null.
        var dbVersion = DatabaseHelper.GetLatestVersion(serviceName, majorVersion);

        // Scripts, PATH, config, default version and status all run concurrently with no ordering
        // between them. Script write errors are swallowed inside AddCMDFileToBinAsync, while other
        // failures surface from Task.WhenAll.
        tasks.Add(AddCMDFileToBinAsync());
        tasks.Add(Task.Run(() => { SystemPathManager.UpdateSystemEnvironment(DatabaseHelper.GetPathPriorityMode()); }));
        tasks.Add(ConfHelper.GenerateConfForService(serviceName, majorVersion, dbVersion));

        if (NeedPackageCurrent(serviceName))
        {
            tasks.Add(SettingViewModel.UpdateDefaultVersionForService(serviceName, majorVersion));
        }

        // Passes null as the status to UpdateServiceStatusByName, on the thread pool alongside the
        // other tasks.
        tasks.Add(Task.Run(() => DatabaseHelper.UpdateServiceStatusByName(serviceName, majorVersion, null)));

        await Task.WhenAll(tasks);
    }
}
