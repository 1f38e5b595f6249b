using VelraNo.Configuration.Template;
using VelraNo.ConfigTemplate;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.PackageManager;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigHelper
{
    /// <summary>
    ///     Configuration files generate worker.
    ///     It generates corresponding native configuration files by using its internal Configuration Files Template.
    /// </summary>
    public class ConfHelper
    {
        /// <summary>
        ///     Generate configuration file for one major version of specified service.
        ///     It generates corresponding native configuration files by using its internal Configuration Files Template.
        /// </summary>
        /// <param name="ServiceName">Service name.</param>
        /// <param name="MajorVersion">The version specific major version to generate configuration file for.</param>
        /// <param name="recreateCurrent">Whether re-generate Current directory or not.</param>
        public static async Task GenerateConfForService(string ServiceName, string? MajorVersion,
            string? dbVersion = null,
            bool recreateCurrent = false)
        {
            // A null version becomes an empty string, so later Path.Combine calls and log lines
            // never see null. With an empty version, dstFolderPath at 152 is the service folder
            // itself, since Path.Combine skips empty segments.
            MajorVersion ??= string.Empty;
            switch (ServiceName.ToLower())
            {
                case Constants.PHP:

                    // Case 1: ServiceName = PHP, Version = Like 8.3.1
                    // Case 2: ServiceName = PHP, Version = null
                    await PHPConfGenerate(ServiceName, MajorVersion, dbVersion);
                    // These steps are awaited one after another. The Nginx PHP-FPM include files
                    // and the php.ini link come after PHPConfGenerate has saved its file.
                    await NginxPhpFpmConfGenerate(MajorVersion);
                    await LinkPhpIniToEctPath(MajorVersion);

                    break;
                case Constants.NGINX:

                    // MajorVersion is not used for Nginx. The main conf and every enabled site's
                    // vhost are rebuilt.
                    await RegenerateAllNginxConfig();

                    break;
                case Constants.APACHE:

                    await ApacheConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.CADDY:

                    // Both arguments are ignored. This writes the same Caddyfile as
                    // CaddyConfGenerate.
                    await CandyConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.MARIADB:
                case Constants.MYSQL:

                    DebugLog.Log($"{ServiceName} {MajorVersion}");

                    // Generate MySQL configuration file
                    var model = new MySQLConfigModel(ServiceName, MajorVersion);

                    // MySQL and MariaDB share one model and one template engine. ServiceName is
                    // passed through so the engine receives the actual service.
                    var tmpFile = await MySqlTemplateEngine.RenderAsync(ServiceName, MajorVersion, model);
                    DebugLog.Log("TMP File: " + tmpFile.GetFullFilePath());

                    await ConfFileWriter.SaveConfFile(tmpFile);

                    DebugLog.Log($"{ServiceName} {MajorVersion} done.");
                    break;
                case Constants.PGSQL:
                    DebugLog.Log($"Generate PGSQL {MajorVersion}...");

                    // The PostgreSQL model is built from the major version alone.
                    var postgreSQLModel = new PostgreSQLConfigModel(MajorVersion);

                    var tmpFile2 = await PostgreSqlTemplateEngine.RenderAsync(MajorVersion, postgreSQLModel);
                    DebugLog.Log("TMP File: " + tmpFile2.GetFullFilePath());

                    await ConfFileWriter.SaveConfFile(tmpFile2);

                    DebugLog.Log($"PGSQL {MajorVersion} done.");
                    break;
                case Constants.MONGODB:
                    DebugLog.Log($"{Constants.MONGODB} {MajorVersion}");

                    var mongoModel = new MongoDBConfigModel(MajorVersion);

                    var tmpFile3 = await MongoDbTemplateEngine.RenderAsync(MajorVersion, mongoModel);
                    DebugLog.Log("TMP File: " + tmpFile3.GetFullFilePath());

                    await ConfFileWriter.SaveConfFile(tmpFile3);

                    DebugLog.Log($"{Constants.MONGODB} {MajorVersion} done.");
                    break;
                case Constants.MEMCACHED:
                    DebugLog.Log("Recreate Memcached configuration file");

                    // Memcached always starts from the default model, whatever MajorVersion is.
                    var memcachedModel = new MemcachedConfigModel();
                    var settingValue =
                        System.Text.Json.JsonSerializer.Serialize(memcachedModel); // use default config
                    // Saving the default model here overwrites any Memcached settings stored
                    // earlier, so a regeneration always resets them, and the database row and the
                    // rendered file end up with the same values.
                    DatabaseHelper.UpsertSettingByKeyName(Constants.MEMCACHED_SETTING_INDEXER, settingValue);
                    DebugLog.Log("Save new DB settings for MemCached.");

                    DebugLog.Log(
                        $"MemCached Settings: Memory={memcachedModel.Memory}mb, Port={memcachedModel.Port}, Listen={memcachedModel.Listen}, Threads={memcachedModel.Threads}, Connections={memcachedModel.Connections}");

                    // write to conf file
                    var memcachedTmpFile = await MemcachedTemplateEngine.RenderAsync(memcachedModel);
                    DebugLog.Log("TMP File: " + memcachedTmpFile.GetFullFilePath());

                    await ConfFileWriter.SaveConfFile(memcachedTmpFile);

                    DebugLog.Log("Done.");
                    break;
                case Constants.REDIS:
                    DebugLog.Log("Recreate Redis configuration file");

                    // generate redis config file
                    var redisModel = new RedisConfigModel();
                    // The Redis file is always rendered from a fresh default model, and nothing is
                    // stored in the database here.
                    var tmpFile4 = await RedisTemplateEngine.RenderAsync(redisModel);
                    DebugLog.Log("TMP File: " + tmpFile4.GetFullFilePath());

                    await ConfFileWriter.SaveConfFile(tmpFile4);

                    DebugLog.Log("Done.");
                    break;
                case Constants.DNSMASQ:
                    await DnsMasqConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.MAILPIT:
                    await MailPitConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.MINIO:
                    // MinIO conf file generate, start stop, etc
                    await MinIOConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.MEILISEARCH:
                    await MeilisearchConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.OLLAMA:
                    await OllamaConfGenerate(ServiceName, MajorVersion);
                    break;
                case Constants.AIGATEWAY:
                    await AiGatewayConfHelper.GenerateConf(ServiceName, MajorVersion);
                    break;
            }

            // This step runs for every service name, including names that match no case above.
            // Whether a link is made depends only on NeedEtcCurrent, not on whether a file was
            // generated.
            var needCreateLink = PackageInstaller.NeedEtcCurrent(ServiceName);
            if (needCreateLink)
            {
                // create links
                var folder = Path.Combine(AppSettings.basePath, Constants.DIR_CONF, ServiceName);
                var srcFolderPath = Path.Combine(folder, Constants.CURRENT_FOLDER_NAME);
                // For example, with service "mysql" and version "8.0" the link goes from
                // conf/mysql/<CURRENT_FOLDER_NAME> to conf/mysql/8.0 under basePath.
                var dstFolderPath = Path.Combine(folder, MajorVersion);
                // The version folder is created first, so CreateLink is never handed a destination
                // that does not exist.
                if (!Directory.Exists(dstFolderPath))
                {
                    DebugLog.Log($"Destination folder not exists, create it: {dstFolderPath}");
                    Directory.CreateDirectory(dstFolderPath);
                }

                DebugLog.Log($"Create link from {srcFolderPath} to {dstFolderPath}");
                // A failed link does not throw. It is logged and reported to the user, and the
                // method still completes normally.
                if (!await LinkHelper.CreateLink(srcFolderPath, dstFolderPath, recreateCurrent))
                {
                    DebugLog.Log($"Create link failed from {srcFolderPath} to {dstFolderPath}");
                    GlobalMessageService.ShowAsync($"Create {ServiceName} link failed.");
                }
            }
        }

        /// <summary>
        /// 检查网站的 HTTPS 配置是否可服务，并在服务器处于运行状态时自动修复证书。
        /// </summary>
        /// <returns>配置是否可服务（可以继续生成 vhost conf）。</returns>
        private static bool EnsureWebsiteTlsAssets(Models.WebsiteNavItemModel website)
        {
            // A true result means the vhost may be written. HTTP-only sites always pass, and the
            // callers below also check IsHttps before calling.
            if (!website.IsHttps)
            {
                return true;
            }

            if (string.IsNullOrEmpty(website.SslCertPath) || string.IsNullOrEmpty(website.SslKeyPath))
            {
                DebugLog.Log($"网站 '{website.Name}' 已启用 HTTPS 但未配置证书路径，跳过该 vhost 的生成。请在站点配置中填写有效的 SSL 证书和私钥路径。");
                return false;
            }

            var certFull = PathConvertor.GetFullPath(website.SslCertPath);
            var keyFull = PathConvertor.GetFullPath(website.SslKeyPath);

            // The certificate and the key must both be present. If either one is missing, the pair
            // counts as missing.
            if (File.Exists(certFull) && File.Exists(keyFull))
            {
                return true;
            }

            // 用户选择使用自定义证书，但文件不存在 → 跳过，不静默覆盖用户配置
            if (website.SslMode != Models.SSLMode.Auto)
            {
                DebugLog.Log($"网站 '{website.Name}' 设置为自定义证书（{website.SslMode}），但证书文件缺失：\n  Cert: {certFull}\n  Key: {keyFull}");
                return false;
            }

            // 自动模式下证书不存在 → 尝试按需重新生成（仅当对应的 web server 正在运行）
            DebugLog.Log($"网站 '{website.Name}' 自动证书文件缺失，尝试重新生成自签名证书...");
            // Only Auto mode reaches this point. A custom certificate that is missing is never
            // replaced. The heal is asked not to request a restart, and its result decides whether
            // the vhost is written.
            return Helpers.CertificateHealthService.HealWebsite(website, requestRestart: false);
        }

        /// <summary>
        /// Regenerate all Nginx configuration files.
        /// This is designed when user changed from /conf/nginx.conf to /conf/vhost/*.conf
        /// </summary>
        /// <returns></returns>
        public static async Task RegenerateAllNginxConfig()
        {
            // to be safe, regenerate /conf/nginx.conf
            await NginxConfInitGenerate();

            // remove all /conf/vhosts/*.conf files
            var filesFullFilePath =
                PathConvertor.GetFullPath(Constants.DIR_NGINX_CONF_VHOSTS);
            // Old vhost files are removed before anything is regenerated, so sites that were
            // disabled or deleted do not keep a conf file. A file that cannot be deleted is logged
            // and left in place, and the loop carries on.
            if (Directory.Exists(filesFullFilePath))
            {
                var dirInfo = new DirectoryInfo(filesFullFilePath);
                foreach (var file in dirInfo.GetFiles(Constants.NGINX_CONF_FILE_PATTERN))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"Delete {file.Name} failed: {ex.Message}");
                    }
                }
            }

            var websites = DatabaseHelper.GetAllWebsites();

            var tasks = new List<Task>();
            foreach (var website in websites)
            {
                // Only generate for enabled website
                if (website.IsEnabled)
                {
                    // Full Custom mode: skip Nginx template generation.
                    // The website's own WebServerType determines how its configuration is produced.
                    if (website.IsFullyCustomMode && website.WebServerType != Models.WebServerType.NGINX
                        && website.WebServerType != Models.WebServerType.DEFAULT)
                    {
                        DebugLog.Log($"Website '{website.Name}' is in full custom mode, skip template generation, WebServer={website.WebServerType}");
                        continue;
                    }
                    if (website.IsHttps)
                    {
                        // NginxVhostConfGenerate runs this check again, so it also holds when that
                        // method is called directly.
                        if (!EnsureWebsiteTlsAssets(website))
                        {
                            DebugLog.Log($"网站 '{website.Name}' 的 HTTPS 证书不可用，跳过该 vhost 的生成。");
                            continue;
                        }
                    }

                    tasks.Add(NginxVhostConfGenerate(website));
                }
            }

            // The vhosts are written concurrently. If any write fails, the first exception is
            // rethrown after all tasks have finished.
            await Task.WhenAll(tasks);
        }


        /// <summary>
        ///     为指定版本的 PHP 生成配置文件。
        /// </summary>
        /// <param name="serviceName">
        ///     服务名称：
        ///     应该为 'php'、'php-fpm'、'php-cli'、'php-cgi' 之一。
        /// </param>
        /// <param name="majorVersion">
        ///     PHP 主版本号，比如 '8.2'
        /// </param>
        /// <param name="version">
        ///     具体 PHP 版本，比如：8.2.28
        /// </param>
        public static async Task PHPConfGenerate(string serviceName, string majorVersion, string? version)
        {
            // Algo: If version parameter is empty string, get the latest version for this service via database.
            if (string.IsNullOrEmpty(version))
            {
                // use latest version for this service
                version = DatabaseHelper.GetLatestVersion(serviceName, majorVersion);
            }

            var phpService = ServiceLocator.GetService<Configuration.Services.IPhpConfigurationService>();
            // Only majorVersion is passed to the registered IPhpConfigurationService. The rendered
            // file is saved in the next step.
            var configFile = await phpService.GenerateConfigFileAsync(majorVersion);
            await ConfFileWriter.SaveConfFile(configFile);

            DebugLog.Log($"PHP {majorVersion} done.");
        }

        /// <summary>
        /// Create soft link between inner php.ini -> ect php.ini
        /// </summary>
        /// <param name="majorVersion"></param>
        public static async Task LinkPhpIniToEctPath(string majorVersion)
        {
            // With basePath B and version "8.3", this is B/ect/php/8.3/php.ini. An empty version
            // gives B/ect/php/php.ini.
            var phpIniFilePath = Path.Combine(
                AppSettings.basePath,
                "ect",
                "php",
                majorVersion,
                "php.ini");

            // With the same inputs, this is B/<DIR_CONF>/php/8.3/php.ini.
            var linkPhpIniFilePath = Path.Combine(
                AppSettings.basePath,
                Constants.DIR_CONF,
                "php",
                majorVersion,
                "php.ini");

            // A failure here is reported to the user and does not throw.
            var created = await LinkHelper.CreateFileLink(phpIniFilePath, linkPhpIniFilePath, true);
            if (!created)
            {
                // Handle error: show a message to the user
                DebugLog.Log($"Create link failed from {phpIniFilePath} to {linkPhpIniFilePath}");
                GlobalMessageService.ShowAsync($"Create php.ini {majorVersion} link failed.");
            }
        }

        /// <summary>
        ///     为指定版本的 Web 服务器生成配置文件。
        ///     仅 Nginx 会生成主配置文件。
        /// </summary>
        /// <param name="serviceName">服务名称</param>    
        /// <param name="majorVersion">服务的主版本号</param>
        /// <param name="domain">指定的域名。</param>
        public static async Task WebServerConfGenerate(string serviceName, string majorVersion,
            string domain)
        {
            // Only Nginx produces files here. Any other service name returns without writing
            // anything.
            switch (serviceName.ToLower())
            {
                case Constants.NGINX:
                    await NginxConfInitGenerate();
                    break;
            }
        }

        /// <summary>
        /// Generate Apache main configuration file `httpd.conf`
        /// </summary>
        /// <returns></returns>
        public static async Task ApacheConfGenerate(string serviceName, string majorVersion, ApacheConfigModel? model = null)
        {
            // We always need to reset existing vHosts to prevent dup/leak
            await Task.WhenAll(
                ApacheConfInitGenerate(model),
                RegenerateAllVhostsConfig(Constants.APACHE));
        }

        /// <summary>
        /// Generate configuration file for exist vhost, so User can edit it then reload the vhost.
        /// </summary>
        /// <param name="website"></param>
        /// <param name="webServer"></param>
        /// <returns></returns>
        public static async Task VhostConfGenerate(WebsiteNavItemModel website, string webServer = "apache")
        {
            if (website.IsHttps && !EnsureWebsiteTlsAssets(website))
            {
                DebugLog.Log($"[{webServer}] 网站 '{website.Name}' 的 HTTPS 证书不可用，跳过该 vhost 的生成。");
                return;
            }

            // There is no ToLower here. webServer must already equal one of the constants exactly,
            // or nothing is written.
            switch (webServer)
            {
                case Constants.NGINX:
                    // Regenerate vhost configuration for the Nginx
                    await ConfFileWriter.SaveConfFile(NginxTemplate.VHostTemplate(website));
                    break;
                case Constants.APACHE:
                    // Regenerate vhost configuration for the Apache
                    await ConfFileWriter.SaveConfFile(ApacheTemplate.VHostTemplate(website));
                    break;
                case Constants.CADDY:
                    // Regenerate vhost configuration for the Caddy
                    await ConfFileWriter.SaveConfFile(CaddyTemplate.VhostTemplate(website));
                    break;
            }
        }

        /// <summary>
        /// Delete exist vhost conf, disable the website
        /// </summary>
        /// <param name="website"></param>
        /// <returns></returns>
        public static async Task VhostConfClear(WebsiteNavItemModel website)
        {
            // Only the first domain names the file, and entries are not trimmed. "a.test,b.test"
            // gives "a.test" plus the suffix. An empty Domains gives "", so the name is just the
            // suffix.
            var firstDomain = website.Domains.Split(",")[0];

            // WebServerType.DEFAULT, or any other value, falls back to the stored web server
            // setting, lowercased. If that setting is missing, Nginx is used.
            string webServer = website.WebServerType switch {
                Models.WebServerType.NGINX => Constants.NGINX,
                Models.WebServerType.APACHE => Constants.APACHE,
                Models.WebServerType.CADDY => Constants.CADDY,
                _ => DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer)?.ToLower() ?? Constants.NGINX,
            };

            // The same NGINX_VHOST_CONF_FILENAME_SUFFIX is applied whichever web server folder is
            // chosen above.
            var filePath = Path.Combine(
                AppSettings.basePath,
                Constants.DIR_CONF,
                webServer,
                Constants.CONF_DIRNAME_VHOSTS,
                firstDomain + Constants.NGINX_VHOST_CONF_FILENAME_SUFFIX
            );
            // Delete the conf file
            await Task.Run(() => 
            {
                // Delete errors are logged and swallowed, so callers can go on to disable the
                // website even when the file stays behind.
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                        DebugLog.Log($"Removed conf file: {filePath}");
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Remove conf file failed: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Generate Apache main configuration file `httpd.conf` 
        /// </summary>
        /// <returns></returns>
        public static async Task ApacheConfInitGenerate(ApacheConfigModel? model = null)
        {
            // The three files are independent and are saved concurrently. If one save fails, the
            // exception surfaces after all of them finish.
            await Task.WhenAll(new List<Task>() {
                // This will get full httpd.conf conf plane text
                // `ConfigFile` will embed remaining vhosts loader conf plane string like 
                //     Include "D:/Env/VelraNo/conf/apache/vhosts/*.conf"
                ConfFileWriter.SaveConfFile(ApacheTemplate.HttpdConfTemplate(model)),

                // Generate magic file content
                ConfFileWriter.SaveConfFile(ApacheTemplate.MgicTemplate(Constants.APACHE, string.Empty)),

                // Generate mime.types
                ConfFileWriter.SaveConfFile(ApacheTemplate.MimeTypesTemplate(Constants.APACHE, string.Empty))
            });
        }

        /// <summary>
        /// Reset vhosts configuration files
        /// </summary>
        /// <returns></returns>
        public static async Task RegenerateAllVhostsConfig(string webServer = Constants.APACHE)
        {
            // remove all /conf/apache/vhosts/*.conf files
            var filesFullFilePath =
                PathConvertor.GetFullPath($"/{Constants.DIR_CONF}/{webServer}/{Constants.CONF_DIRNAME_VHOSTS}");

            if (Directory.Exists(filesFullFilePath))
            {
                var dirInfo = new DirectoryInfo(filesFullFilePath);
                foreach (var file in dirInfo.GetFiles(Constants.NGINX_CONF_FILE_PATTERN))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"Delete {file.Name} failed: {ex.Message}");
                    }
                }
            }

            // The comparison is case-insensitive here. Any unknown name maps to DEFAULT, which
            // means no fully custom site is skipped for that name.
            var expectedWebServer = webServer.ToLower() switch {
                Constants.NGINX => Models.WebServerType.NGINX,
                Constants.APACHE => Models.WebServerType.APACHE,
                Constants.CADDY => Models.WebServerType.CADDY,
                _ => Models.WebServerType.DEFAULT
            };

            var websites = DatabaseHelper.GetAllWebsites();

            var tasks = new List<Task>();
            foreach (var website in websites.Where(w => w.IsEnabled))
            {
                // Full Custom mode: skip template generation when the website's WebServerType conflicts
                // with the web server being regenerated (the website's own config must win).
                if (website.IsFullyCustomMode && website.WebServerType != expectedWebServer
                    && website.WebServerType != Models.WebServerType.DEFAULT)
                {
                    DebugLog.Log($"Website '{website.Name}' is in full custom mode, skip template generation, WebServer={website.WebServerType}, expected {expectedWebServer}.");
                    continue;
                }
                if (website.IsHttps && !EnsureWebsiteTlsAssets(website))
                {
                    DebugLog.Log($"[{webServer}] 网站 '{website.Name}' 的 HTTPS 证书不可用，跳过该 vhost 的生成。");
                    continue;
                }
                // VhostConfGenerate matches webServer case-sensitively, so only the lowercase
                // constant names produce a file.
                tasks.Add(VhostConfGenerate(website, webServer));
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Regenerate the configuration for the given default web server.
        /// </summary>
        /// <param name="defaultServer"></param>
        /// <returns></returns>
        public static async Task RegenerateWebServerConfig(string defaultServer)
        {
            // Apache is matched by a case-insensitive prefix, while the names below must match
            // exactly. This branch only rebuilds the vhosts, not httpd.conf.
            if (defaultServer.StartsWith(Constants.APACHE_NAME, StringComparison.OrdinalIgnoreCase))
            {
                await ConfHelper.RegenerateAllVhostsConfig(Constants.APACHE);
                return;
            }

            switch (defaultServer)
            {
                case Constants.NGINX_NAME:
                    await ConfHelper.RegenerateAllNginxConfig();
                    break;
                case Constants.CADDY_NAME:
                    await ConfHelper.CaddyConfGenerate();
                    break;
                // Any unrecognised server name falls back to a full Nginx regeneration.
                default:
                    await RegenerateAllNginxConfig();
                    break;
            }
        }

        /// <summary>
        /// Caddy configuration file generator.
        /// Called when App started or refreshing configuration file manually.
        /// - Generate `/etc/caddy/Caddyfile`
        /// </summary>
        /// <returns></returns>
        public static async Task CaddyConfGenerate()
        {
            // Generate conf/caddy/conf/Caddyfile
            await ConfFileWriter.SaveConfFile(
                CaddyTemplate.CaddyConfTemplate());
        }

        /// <summary>
        /// Caddy configuration file generator used when generating configuration for the service.
        /// - Generate `/etc/caddy/Caddyfile`
        /// </summary>
        /// <returns></returns>
        public static async Task CandyConfGenerate(string serviceName, string majorVersion)
        {
            await ConfFileWriter.SaveConfFile(
                CaddyTemplate.CaddyConfTemplate());
        }

        /// <summary>
        /// Redis configuration file generator with default settings.
        /// </summary>
        /// <returns></returns>
        public static async Task RedisConfGenerate(string serviceName, string majorVersion)
        {
            var redisFile = await RedisTemplateEngine.RenderAsync(new RedisConfigModel());
            await ConfFileWriter.SaveConfFile(redisFile);
        }

        /// <summary>
        /// Nginx main configuration file. /conf/nignx.conf
        /// 
        /// 其中：
        /// - Nginx 自己的 PHP 版本：packages/php/8.3/ect/php.ini：/etc/php-fpm.d/Nginx.conf
        /// </summary>
        /// <returns></returns>
        public static async Task NginxConfInitGenerate(NginxConfigModel? model = null)
        {
            // Each of these files is independent, so they are saved concurrently. The PHP-FPM
            // includes use NGINX_DEFAULT_PHP_VERSION, not the PHP version of any site.
            await Task.WhenAll(new List<Task>
            {
                // Generate Nginx's PHP-FPM setting in stack
                NginxPhpFpmConfGenerate(Constants.NGINX_DEFAULT_PHP_VERSION),

                // Generate cors.conf
                ConfFileWriter.SaveConfFile(NginxTemplate.CorsConfTemplate()),

                //cors options conf
                ConfFileWriter.SaveConfFile(NginxTemplate.CorsOptionsTemplate()),

                // Generate pathinfo conf
                ConfFileWriter.SaveConfFile(NginxTemplate.PathinfoConfTemplate()),

                // Generate fastcgi params file
                ConfFileWriter.SaveConfFile(NginxTemplate.FastCgiConfTemplate()),

                // Generate fastcgi_params file
                ConfFileWriter.SaveConfFile(NginxTemplate.FastCgiParamsTemplate()),

                //for QUIC support, HTTP/3
                ConfFileWriter.SaveConfFile(NginxTemplate.H3ConfTemplate()),

                // Generate `koi-utf` file
                ConfFileWriter.SaveConfFile(NginxTemplate.KoiUTFTemplate()),

                // Generate `koi-win` file
                ConfFileWriter.SaveConfFile(NginxTemplate.KoiWinTemplate()),

                // Generate `mime-types` file
                ConfFileWriter.SaveConfFile(NginxTemplate.MimeTypesTemplate()),

                // Nginx main configuration file
                ConfFileWriter.SaveConfFile(NginxTemplate.NginxConfTemplate(model)),

                // Generate `scrgi-params` file
                ConfFileWriter.SaveConfFile(NginxTemplate.ScgiParamsTemplate()),

                // Generate uwsgi-params file
                ConfFileWriter.SaveConfFile(NginxTemplate.UwsgiParamsTemplate()),

                // Generate `win-utf` file
                ConfFileWriter.SaveConfFile(NginxTemplate.WinUtfTemplate())
            });
        }

        /// <summary>
        /// Generate the PHP-FPM enable configuration files for Nginx
        /// - `enable-php-xx-pathinfo.conf`: 启用 PathInfo 的站点配置
        /// - `enable-php-xx.conf`：启用 PHP 的站点配置
        /// - `enable-php.conf`：启用 PHP 的站点配置
        /// - `enable-php-pathinfo.conf`：启用 PathInfo 的站点配置
        /// </summary>
        /// <returns></returns>
        public static async Task NginxPhpFpmConfGenerate(string phpVersion)
        {
            await Task.WhenAll(new List<Task>{
                // enable-php-pathinfo.conf
                ConfFileWriter.SaveConfFile(NginxTemplate.EnablePhpFpmDefaultPathinfoTemplate()),
                ConfFileWriter.SaveConfFile(NginxTemplate.EnablePhpFpmDefaultTemplate()),
                ConfFileWriter.SaveConfFile(NginxTemplate.EnablePhpFpmPathinfoTemplate()),
                ConfFileWriter.SaveConfFile(NginxTemplate.EnablePhpFpmTemplate())
            });
        }

        /// <summary>
        /// Generate a vhost conf file for the specified website.
        /// </summary>
        /// <param name="website"></param>
        /// <returns></returns>
        public static async Task NginxVhostConfGenerate(WebsiteNavItemModel website)
        {
            if (website.IsHttps && !EnsureWebsiteTlsAssets(website))
            {
                DebugLog.Log($"网站 '{website.Name}' 的 HTTPS 证书不可用，跳过该 vhost 的生成。");
                return;
            }

            var tasks = new List<Task>
            {
                // Generate Vhost configuration file
                ConfFileWriter.SaveConfFile(NginxTemplate.VHostTemplate(website))
            };

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Clear a vhost conf file generated
        /// </summary>
        /// <param name="website"></param>
        /// <returns></returns>
        public static async Task NginxVhostConfClear(WebsiteNavItemModel website)
        {
            var firstDomain = website.Domains.Split(",")[0];

            var filePath = Path.Combine(
                AppSettings.basePath,
                Constants.DIR_CONF,
                Constants.NGINX,
                Constants.CONF_DIRNAME_VHOSTS,
                firstDomain + Constants.NGINX_VHOST_CONF_FILENAME_SUFFIX
            );
            // Delete the conf file
            await Task.Run(() => 
            {
                try
                {
                    // File.Delete does not throw when the file is already gone, so a second clear
                    // is harmless. Other errors, such as a locked file, are only logged.
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Remove conf file failed: {ex.Message}");
                }
            });
        }

        /// <summary>
        ///     MailPit conf file generate, start stop, etc
        /// </summary>
        public static async Task MailPitConfGenerate(string serviceName, string majorVersion, MailpitConfigModel? configModel = null)
        {
            configModel ??= new MailpitConfigModel();

            var tmpFile = await MailpitTemplateEngine.RenderAsync(configModel);
            await ConfFileWriter.SaveConfFile(tmpFile);
        }

        // 生成 Meilisearch 配置文件
        public static async Task MeilisearchConfGenerate(string serviceName, string majorVersion,
            MeilisearchConfigModel? model = null)
        {
            // A null model falls back to defaults. serviceName is passed to the engine,
            // majorVersion is not.
            model ??= new MeilisearchConfigModel();

            var configFile = await MeilisearchTemplateEngine.RenderAsync(serviceName, model);
            await ConfFileWriter.SaveConfFile(configFile);
        }
        
        /// <summary>
        ///     MinIO conf file generate, start stop, etc
        /// </summary>
        public static async Task MinIOConfGenerate(string serviceName, string majorVersion, MinioConfigModel? model = null)
        {
            model ??= new MinioConfigModel();

            var configAndStartShellFile = await MinioTemplateEngine.RenderAsync(model);
            await ConfFileWriter.SaveConfFile(configAndStartShellFile);
        }

        /// <summary>
        ///     Ollama conf file generate, start stop, etc
        /// </summary>
        public static async Task OllamaConfGenerate(string serviceName, string majorVersion, OllamaConfigDataModel? model = null)
        {
            // The model is chosen in this order: the one passed in, then the stored settings, then
            // defaults.
            model ??= OllamaConfigDataModel.ReadSettings() ?? new OllamaConfigDataModel();

            var modelFile = await OllamaTemplateEngine.RenderAsync(serviceName, model);
            var ollamaServerFile = await OllamaTemplateEngine.RenderServerAsync(serviceName, model);

            // Both files are rendered before either is saved, and the two saves run concurrently.
            await Task.WhenAll(
                ConfFileWriter.SaveConfFile(modelFile, false),
                ConfFileWriter.SaveConfFile(ollamaServerFile, false)
            );
        }

        /// <summary>
        /// Pinggy conf file generate, start stop, etc
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task PinggyConfGenerate(string serviceName, string majorVersion, PinggyConfigModel? model = null)
        {
            model ??= new PinggyConfigModel();

            // The conf file is rendered without the model. Only the env file depends on it.
            var pinggyFile = await PinggyTemplateEngine.RenderConfAsync();
            var pinggyEnvFile = await PinggyTemplateEngine.RenderEnvAsync(model);

            await Task.WhenAll(new[]
                {
                        ConfFileWriter.SaveConfFile(pinggyFile, false),
                        ConfFileWriter.SaveConfFile(pinggyEnvFile, false)
                    });
        }

        /// <summary>
        /// Cloudflared Tunnel conf file generate, start stop, etc
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task CloudflareConfGenerate(string serviceName, string majorVersion, CloudflaredConfigModel? model = null)
        {
            model ??= new CloudflaredConfigModel();

            var tunnelFile = await CloudflareTemplateEngine.RenderAsync(model);

            await Task.WhenAll(new[]
                {
                    ConfFileWriter.SaveConfFile(tunnelFile, false)
                });
        }

        /// <summary>
        /// Frp conf file generate, start stop, etc
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task FrpConfGenerate(string serviceName, string majorVersion, FrpConfigModel? model = null)
        {
            model ??= new FrpConfigModel();

            var frpFile = await FrpTemplateEngine.RenderAsync(model);

            await Task.WhenAll(new[]
                {
                    ConfFileWriter.SaveConfFile(frpFile, false)
                });
        }

        /// <summary>
        /// Ngrok conf file generate, start stop, etc
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static async Task NgrokConfGenerate(string serviceName, string majorVersion, NgrokConfigModel? model = null)
        {
            model ??= new NgrokConfigModel();

            var ngrokFile = await NgrokTemplateEngine.RenderAsync(model);

            await Task.WhenAll(new[]
                {
                    ConfFileWriter.SaveConfFile(ngrokFile, false)
                });
        }

        // ngrok.yml as NgrokConfGenerate writes it (etc/ngrok/ngrok.yml) under the config folder, and ngrok's log file
        public static string GetNgrokConfigPath(string configFolder) => Path.Combine(configFolder, "ngrok", "ngrok.yml");

        /// <summary>
        /// The log file sits directly in logFolder, not in an ngrok subfolder.
        /// </summary>
        public static string GetNgrokLogPath(string logFolder) => Path.Combine(logFolder, "ngrok.log");

        /// <summary>
        /// DnsMasq conf file generate, start stop, etc
        /// </summary>
        public static async Task DnsMasqConfGenerate(string serviceName, string majorVersion)
        {
            // No file is written for DnsMasq. The user only sees a translated notice.
            await GlobalMessageService.ShowAsync(
                LanguageManager.GetTranslatedText("DnsMasq is currently unavailable. The features will be added in the upcoming releases."));
        }
    }
}
