/*
 * Runs the follow-up work after a service package is installed or removed. Install first makes the
 * data, log, ssl and package directories the service needs. For some services it registers a fixed
 * reverse-proxy website with a certificate from the local CA, and for pip it upgrades pip itself.
 * It then rewrites the hosts file and web server config, asks for a website list refresh and
 * restarts the web server. Uninstall and FixDataForDefaultSites undo or repair those default
 * sites. Both sides rely on the shared certDir and on GetDefaultSiteDomain returning the same
 * domains that install hard-codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Linq;
using SharpCompress.Readers;
using SharpCompress.Common;
using System.Management;

using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Threading;

using VelraNo;
using VelraNo.Utils;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.ReferenceMessages;
using VelraNo.ConfigHelper;
using VelraNo.ServiceProcessManager;

namespace VelraNo.PackageManager
{
    public class PostInstall
    {

        /// <summary>
        /// Certificates are issued under this directory, and uninstall deletes
        /// tls-certs/&lt;domain&gt;/&lt;domain&gt;.key and .crt beneath it. It is read from
        /// AppSettings.basePath when the class is first touched, so basePath must already be set by
        /// then.
        /// </summary>
        private static string certDir = Path.Combine(AppSettings.basePath, "ssl", "private");

        /// <summary>
        /// Any exception, such as a null name or a permission error, is only logged. Directories
        /// after the failing one are then left uncreated, and ProcessPostInstall carries on
        /// regardless.
        /// </summary>
        public static void EnsureServiceDirectories(string serviceName, string majorVersion = "")
        {
            try
            {
                DebugLog.Log("确保服务目录结构: " + serviceName + ", 主版本: " + majorVersion);

                foreach (string directory in BuildRequiredDirectories(AppSettings.basePath, serviceName, majorVersion))
                {
                    // CreateDirectory also makes missing parents; the Exists check only keeps the
                    // log limited to directories that were actually new.
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                        DebugLog.Log("创建目录: " + directory);
                    }
                }

                DebugLog.Log("服务目录结构确保完成: " + serviceName);
            }
            catch (Exception ex)
            {
                DebugLog.Log("确保服务目录结构时出错: " + serviceName + ", 错误: " + ex.Message);
            }
        }

        /// <summary>
        /// Pure path computation with no disk access. Example: basePath "C:\v", serviceName "PHP",
        /// majorVersion "8.3" gives data\php, log\php, ssl\private, then the entries from the
        /// current-dir check below, then packages\php and packages\php\8.3.
        /// </summary>
        public static IReadOnlyList<string> BuildRequiredDirectories(string basePath, string serviceName, string majorVersion)
        {
            string normalizedServiceName = serviceName.ToLowerInvariant();

            List<string> directories = new List<string>
            {
                Path.Combine(basePath, "data", normalizedServiceName),
                Path.Combine(basePath, "log", normalizedServiceName),
                Path.Combine(basePath, "ssl", "private")
            };

            // Versioned data and log folders are added only when the package needs a current dir
            // and a version is given; with an empty version neither branch adds anything.
            bool needCurrentDir = PackageInstaller.NeedPackageCurrent(normalizedServiceName);
            if (needCurrentDir && !string.IsNullOrEmpty(majorVersion))
            {
                directories.Add(Path.Combine(basePath, "data", normalizedServiceName, majorVersion));
                directories.Add(Path.Combine(basePath, "log", normalizedServiceName, majorVersion));
            }
            else if (!needCurrentDir)
            {
                directories.Add(Path.Combine(basePath, "log", normalizedServiceName));
            }

            // The name is already lower-cased, so "Apache" and "apache" take the same case; names
            // not listed get only the common directories.
            switch (normalizedServiceName)
            {
                case "apache":
                case "ruby":
                    directories.Add(Path.Combine(basePath, "log", normalizedServiceName, "velrano"));
                    break;
                case "php":
                case "node":
                    directories.Add(Path.Combine(basePath, "packages", normalizedServiceName));
                    if (!string.IsNullOrEmpty(majorVersion))
                    {
                        directories.Add(Path.Combine(basePath, "packages", normalizedServiceName, majorVersion));
                    }
                    break;
                case "frankenphp":
                    if (!string.IsNullOrEmpty(majorVersion))
                    {
                        // FrankenPHP gets a versioned data folder only; without a version nothing
                        // extra is added.
                        directories.Add(Path.Combine(basePath, "data", "frankenphp", majorVersion));
                    }
                    break;
                case "mysql":
                case "redis":
                case "postgresql":
                case "nginx":
                    directories.Add(Path.Combine(basePath, "packages", normalizedServiceName));
                    break;
            }

            // Distinct drops repeated paths, such as the log directory the non-current branch adds
            // a second time, so each one is checked only once.
            return directories.Distinct().ToList();
        }

        /// <summary>
        /// Steps run in order: directories, then the default site is awaited so its website row
        /// exists before hosts and web server config are regenerated, then the refresh, restart and
        /// node shim rename.
        /// </summary>
        public static async Task ProcessPostInstall(string serviceName, string majorVersion = "")
        {
            DebugLog.Log("开始安装后处理");
            EnsureServiceDirectories(serviceName, majorVersion);

            // The domains here must match GetDefaultSiteDomain, or uninstall will not find the
            // site; e.g. "ruby" gives "ruby-sites.velrano.demo" in both. Other services get no
            // site.
            switch (serviceName.ToLower())
            {
                case "mysql":
                    await CreateDefaultSite("mysql", "mysql-sites.velrano.demo", "127.0.0.1", "8080");
                    break;

                case "apache":
                    await CreateDefaultSite("apache", "apache.test", "127.0.0.1", "8080");
                    break;

                case "ruby":
                    await CreateDefaultSite("ruby", "ruby-sites.velrano.demo", "127.0.0.1", "9292");
                    break;

                case "postgresql":
                    await CreateDefaultSite("postgresql", "postgresql-sites.velrano.demo", "127.0.0.1", "8095");
                    break;

                case "frankenphp":
                    await CreateDefaultSite("frankenphp", "franken.test", "127.0.0.1", "8080");
                    break;

                case "pip":
                    await UpgradePIPToLatest(majorVersion);
                    break;
            }

            // 获取当前 Web 服务器类型
            string webServer = DatabaseHelper.GetSettingValueByName("web_server");
            // An unset web_server setting falls back to "httpd".
            if (string.IsNullOrEmpty(webServer)) {
                webServer = "httpd";
            }

            // 刷新站点
            await Task.WhenAll(
                UpdateSystemHostFile(),
                ConfHelper.RegenerateWebServerConfig(webServer)
            );

            // 刷新网站列表
            WeakReferenceMessenger.Default.Send(new RequestRefreshWebsiteMessage());

            // 重启 Web 服务器
            await ServiceManager.ManageWebServer(VelraNo.Constants.Restart);

            // nodejs 创建 node.exe 和 html 的软编连
            VelraNo.ServiceProcessManager.ServiceManager.RenameNodeShim(true);
        }

        /// <summary>
        /// The switch is case-sensitive, so callers pass lower-case names. Any other name still
        /// gets a domain, e.g. "redis" gives "redis-sites.velrano.demo", even though install
        /// creates no site for it.
        /// </summary>
        public static string GetDefaultSiteDomain(string serviceName)
        {
            string domain;

            switch (serviceName)
            {
                case "frankenphp":
                    domain = "franken.test";
                    break;
                case "apache":
                    domain = "apache.test";
                    break;
                default:
                    domain = serviceName + "-sites.velrano.demo";
                    break;
            }

            return domain;
        }

        // 服务卸载后进行一些清理.
        public static async Task ProcessPostUninstall(string serviceName, string majorVersion = null, bool isLastVersion = false)
        {
            // service name lower-case
            serviceName = serviceName.Trim().ToLower();

            // 获取服务的默认域名
            string baseDomain = GetDefaultSiteDomain(serviceName);

            // The certificate record is removed by name and domain before its files are deleted.
            DatabaseHelper.RemoveCertificationByNameAndDomain(serviceName, baseDomain);

            // Example for apache: ...\ssl\private\tls-certs\apache.test\apache.test.key.
            string privateKeyFile = Path.Combine(certDir, "tls-certs", baseDomain, baseDomain + ".key");
            string certFile = Path.Combine(certDir, "tls-certs", baseDomain, baseDomain + ".crt");
            // The ssl conf, key and cert deletions run at the same time as the database cleanup.
            // DeleteFile logs its own errors, so WhenAll can only fault from the database work.
            await Task.WhenAll(DeleteFile(PathConvertor.GetFullPath("systembin\\ssl_" + baseDomain + ".conf")), DeleteFile(privateKeyFile), DeleteFile(certFile), Task.Run(() =>
            {
                // With no version and isLastVersion false, as when called from
                // FixDataForDefaultSites, only the website row goes and service settings are kept.
                DatabaseHelper.RemoveWebsiteByNameAndDoamain(serviceName, baseDomain);

                // Delete settings of the service
                if (isLastVersion)
                {
                    DebugLog.Log("服务" + serviceName + "的最后一个版本被卸载，删除应用配置");
                    DatabaseHelper.DeleteServiceSettings(serviceName);
                }
                else if (!string.IsNullOrEmpty(majorVersion))
                {
                    DebugLog.Log($"服务{serviceName}的版本{majorVersion}被卸载，删除应用配置");
                    DatabaseHelper.DeleteServiceSettings(serviceName, majorVersion);
                }
            }));
            // The hosts file is rebuilt only after the website row is gone, so the default domain
            // drops out of hosts.
            await UpdateSystemHostFile();
            WeakReferenceMessenger.Default.Send(new RequestRefreshWebsiteMessage());
        }

        /// <summary>
        /// Each of the five services is checked in turn. If its name occurs as a substring of the
        /// returned text, the default site record is repaired with the same domain, host and port
        /// used at install. Otherwise the uninstall cleanup runs for it. A null return would throw
        /// at the first Contains.
        /// </summary>
        public static async Task FixDataForDefaultSites()
        {
            string unneedDefaultSite = DatabaseHelper.GetServiceNeedDefaultSite();
            if (unneedDefaultSite.Contains("mysql"))
            {
                DatabaseHelper.FixDataForDefaultSite("mysql", "mysql-sites.velrano.demo", "127.0.0.1", "8080");
            }
            else
            {
                await ProcessPostUninstall("mysql");
            }

            if (unneedDefaultSite.Contains("apache"))
            {
                DatabaseHelper.FixDataForDefaultSite("apache", "apache.test", "127.0.0.1", "8080");
            }
            else
            {
                await ProcessPostUninstall("apache");
            }

            if (unneedDefaultSite.Contains("ruby"))
            {
                DatabaseHelper.FixDataForDefaultSite("ruby", "ruby-sites.velrano.demo", "127.0.0.1", "9292");
            }
            else
            {
                await ProcessPostUninstall("ruby");
            }

            if (unneedDefaultSite.Contains("postgresql"))
            {
                DatabaseHelper.FixDataForDefaultSite("postgresql", "postgresql-sites.velrano.demo", "127.0.0.1", "8095");
            }
            else
            {
                await ProcessPostUninstall("postgresql");
            }

            if (unneedDefaultSite.Contains("frankenphp"))
            {
                DatabaseHelper.FixDataForDefaultSite("frankenphp", "franken.test", "127.0.0.1", "8080");
            }
            else
            {
                await ProcessPostUninstall("frankenphp");
            }

            // 更新本地 Hosts
            await UpdateSystemHostFile();

            // 重启 Web 服务器
            await ServiceManager.ManageWebServer(VelraNo.Constants.Restart);
        }

        /// <summary>
        /// Reinstalling is a no-op when a site with this name and domain already exists. If no
        /// certificate can be produced, the result lacks SslId and nothing is saved, with no error
        /// raised to the caller.
        /// </summary>
        public static async Task CreateDefaultSite(string name, string domain, string proxyHost, string proxyPort)
        {
            string serviceName = name;
            string serviceMainDomain = domain;
            if (!DatabaseHelper.WebsiteExists(serviceName, serviceMainDomain))
            {
                await Task.Run(() =>
                {
                    Dictionary<string, object> result = CreateTSLForDefaultWebsite(serviceName, serviceMainDomain);
                    if (!result.ContainsKey("SslId"))
                    {
                        return;
                    }
                    // The saved site cannot be edited or deleted. It proxies HTTP and HTTPS to
                    // proxyHost:proxyPort using the local CA certificate.
                    DatabaseHelper.SaveWebsite(
                        new WebsiteNavItemModel()
                        {
                            Name = serviceName,
                            Domains = serviceMainDomain,
                            IsEditable = false,
                            IsDeletable = false,
                            SslId = result["SslId"].ToString(),
                            SslCertPath = (string)result["SslCertPath"],
                            SslKeyPath = (string)result["SslKeyPath"],
                            IsEnabled = true,
                            SslMode = SSLMode.VelraNo_CA,
                            IsCustomPort = false,
                            WebsiteType = WebsiteType.Rproxy,
                            WebProtocol = HostProtocolType.HttpHttps,
                            ProxyHost = proxyHost,
                            ProxyPort = proxyPort
                        }
                    );
                });
            }
        }

        /// <summary>
        /// Returns SslId, SslCertPath and SslKeyPath, either from an existing certificate record
        /// for this name and domain or from a newly issued one. An empty dictionary signals a
        /// failed request.
        /// </summary>
        public static Dictionary<string, object> CreateTSLForDefaultWebsite(string name, string domain)
        {
            string serviceName = name;
            string serviceMainDomain = domain;

            Dictionary<string, object> result = new Dictionary<string, object>();

            // Check if default certification exists and create if needed.
            var cert = DatabaseHelper.GetCertificatesByNameAndDomain(name, domain);
            if (cert != null)
            {
                result.Add("SslId", cert.Id);
                result.Add("SslCertPath", VelraNo.Utils.PathConvertor.Convert(cert.CertFile));
                result.Add("SslKeyPath", VelraNo.Utils.PathConvertor.Convert(cert.CertKeyFile));
            }
            else
            {
                // These are the paths where the issued files are expected, computed before the
                // request so they can be read and recorded afterwards.
                var (certFile, keyFile) = PkiHelper.GetTlsCertFilePaths(certDir, serviceMainDomain);

                PkiHelper pkiHelper = new PkiHelper(certDir);

                // The domain is split on commas into the certificate's name list, e.g.
                // "a.test,b.test" gives two names; the key uses ECC with the 384 length option.
                bool isSucceed = pkiHelper.RequestPrivateCert(serviceName, new List<string>(domain.Split(new[] { "," }, StringSplitOptions.None)), CertificateAlgorithmType.ECC, CertificateKeyLength.ECC384);
                if (!isSucceed)
                {
                    DebugLog.Log($"证书请求失败，无法执行 {serviceName} 的 PostInstall 操作。");

                    return result;
                }

                PkiHelper.CertificateDetails cd = pkiHelper.GetCertificateInfo(certFile);
                // If the new certificate cannot be read, it is still recorded, but as Bad, issued
                // now and expiring ten years later, with serial number, algorithm and key length
                // left at their defaults.
                if (cd == null)
                {
                    DebugLog.Log($"无法获取 {serviceName} 的证书信息 {certFile}，将会视证书生成失败");
                    cd = new PkiHelper.CertificateDetails()
                    {
                        CertStatus = CertificationStatus.Bad,
                        IssuedAt = DateTime.UtcNow,
                        ExpiresAt = DateTime.UtcNow.AddYears(10)
                    };
                }

                SslModel model = new SslModel
                {
                    CommonName = serviceName,
                    SerialNumber = cd.SerialNumber,
                    San = domain,
                    Issuer = "VelraNo CA",
                    IssuedAt = cd.IssuedAt,
                    ExpiresAt = cd.ExpiresAt,
                    AlgorithmType = cd.AlgorithmType,
                    KeyLength = cd.KeyLength,
                    CertFile = certFile,
                    CertKeyFile = keyFile,
                    UsagePurpose = "website",
                    RequestMethod = Constants.Default,
                    ManagedBy = "velrano",
                    CertStatus = cd.CertStatus,
                };
                // The id returned by AddCertificates becomes SslId, as a string as in the
                // existing-record branch after the caller's ToString.
                result.Add("SslId", DatabaseHelper.AddCertificates(model).ToString());
                result.Add("SslCertPath", VelraNo.Utils.PathConvertor.Convert(certFile));
                result.Add("SslKeyPath", VelraNo.Utils.PathConvertor.Convert(keyFile));
            }
            return result;
        }

        public static async Task UpdateSystemHostFile()
        {
            // The hosts entries are rebuilt from every website currently in the database, not just
            // the one that changed.
            await VelraNo.ViewModels.WebsiteViewModel.UpdateHosts(new ObservableCollection<WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites()));
        }

        /// <summary>
        /// A missing file is a no-op and a failed delete is only logged, so callers never see an
        /// exception from the delete itself.
        /// </summary>
        public static async Task DeleteFile(string filePath)
        {
            await Task.Run(() =>
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log("删除文件失败" + ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// Runs packages\pip\&lt;version&gt;\scripts\pip.exe install --upgrade pip on a worker
        /// thread. A missing executable or start failure lands in the catch below. The ShowAsync
        /// calls are not awaited.
        /// </summary>
        public static async Task UpgradePIPToLatest(string marjorVersion)
        {
            await Task.Run(() =>
            {
                try
                {
                    GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("静默升级 pip"));
                    string pipPath = PathConvertor.GetFullPath("packages\\pip\\" + marjorVersion, "scripts\\pip.exe");
                    using (Process process = Process.Start(new ProcessStartInfo()
                    {
                        FileName = pipPath,
                        Arguments = "install --upgrade pip",
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    })
                    )
                    {
                        // Standard error is read asynchronously while standard output is read
                        // synchronously, so a full buffer on either pipe cannot block the child
                        // while the other is being drained.
                        Task<string> standardErrorTask = process.StandardError.ReadToEndAsync();
                        string standardOutput = process.StandardOutput.ReadToEnd();
                        // Standard output has already reached its end here, so this waits only for
                        // standard error to finish.
                        string standardError = standardErrorTask.Result;
                        string result = standardOutput + standardError;

                        process.WaitForExit();

                        // The output is matched in order: "Successfully installed" first, then
                        // "Looking in indexes:" taken as already up to date, then "Could not fetch
                        // URL" as a connection error, and anything else is a failure shown with
                        // the raw output.
                        if (result.Contains("Successfully installed", StringComparison.OrdinalIgnoreCase))
                        {
                            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("pip 升级成功"));
                            GlobalMessageService.ShowAsync(result ?? "");
                        }
                        else if (result.Contains("Looking in indexes:", StringComparison.OrdinalIgnoreCase))
                        {
                            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("pip 已经是最新版本"));
                        }
                        else if (result.Contains("Could not fetch URL", StringComparison.OrdinalIgnoreCase))
                        {
                            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("pip 升级错误，无法连接"));
                        }
                        else
                        {
                            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("pip 升级失败，执行失败"));
                            GlobalMessageService.ShowAsync(result ?? "");
                        }

                        DebugLog.Log($"pip 升级操作输出: " + result);
                    }
                }
                catch (Exception ex)
                {
                    GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("pip 升级失败，报错退出"));
                    GlobalMessageService.ShowAsync(ex.Message ?? "");
                    DebugLog.Log($"pip 升级操作输出: " + ex.Message);
                }
            });
        }
    }
}
