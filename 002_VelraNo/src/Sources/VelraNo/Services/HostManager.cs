/*
 * Keeps each website's database record, hosts-file entries, virtual host config and SSL
 * certificate in step as sites are created, updated, enabled, disabled or deleted. The by-name
 * public methods read all sites from DatabaseHelper, find the target, change it and pass it with
 * the site list to SaveWebsiteAsync, SetWebsiteEnabledAsync or DeleteWebsiteAsync. Those write the
 * database first, then run UpdateSystemHostsAsync and ProcessWebsiteConfigFileAsync concurrently,
 * so the hosts block is rebuilt from whatever list is passed in. Create and update restart the web
 * server when it is installed, and try to undo their change if the restart reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelraNo.ConfigHelper;
using VelraNo.ConfigTemplate;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Services
{
    /// <summary>
    /// Host 管理：hosts 文件内容生成、写入系统 hosts、站点配置文件生成。
    /// </summary>
    public static class HostManager
    {
        /// <summary>
        /// Resolved once, when the class is first used. A relative AppLayout path is made absolute
        /// against the process working directory at that moment, and every internally issued
        /// certificate's file paths are derived from it.
        /// </summary>
        private static readonly string SslCaPath = Path.GetFullPath(AppLayout.VelranoSysSslCaPath);

        /// <summary>
        /// 根据网站列表生成 hosts 内容
        /// - 只包含启用（IsEnabled）且 Domains 非空的站点
        /// - 每个站点以 "# {name}" 注释行开头，以一个结束行收尾
        /// - 每个 domain 作为 "127.0.0.1 {domain}" 行
        /// </summary>
        public static string BuildHostsContent(IEnumerable<WebsiteNavItemModel> websites)
        {
            StringBuilder hostsBuilder = new StringBuilder();

            foreach (var website in websites)
            {
                if (website.IsEnabled && !string.IsNullOrEmpty(website.Domains))
                {
                    hostsBuilder.AppendLine($"# {website.Name}");
                    // RemoveEmptyEntries drops only zero-length pieces. Whitespace-only pieces
                    // survive the split and are filtered out by the trim check below.
                    var domainsList = website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries);

                    foreach (string domain in domainsList)
                    {
                        string trimmedDomain = domain.Trim();
                        if (!string.IsNullOrEmpty(trimmedDomain))
                        {
                            hostsBuilder.AppendLine($"127.0.0.1 {trimmedDomain}");
                        }
                    }

                    hostsBuilder.AppendLine(Lang.Separator_Empty);
                }
            }

            return hostsBuilder.ToString();
        }

        /// <summary>
        /// 将网站的 hosts 内容追加到系统 hosts 文件
        /// </summary>
        public static async Task UpdateSystemHostsAsync(IEnumerable<WebsiteNavItemModel> websites)
        {
            // The whole list is rendered, not just the changed site, because the hosts block is
            // replaced as a unit. Callers must therefore pass every site that should stay in
            // hosts.
            var hostsContent = BuildHostsContent(websites);

            // VelraNo 的 hosts 区块整体替换（没有站点时清空区块）
            await HostsFileService.UpdateAsync(new StringBuilder(hostsContent));
            DebugLog.Log(Lang.WebsitePage_UpdateHostsContentSuccess, Lang.WebsitePage_UpdateHostsContentTitle);
        }

        /// <summary>
        /// 生成（或清除）站点的虚拟主机配置文件
        /// </summary>
        public static async Task ProcessWebsiteConfigFileAsync(WebsiteNavItemModel website)
        {
            if (website.IsEnabled)
            {
                // An explicit per-site server wins. DEFAULT falls back to the global setting
                // lowercased, so "Apache" becomes "apache", and a missing setting gives "nginx".
                var webServer = website.WebServerType switch
                {
                    WebServerType.NGINX => "nginx",
                    WebServerType.APACHE => "apache",
                    WebServerType.CADDY => "caddy",
                    _ => DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer)?.ToLower() ?? "nginx"
                };

                await ConfHelper.VhostConfGenerate(website, webServer);
            }
            else
            {
                // Disabled sites have their vhost config cleared rather than regenerated.
                // DeleteWebsiteAsync relies on this to remove a site's config after forcing
                // IsEnabled to false.
                await ConfHelper.VhostConfClear(website);
            }
        }

        /// <summary>
        /// 从证书记录解析证书文件路径（证书 / 私钥）
        /// </summary>
        public static (string CertFile, string CertKeyFile)? ResolveCertificatePaths(VelraNo.Models.SslModel? cert)
        {
            // Null means nothing usable: either there is no record, or the record is missing the
            // certificate path or the key path. Callers treat both cases the same way.
            if (cert == null)
                return null;

            if (string.IsNullOrEmpty(cert.CertFile) || string.IsNullOrEmpty(cert.CertKeyFile))
                return null;

            return (cert.CertFile, cert.CertKeyFile);
        }

        /// <summary>
        /// 删除网站关联的证书文件
        /// </summary>
        public static async Task DeleteCertificateAsync(WebsiteNavItemModel website)
        {
            // Sites with no linked certificate, or whose SslId is not numeric, are skipped with a
            // log entry instead of failing.
            if (string.IsNullOrEmpty(website.SslId) ||
                !long.TryParse(website.SslId, out long sslId))
            {
                DebugLog.Log(
                    $"Skip SSL certificate deletion for site '{website.Name}' because SslId is empty or invalid.",
                    Lang.WebsitePage_DeleteSSLCertTitle);
                return;
            }

            var paths = ResolveCertificatePaths(DatabaseHelper.GetCertificateById(sslId));
            if (paths == null)
            {
                DebugLog.Log(
                    $"Cannot delete SSL certificate with ID '{sslId}' because the certificate record could not be resolved.",
                    Lang.WebsitePage_DeleteSSLCertTitle);
                return;
            }

            // Despite the names, both values are file paths, checked with File.Exists below.
            var (certDirectory, certKeyDirectory) = paths.Value;

            await Task.Run(() =>
            {
                try
                {
                    if (File.Exists(certDirectory))
                        File.Delete(certDirectory);

                    if (File.Exists(certKeyDirectory))
                        File.Delete(certKeyDirectory);

                    // The certificate file's parent folder is removed only when it holds no files
                    // and no subfolders, so a folder that still holds other content stays.
                    string? caDir = Path.GetDirectoryName(certDirectory);
                    if (!string.IsNullOrEmpty(caDir) &&
                        Directory.Exists(caDir) &&
                        Directory.GetFiles(caDir).Length == 0 &&
                        Directory.GetDirectories(caDir).Length == 0)
                    {
                        Directory.Delete(caDir);
                    }

                    // The database record is removed last. If any file operation throws, the catch
                    // logs it and the record is kept.
                    DatabaseHelper.RemoveCertification(sslId.ToString());
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so callers that await this inside
                    // Task.WhenAll are not failed by a certificate problem.
                    DebugLog.Log($"Deletion error (SslId: {sslId}): {ex.Message}", Lang.WebsitePage_DeleteSSLCertTitle);
                }
            });
        }

        /// <summary>
        /// 保存（新建或编辑）网站，含 SSL 证书生成、数据库入库、hosts 更新、配置文件生成。
        /// </summary>
        public static async Task<WebsiteSaveResult> SaveWebsiteAsync(
            WebsiteNavItemModel website,
            WebsiteNavItemModel? originWebSite,
            IEnumerable<WebsiteNavItemModel> allWebsites)
        {
            // Domain strings are compared exactly, so reordering the same domains or changing
            // their case counts as a change. For a new site (no origin) this is false.
            var isDomainChanged = originWebSite != null && !originWebSite.Domains.Equals(website.Domains);

            if (website.IsHttps)
            {
                // A new internal certificate is issued when the site is new (no Id), its domains
                // changed, or it has no linked certificate. Otherwise the existing certificate is
                // kept.
                if (website.SslMode == SSLMode.Internal &&
                    (!website.Id.HasValue || isDomainChanged || string.IsNullOrEmpty(website.SslId)))
                {
                    if (isDomainChanged && originWebSite != null)
                    {
                        // On a domain change, the old certificate and the old nginx vhost are
                        // removed first, since both belong to the old domain list.
                        await DeleteCertificateAsync(originWebSite);
                        await ConfHelper.NginxVhostConfClear(originWebSite);
                    }

                    var websiteName = website.Name;
                    // The first entry after splitting on Lang.Separator_Comma names the
                    // certificate files. The full list goes to RequestPrivateCert as the covered
                    // domains.
                    var primaryDomain = website.Domains.Split(Lang.Separator_Comma)[0];

                    var (certDirectory, certKeyDirectory) = PkiHelper.GetTlsCertFilePaths(
                        SslCaPath, primaryDomain);

                    var pkiHelper = new PkiHelper(SslCaPath);

                    // The certificate uses an ECC 384-bit key. On failure the method returns
                    // CertGenFailed before anything is written to the database.
                    if (!pkiHelper.RequestPrivateCert(
                        websiteName,
                        website.Domains.Split(Lang.Separator_Comma).ToList(),
                        CertificateAlgorithmType.ECC,
                        CertificateKeyLength.ECC384))
                    {
                        DebugLog.Log($"Failed to generate SSL certificate for '{websiteName}'. Certificate file: {certDirectory}. Please verify SSL certificate setup for the site.",
                            Lang.Common_Error);

                        return WebsiteSaveResult.Of(WebsiteSaveStatus.CertGenFailed);
                    }

                    // Cleared so a stale id cannot survive if no new record is stored. It is
                    // reassigned from AddCertificates below.
                    website.SslId = String.Empty;

                    var certInfo = pkiHelper.GetCertificateInfo(certDirectory);

                    // If the new file cannot be read back, placeholder details are used: yellow
                    // status, issued now, expiring ten years later, other fields left at their
                    // defaults. The site can then still be saved with a certificate record.
                    if (certInfo == null)
                    {
                        DebugLog.Log($"Failed to retrieve certificate information after generation for '{websiteName}'. Certificate file: {certDirectory}. Please verify SSL certificate file integrity.",
                            Lang.Common_Error);

                        certInfo = new PkiHelper.CertificateDetails
                        {
                            CertStatus = Lang.WebsitePage_Certificate_Yellow,
                            IssuedAt = DateTime.UtcNow,
                            ExpiresAt = DateTime.UtcNow.AddYears(10)
                        };
                    }

                    var cert = new SslModel
                    {
                        CommonName = websiteName,
                        SerialNumber = certInfo.SerialNumber,
                        San = website.Domains,
                        Issuer = Lang.Server_SslCertIssuer,
                        IssuedAt = certInfo.IssuedAt,
                        ExpiresAt = certInfo.ExpiresAt,
                        AlgorithmType = certInfo.AlgorithmType,
                        KeyLength = certInfo.KeyLength,
                        CertFile = certDirectory,
                        CertKeyFile = certKeyDirectory,
                        UsagePurpose = Lang.Certificate_UsagePurpose_Online,
                        RequestMethod = Lang.GeneralLoading_StatusReady,
                        ManagedBy = Lang.Server_VelraNoManaged,
                        CertStatus = certInfo.CertStatus
                    };

                    // The new record's id links the site to its certificate. The site stores paths
                    // converted by PathConvertor, while the record keeps the raw paths.
                    website.SslId = DatabaseHelper.AddCertificates(cert).ToString();
                    website.SslCertPath = PathConvertor.Convert(certDirectory);
                    website.SslKeyPath = PathConvertor.Convert(certKeyDirectory);
                }

                if (website.SslMode == SSLMode.Custom)
                {
                    // Switching mode, changing domains or changing either custom path triggers
                    // removal of the certificate still linked by SslId. This happens only for an
                    // existing site (Id set) that has one.
                    if ((originWebSite == null || originWebSite.SslMode != website.SslMode) ||
                        isDomainChanged ||
                        originWebSite.SslCertPath != website.SslCertPath ||
                        originWebSite.SslKeyPath != website.SslKeyPath)
                    {
                        if (website.Id.HasValue && !string.IsNullOrEmpty(website.SslId))
                        {
                            await DeleteCertificateAsync(originWebSite);
                        }
                    }

                    // Custom files are not tracked as certificate records, so the link is always
                    // cleared and no host id update follows the save.
                    website.SslId = String.Empty;
                }

                if (website.SslMode == SSLMode.ACME)
                {
                    // ACME needs the subscription check to pass and a chosen certificate. Both
                    // failures return before the database save, although the AcmeCertNotSelected
                    // case may come after the old nginx vhost was cleared on a domain change.
                    if (!SubscriptionModel.Instance.IsUserVIP) return WebsiteSaveResult.Of(WebsiteSaveStatus.VipRequired);

                    if (isDomainChanged)
                    {
                        if (originWebSite != null)
                        {
                            await ConfHelper.NginxVhostConfClear(originWebSite);
                        }
                    }

                    if (website.AcmeCertificateItem == null) return WebsiteSaveResult.Of(WebsiteSaveStatus.AcmeCertNotSelected);
                }
            }
            else
            {
                // Plain HTTP resets the three SSL fields. A site that was previously HTTPS also
                // has its certificate files and record removed.
                website.SslId = Lang.Separator_Empty;
                website.SslCertPath = Lang.Separator_Empty;
                website.SslKeyPath = Lang.Separator_Empty;

                if (originWebSite != null && originWebSite.IsHttps)
                {
                    await DeleteCertificateAsync(originWebSite);
                }
            }

            // Full custom mode stores the editor content as the saved code before the database
            // write.
            if (website.IsFullyCustomMode)
            {
                website.FullyCustomCode = website.CustomConfgFileConent;
            }

            // SaveWebsite's return value becomes the site id, so a newly created site gets its Id
            // here, before the certificate is linked to it.
            var result = DatabaseHelper.SaveWebsite(website);
            website.Id = result;

            if (!String.IsNullOrEmpty(website.SslId))
            {
                // Links the certificate record back to the saved site id, whether SslId came from
                // the internal branch above or from the request.
                DatabaseHelper.UpdateCertificationHostId(long.Parse(website.SslId), website.Id);
            }

            // Hosts and config updates are independent and run concurrently. allWebsites must
            // include this site object for its new domains to appear in hosts.
            var tasks = new Task[]
            {
                UpdateSystemHostsAsync(allWebsites),
                ProcessWebsiteConfigFileAsync(website)
            };

            await Task.WhenAll(tasks);

            return WebsiteSaveResult.Ok;
        }

        /// <summary>
        /// 切换网站启用状态后的后处理（更新 DB、hosts、重新生成配置文件）
        /// </summary>
        public static async Task SetWebsiteEnabledAsync(WebsiteNavItemModel website, bool enabled, IEnumerable<WebsiteNavItemModel> allWebsites)
        {
            // Setting the flag on the object matters: BuildHostsContent reads IsEnabled from the
            // list items, so allWebsites should contain this same object.
            website.IsEnabled = enabled;
            DatabaseHelper.UpdateWebsiteStatus(website.Id, website.IsEnabled);

            var tasks = new Task[]
            {
                UpdateSystemHostsAsync(allWebsites),
                ProcessWebsiteConfigFileAsync(website)
            };

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// 删除网站：删 DB 记录 → 关闭站点并更新 hosts/配置文件/证书 → 可选删除站点文件。
        /// keepFiles=true 保留站点目录（仅删除配置）。
        /// </summary>
        public static async Task DeleteWebsiteAsync(WebsiteNavItemModel website, IEnumerable<WebsiteNavItemModel> allWebsites, bool keepFiles = true)
        {
            // Sites never saved have no Id, so only the cleanup below runs for them.
            if (website.Id.HasValue)
            {
                var siteId = website.Id.Value;
                await Task.Run(() => { DatabaseHelper.DeleteWebsite(siteId); });
            }

            // Forcing disabled makes ProcessWebsiteConfigFileAsync clear the vhost config. It also
            // makes BuildHostsContent skip the site even if allWebsites still contains it.
            website.IsEnabled = false;

            var tasks = new Task[]
            {
                UpdateSystemHostsAsync(allWebsites),
                ProcessWebsiteConfigFileAsync(website),
                Task.Run(() => DeleteCertificateAsync(website))
            };

            await Task.WhenAll(tasks);

            // Site files are deleted only after hosts, config and certificate cleanup have
            // finished, and only when keepFiles is false. A failure is logged, not thrown.
            if (!keepFiles && !string.IsNullOrEmpty(website.PublicRootPath) &&
                Directory.Exists(website.PublicRootPath))
            {
                try
                {
                    Directory.Delete(website.PublicRootPath, true);
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Failed to delete site files: {ex.Message}", Lang.WebsiteDetail_SiteFilesTitle);
                }
            }
        }

        /// <summary>重启当前 Web 服务器</summary>
        public static Task RestartWebServerAsync()
        {
            return ServiceManager.ManageWebServer(Constants.Restart);
        }

        /// <summary>检查全局设置中选定的 Web 服务器是否已安装</summary>
        private static bool IsWebServerInstalled()
        {
            // An empty or missing setting is treated as Nginx. The three known names map to
            // lowercase service names and anything else is lowercased as is, so "Caddy" becomes
            // "caddy".
            var globalWebServer = DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer);
            if (string.IsNullOrEmpty(globalWebServer))
            {
                globalWebServer = "Nginx";
            }

            var serviceName = globalWebServer switch
            {
                "Nginx" => "nginx",
                "Apache" => "apache",
                "Caddy" => "caddy",
                _ => globalWebServer.ToLower()
            };

            return DatabaseHelper.IsServiceInstalled(serviceName, Lang.Separator_Empty);
        }

        /// <summary>
        /// 删除网站（按名称）
        /// - 删除数据库记录 + hosts + 配置文件 + 证书文件，站点根目录保留
        /// 站点不存在返回 false
        /// </summary>
        public static async Task<bool> DeleteWebsiteByNameAsync(string name, bool keepFiles = true)
        {
            // Name matching is exact and case-sensitive. When names are duplicated, the first
            // match is the one deleted.
            var sites = DatabaseHelper.GetAllWebsites();
            var site = sites.FirstOrDefault(w => w.Name == name);
            if (site == null) return false;

            // The deleted site is left out of the list so its domains drop out of the rebuilt
            // hosts block.
            var remainingWebsites = sites.Where(w => w.Id != site.Id);

            await DeleteWebsiteAsync(site, remainingWebsites, true);

            return true;
        }

        /// <summary>
        /// 启用/禁用站点（按名称）
        /// - 更新 DB 中 IsEnabled 状态
        /// - 异步更新 hosts 与重新生成/清除配置文件
        /// - Web 服务器已安装时交由服务管理处理
        /// </summary>
        public static async Task<bool> SetWebsiteEnabledByNameAsync(string name, bool enabled)
        {
            var sites = DatabaseHelper.GetAllWebsites();
            var website = sites.FirstOrDefault(w => w.Name == name);
            if (website == null) return false;

            // The same list that holds this website object is passed, so hosts reflect the new
            // enabled state.
            await SetWebsiteEnabledAsync(website, enabled, sites);

            // The restart happens only when the configured server is installed, and its result is
            // not checked here.
            if (IsWebServerInstalled())
            {
                await ServiceManager.ManageWebServer(Constants.Restart);
            }

            return true;
        }

        /// <summary>创建新网站；名称与域名必须唯一</summary>
        public static async Task<WebsiteSaveResult> CreateWebsiteAsync(CreateWebsiteRequest req)
        {
            // Conflicts are checked against the database before anything is built or written.
            var sites = DatabaseHelper.GetAllWebsites();
            var duplicate = CheckCreateWebsiteConflicts(req, sites);
            if (duplicate != null) return duplicate;

            var website = MapRequestToModel(req);

            // The new site is appended so its domains are included when hosts is rebuilt.
            var allWebsites = sites.ToList();
            allWebsites.Add(website);

            var result = await SaveWebsiteAsync(website, null, allWebsites);
            if (result.Status != WebsiteSaveStatus.Ok) return result;

            if (!IsWebServerInstalled())
            {
                return WebsiteSaveResult.Ok;
            }

            // Ensure the configured web server is running so the new site actually becomes accessible.
            var reloaded = await ServiceManager.ManageWebServer(Constants.Restart);
            if (!reloaded)
            {
                // A failed restart undoes the creation by deleting the just-saved site by name.
                // That also clears its hosts entries, config and certificate.
                await DeleteWebsiteByNameAsync(website.Name, true);
                return WebsiteSaveResult.Of(WebsiteSaveStatus.ReloadFailed);
            }

            return WebsiteSaveResult.Ok;
        }

        /// <summary>检查新建站点的名称与域名是否与已有站点冲突</summary>
        private static WebsiteSaveResult? CheckCreateWebsiteConflicts(CreateWebsiteRequest req, IReadOnlyList<WebsiteNavItemModel> sites)
        {
            // The name check is ordinal and case-sensitive, and the first conflict found is
            // returned.
            if (sites.Any(w => w.Name == req.Name))
            {
                return WebsiteSaveResult.Of(WebsiteSaveStatus.AlreadyExists, "Website name already exists: " + req.Name);
            }

            // Existing domains are split and trimmed, but request domains are compared as given,
            // using the HashSet's default case-sensitive comparer. For example, existing "a.test,
            // b.test" and request ["b.test"] gives "Domain already exists: b.test".
            var existingDomains = new HashSet<string>(sites.SelectMany(w =>
                w.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)));

            foreach (string domain in req.Domains)
            {
                if (existingDomains.Contains(domain))
                {
                    return WebsiteSaveResult.Of(WebsiteSaveStatus.AlreadyExists, "Domain already exists: " + domain);
                }
            }

            return null;
        }

        /// <summary>CreateWebsiteRequest → WebsiteNavItemModel 映射</summary>
        public static WebsiteNavItemModel MapRequestToModel(CreateWebsiteRequest req)
        {
            // Scheme overrides the Ssl flag. RedirectCode starts at the 302 value and changes only
            // if the request sets a code.
            var website = new WebsiteNavItemModel()
            {
                RedirectCode = Lang.Common_302,
                Name = req.Name,
                Domains = string.Join(Lang.Separator_Comma, req.Domains),
                WebsiteType = req.Type,
                WebServerType = MapWebServerTypeFromString(req.Server),
                WebProtocol = req.Scheme ?? (req.Ssl ? HostProtocolType.HTTPS : HostProtocolType.HTTP),
                IsEnabled = req.Enabled,
                Starred = req.Starred ? Lang.Common_Yes : Lang.Common_No
            };

            // SslMode is applied only for HTTPS sites, so an HTTP request ignores it.
            if (website.IsHttps)
            {
                website.SetSslModeHeadless(req.SslMode);
            }

            ApplyWebsiteFields(
                website,
                req.RootPath, req.PhpVersion, req.Rewrite,
                req.ProxyHost, req.ProxyPort,
                req.RedirectUrl, req.RedirectCode,
                req.SslEmail, req.SslCertId, req.SslCertPath, req.SslKeyPath,
                req.HttpPort, req.HttpsPort,
                req.Cors, req.FullyCustomMode, req.FullyCustomCode);

            return website;
        }

        /// <summary>重写规则解析：先匹配内建规则，再匹配当前 Web 服务器的自定义模板</summary>
        private static bool TryResolveRewriteRule(WebsiteNavItemModel website, string ruleValue)
        {
            // Built-in names are tried first, so a custom template whose name matches an enum
            // member never wins.
            if (TryResolveInternalRewriteRule(website, ruleValue))
            {
                return true;
            }

            var webServer = RewriteRuleManager.ResolveWebServer(website.WebServerType);
            var rules = new RewriteRuleManager().GetCustomRules(webServer);
            TemplateModel? matchedRule;

            // Values starting with Lang.WebsiteDetail_RewriteRule_Acme and a slash are matched
            // against the full template name resolved for this server. Other values are matched
            // against the name extracted from each rule. Both comparisons ignore case.
            if (ruleValue.StartsWith($"{Lang.WebsiteDetail_RewriteRule_Acme}/", StringComparison.OrdinalIgnoreCase))
            {
                matchedRule = rules.FirstOrDefault(rule => string.Equals(
                    rule.Name,
                    RewriteRuleManager.ResolveTemplateName(ruleValue, webServer),
                    StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                matchedRule = rules.FirstOrDefault(rule => string.Equals(
                    RewriteRuleManager.ExtractRuleName(rule.Name),
                    ruleValue,
                    StringComparison.OrdinalIgnoreCase));
            }

            if (matchedRule == null)
            {
                return false;
            }

            // A matched custom template is stored as the PHP rule kind plus the template's site
            // value.
            website.PhpRewriteRule = PhpRewriteRule.PHP;
            website.PhpRewriteRuleName = RewriteRuleManager.ToSiteValue(matchedRule);
            return true;
        }

        /// <summary>PHP 内建规则：按枚举值名匹配（不区分大小写）</summary>
        private static bool TryResolveInternalRewriteRule(WebsiteNavItemModel website, string ruleValue)
        {
            // IsDefined is needed because Enum.TryParse also accepts numeric strings: "99" parses
            // even when no member has that value, and is rejected here.
            if (!Enum.TryParse<PhpRewriteRule>(ruleValue, ignoreCase: true, out var parsedRule) ||
                !Enum.IsDefined(typeof(PhpRewriteRule), parsedRule))
            {
                return false;
            }

            website.PhpRewriteRule = parsedRule;
            website.PhpRewriteRuleName = RewriteRuleSeeds.ToRuleName(parsedRule);
            return true;
        }

        /// <summary>应用站点配置中的结构化字段；所有参数为可选，仅更新非空值。</summary>
        private static void ApplyWebsiteFields(WebsiteNavItemModel website, string? rootPath, string? phpVersion, string? rewrite, string? proxyHost, int? proxyPort, string? redirectUrl, int? redirectCode, string? sslEmail, string? sslCertId, string? sslCertPath, string? sslKeyPath, int? httpPort, int? httpsPort, WebsiteCorsRequest? cors, bool? fullyCustomMode, string? fullyCustomCode)
        {
            // Null or empty strings and null numbers leave the current value unchanged, so the
            // same method serves both create and partial update.
            if (!string.IsNullOrEmpty(rootPath))
                website.PublicRootPath = rootPath;

            if (!string.IsNullOrEmpty(phpVersion))
                website.PhpVersion = phpVersion;

            // An unknown rewrite value is logged and the previous rule is kept, without failing
            // the request.
            if (!string.IsNullOrEmpty(rewrite) && !TryResolveRewriteRule(website, rewrite))
                DebugLog.Log($"Ignoring invalid rewrite rule '{rewrite}'.", Lang.WebsitePage_PageTitle);

            if (!string.IsNullOrEmpty(proxyHost))
                website.ProxyHost = proxyHost;

            if (proxyPort.HasValue)
                website.ProxyPort = proxyPort.Value.ToString();

            if (!string.IsNullOrEmpty(redirectUrl))
                website.RedirectURL = redirectUrl;

            // Only 301 maps to the permanent code. Any other number, such as 307, becomes the 302
            // value.
            if (redirectCode.HasValue)
                website.RedirectCode = redirectCode.Value == 301 ? Lang.WebsiteDetail_RedirectCodePermanent : Lang.Common_302;

            _ = sslEmail;
            if (!string.IsNullOrEmpty(sslCertId))
                website.SslId = sslCertId;

            if (!string.IsNullOrEmpty(sslCertPath))
                website.SslCertPath = sslCertPath;

            if (!string.IsNullOrEmpty(sslKeyPath))
                website.SslKeyPath = sslKeyPath;

            if (httpPort.HasValue)
                website.HttpPort = httpPort.Value.ToString();

            if (httpsPort.HasValue)
                website.HttpsPort = httpsPort.Value.ToString();

            // Enabled defaults to true when CORS settings are sent without it. An existing
            // CorsFactor is reused so unsent fields keep their values, and the merged object is
            // serialized into Cors.
            if (cors != null)
            {
                website.IsCorsEnabled = cors.Enabled ?? true;

                var factor = website.CorsFactor ?? new VelraNo.Models.CorsModel();
                if (!string.IsNullOrEmpty(cors.AllowOrigin)) factor.CorsAllowOrigin = cors.AllowOrigin;
                if (!string.IsNullOrEmpty(cors.AllowMethods)) factor.CorsAllowMethods = cors.AllowMethods;
                if (!string.IsNullOrEmpty(cors.AllowHeaders)) factor.CorsAllowHeaders = cors.AllowHeaders;
                if (cors.AllowCredentials.HasValue) factor.CorsAllowCredentials = cors.AllowCredentials.Value;
                if (cors.MaxAge.HasValue) factor.CorsMaxAge = cors.MaxAge.Value;
                if (!string.IsNullOrEmpty(cors.ExposedHeaders)) factor.CorsExposedHeaders = cors.ExposedHeaders;
                if (!string.IsNullOrEmpty(cors.RequestHeaders)) factor.CorsRequestHeaders = cors.RequestHeaders;
                if (!string.IsNullOrEmpty(cors.RequestMethods)) factor.CorsRequestMethods = cors.RequestMethods;

                website.CorsFactor = factor;
                website.Cors = factor.GetJsonString();
            }

            if (fullyCustomMode.HasValue)
                website.SetFullyCustomModeHeadless(fullyCustomMode.Value);

            // Written to both fields so the code survives SaveWebsiteAsync, which copies
            // CustomConfgFileConent over FullyCustomCode in full custom mode.
            if (!string.IsNullOrEmpty(fullyCustomCode))
            {
                website.FullyCustomCode = fullyCustomCode;
                website.CustomConfgFileConent = fullyCustomCode;
            }
        }

        /// <summary>更新网站配置（按名称）；站点不存在返回 null</summary>
        public static async Task<WebsiteSaveResult> UpdateWebsiteByNameAsync(UpdateWebsiteRequest req)
        {
            // The edited object comes from this list, which is passed to SaveWebsiteAsync so hosts
            // reflect the edits.
            var sites = DatabaseHelper.GetAllWebsites().ToList();
            var website = sites.FirstOrDefault(w => w.Name == req.Name);
            if (website == null) return null;

            // This second read serves as the pre-edit state for SaveWebsiteAsync's change checks
            // and for rollback.
            var originSnapshot = DatabaseHelper.GetAllWebsites().FirstOrDefault(w => w.Name == req.Name);

            // An empty domain list is treated as not set, so domains cannot be cleared through
            // this path.
            if (req.Domains != null && req.Domains.Count > 0)
                website.Domains = string.Join(Lang.Separator_Comma, req.Domains);

            if (req.Type.HasValue)
                website.WebsiteType = req.Type.Value;

            if (!string.IsNullOrEmpty(req.Server))
                website.WebServerType = MapWebServerTypeFromString(req.Server);

            // Scheme wins over Ssl when both are given.
            if (req.Scheme.HasValue)
                website.WebProtocol = req.Scheme.Value;
            else if (req.Ssl.HasValue)
                website.WebProtocol = req.Ssl.Value ? HostProtocolType.HTTPS : HostProtocolType.HTTP;

            if (req.SslMode.HasValue)
                website.SetSslModeHeadless(req.SslMode.Value);

            if (req.Enabled.HasValue)
                website.IsEnabled = req.Enabled.Value;

            if (req.Starred.HasValue)
                website.Starred = req.Starred.Value ? Lang.Common_Yes : Lang.Common_No;

            ApplyWebsiteFields(website, req.RootPath, req.PhpVersion, req.Rewrite, req.ProxyHost, req.ProxyPort, req.RedirectUrl, req.RedirectCode, req.SslEmail, req.SslCertId, req.SslCertPath, req.SslKeyPath, req.HttpPort, req.HttpsPort, req.Cors, req.FullyCustomMode, req.FullyCustomCode);

            var result = await SaveWebsiteAsync(website, originSnapshot, sites);
            if (result.Status != WebsiteSaveStatus.Ok) return result;

            if (!IsWebServerInstalled())
            {
                return WebsiteSaveResult.Ok;
            }

            var reloaded = await ServiceManager.ManageWebServer(Constants.Restart);
            if (!reloaded)
            {
                // Rollback restores the stored record from the snapshot, rebuilds hosts and
                // regenerates that site's config. It is skipped when no snapshot was found.
                if (originSnapshot != null)
                {
                    DatabaseHelper.SaveWebsite(originSnapshot);

                    // The edited object is excluded by Id and the snapshot is appended. For
                    // example, a domain changed from a.test to b.test goes back to a.test in
                    // hosts.
                    var rollbackWebsites = sites.Where(w => w.Id != website.Id).Append(originSnapshot);

                    var rollbackTasks = new Task[]
                    {
                        UpdateSystemHostsAsync(rollbackWebsites),
                        ProcessWebsiteConfigFileAsync(originSnapshot)
                    };

                    await Task.WhenAll(rollbackTasks);
                }

                return WebsiteSaveResult.Of(WebsiteSaveStatus.ReloadFailed);
            }

            return WebsiteSaveResult.Ok;
        }

        /// <summary>Web服务器值映射（name = "nginx"|"apache"|"caddy"；其他值 = DEFAULT）</summary>
        private static Models.WebServerType MapWebServerTypeFromString(string? value)
        {
            // Matching is case-insensitive. Null or an unrecognized value gives DEFAULT, which
            // ProcessWebsiteConfigFileAsync later resolves from the global setting.
            return value?.ToLowerInvariant() switch
            {
                "nginx" => Models.WebServerType.NGINX,
                "apache" => Models.WebServerType.APACHE,
                "caddy" => Models.WebServerType.CADDY,
                _ => Models.WebServerType.DEFAULT
            };
        }
    }
}
