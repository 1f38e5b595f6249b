/*
 * Builds Apache configuration files (httpd.conf, one vhost file per website, mime.types and magic)
 * by rendering embedded Scriban templates with ScriptObject models. Each public entry point builds
 * a model, gets a parsed template from a static cache, renders it through RenderTemplate and wraps
 * the text in a ConfigFile placed under AppSettings.basePath/etc. For vhosts, directive text is
 * built in C# by GenerateDirectives and GenerateRewriteRules and handed to the template as
 * ready-made strings. For httpd.conf, the Listen lines come from scanning every website in the
 * database. The template caches are static, so they are shared by all callers and threads.
 */
using System.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Configuration.Template;
using Scriban;
using Scriban.Runtime;
using VelraNo.Helpers;
using System.Collections.Generic;

namespace VelraNo.ConfigTemplate;

/// <summary>
/// Has no instance state: every member is static, and the only shared state is the template caches
/// and their locks.
/// </summary>
public class ApacheTemplate
{
    // Scriban模板缓存
    private static Template? _httpdTemplate;
    /// <summary>
    /// Parsed vhost template, null until first requested; passed by ref to ScribanTemplateLoader
    /// together with its own lock.
    /// </summary>
    private static Template? _vhostTemplate;
    
    // 模板锁对象，确保线程安全
    private static readonly object _httpdTemplateLock = new object();
    /// <summary>
    /// Each cached template has its own lock object, so loading the httpd template never waits on a
    /// vhost load and the reverse.
    /// </summary>
    private static readonly object _vhostTemplateLock = new object();
    
    // 模式模板缓存字典
    private static readonly Dictionary<string, Template> _patternTemplateCache = new();
    /// <summary>
    /// Guards filling _patternTemplateCache, and is also handed to the loader as its lock object
    /// when a dictionary-cached template is loaded.
    /// </summary>
    private static readonly object _patternTemplateDictLock = new object();
    
    // 模板资源路径
    private const string HttpdTemplatePath = "VelraNo.ConfigTemplate.Templates.apache.httpd.conf.liquid";
    /// <summary>
    /// Embedded resource names, so templates are read from the assembly rather than from disk at
    /// run time.
    /// </summary>
    private const string VhostTemplatePath = "VelraNo.ConfigTemplate.Templates.apache.vhost.conf.liquid";
    /// <summary>
    /// The mime.types and magic resources have no dedicated field; they go through the path-keyed
    /// dictionary cache in LoadEmbeddedTemplate.
    /// </summary>
    private const string MimeTypesTemplatePath = "VelraNo.ConfigTemplate.Templates.apache.mime.types.liquid";
    private const string MagicTemplatePath = "VelraNo.ConfigTemplate.Templates.apache.magic.liquid";

    /// <summary>
    /// 获取VHost模板的ConfigFile
    /// </summary>
    public static ConfigFile VHostTemplate(WebsiteNavItemModel website)
    {
        // The first comma-separated entry, trimmed, becomes both the primary domain and the file
        // name; e.g. "a.test, b.test" gives "a.test" and the file "a.test.conf".
        var domains = website.Domains.Split(",")[0].Trim();
        
        // 检查是否启用了完全自定义模式
        if (website is { IsFullyCustomMode: true, FullyCustomCode: not null and not "" })
        {
            // Fully custom mode writes the user's text verbatim with no template rendering, but to
            // the same file name and folder as the templated branch, so it replaces that site's
            // generated file; an empty or null custom code falls through to templating.
            return new ConfigFile
            {
                FileName = domains + ".conf",
                FilePath = Path.Combine(AppSettings.basePath, "etc", "apache", "vhosts"),
                FileContent = website.FullyCustomCode  // 直接使用用户自定义的完整配置
            };
        }
        
        // 常规模式：使用模板生成
        // 预计算所有自定义域名集合
        var allCustomDomains = website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(d => d.Trim()).Skip(1).ToList();
        
        // more_domains holds every entry after the first as ServerAlias lines, with blank entries
        // dropped; e.g. "a.test,b.test , c.test" yields aliases b.test and c.test. HttpHttps turns
        // on both enable_http and enable_https and is the only protocol that sets custom_https.
        // The timestamp is 14 digits of local time, formatted with the invariant culture.
        var model = new ScriptObject
        {
            ["timestamp"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture),
            ["domain"] = domains,
            ["more_domains"] = DataFormater(allCustomDomains),
            ["enable_http"] = website.WebProtocol == HostProtocolType.Http || website.WebProtocol == HostProtocolType.HttpHttps,
            ["enable_https"] = website.WebProtocol == HostProtocolType.Https || website.WebProtocol == HostProtocolType.HttpHttps,
            ["custom_https"] = website.WebProtocol == HostProtocolType.HttpHttps,
            ["http_port"] = website.HttpPort,
            ["https_port"] = website.HttpsPort,
            ["http_directives"] = GenerateDirectives(website, false),
            ["https_directives"] = GenerateDirectives(website, true),
            ["ssl_cert_path"] = website.SslCertPath,
            ["ssl_key_path"] = website.SslKeyPath,
        };

        // Renders with the shared vhost template; the directive strings are already complete, so
        // the template only places them.
        var content = RenderTemplate(GetVhostTemplate(), model);
        return new ConfigFile
        {
            FileName = domains + ".conf",
            FilePath = Path.Combine(AppSettings.basePath , "etc", "apache", "vhosts"),
            FileContent = content
        };
    }

    #region 私有方法

    /// <summary>
    /// 生成 Apache 配置指令
    /// </summary>
    private static void GenerateDirectives(StringBuilder result, WebsiteNavItemModel website, bool isHttps)
    {
        // CORS 配置
        if (website.IsCorsEnabled)
        {
            // Wrapping the CORS headers in IfModule keeps the config loadable when the headers
            // module is absent; "always" also applies the headers to error responses.
            result.AppendLine("<IfModule headers_module>");
            result.AppendLine("    Header always set Access-Control-Allow-Origin \"*\"");
            result.AppendLine("    Header always set Access-Control-Allow-Methods \"GET, POST, PUT, DELETE, OPTIONS, HEAD\"");
            result.AppendLine("    Header always set Access-Control-Allow-Headers \"Content-Type, Accept, Authorization, X-Requested-With, Origin, Access-Control-Request-Method, Access-Control-Request-Headers\"");
            result.AppendLine("    Header always set Access-Control-Max-Age \"3600\"");
            result.AppendLine("</IfModule>");
            result.AppendLine();
        }
            
        // Dispatches on the lower-cased enum name, so the cases must match the enum member names
        // in lower case; a type with no matching case contributes nothing beyond the CORS block.
        switch (website.WebsiteType.ToString().ToLower())
        {
            case "php":
                // PublicRootPath goes through PathConvertor.Convert before it is quoted into
                // DocumentRoot and the matching Directory block.
                result.AppendLine($"    DocumentRoot \"{PathConvertor.Convert(website.PublicRootPath)}\"");
                result.AppendLine($"    <Directory \"{PathConvertor.Convert(website.PublicRootPath)}\">");
                result.AppendLine("        Options Indexes FollowSymLinks");
                result.AppendLine("        AllowOverride All");
                result.AppendLine("        Require all granted");
                // 根据选择的框架生成重写规则
                result.Append(GenerateRewriteRules(website.PhpRewriteRule));
                // The rewrite rules are appended before the closing tag, so they run in
                // per-directory context, where mod_rewrite matches the path without its leading
                // slash; the PHP choice adds nothing here.
                result.AppendLine("    </Directory>");
                result.AppendLine();

                // FPM代理并设置目录索引文件
                result.AppendLine($"    SetEnv HTTP_HOST \"{PathConvertor.GetFullPathForConfig("Sites", website.GetPHPVersion())}\"");
                // Every .php file is handed to a FastCGI proxy at the address returned by
                // GetPHPVersionAsPort, so the site's PHP version picks which backend runs it.
                result.AppendLine($"    <FilesMatch \"\\.php$\">");
                result.AppendLine($"        SetHandler \"proxy:fcgi://{website.GetPHPVersionAsPort()}\"");
                result.AppendLine("    </FilesMatch>");
                result.AppendLine();

                // 文档根目录路径、目录索引文件
                result.AppendLine("<IfModule dir_module>");
                // index.php is listed first, so it wins over index.html when both exist in a
                // directory.
                result.AppendLine("    DirectoryIndex index.php index.html");
                result.AppendLine("</IfModule>");
                // A second Directory block grants access to the application/public folder under
                // the path derived from the site's PHP version.
                result.AppendLine($"    <Directory \"{PathConvertor.GetFullPathForConfig("Sites", website.GetPHPVersion(), "application", "public")}\">");
                result.AppendLine("        Options Indexes FollowSymLinks");
                result.AppendLine("        Require all granted");
                result.AppendLine("    </Directory>");
                result.AppendLine();
                break;
            case "static":
            // Static and vuesitehistory sites get identical output: a document root with overrides
            // allowed and no rewrite rules of their own.
            case "vuesitehistory":
                result.AppendLine($"    DocumentRoot \"{PathConvertor.Convert(website.PublicRootPath)}\"");
                result.AppendLine($"    <Directory \"{PathConvertor.Convert(website.PublicRootPath)}\">");
                result.AppendLine("        Options Indexes FollowSymLinks");
                result.AppendLine("        AllowOverride All");
                result.AppendLine("        Require all granted");
                result.AppendLine("    </Directory>");
                result.AppendLine();
                break;
            case "rproxy":
                // ProxyRequests off turns off forward proxying, so only the explicit ProxyPass
                // mapping below forwards traffic.
                result.AppendLine("    RewriteEngine On");
                result.AppendLine("    ProxyRequests off");

                result.AppendLine("    <Proxy *>");
                result.AppendLine("        Order Deny,Allow");
                result.AppendLine("        Allow from all");
                result.AppendLine("    </Proxy>");
                result.AppendLine($"    ProxyPass /  http://{website.ProxyHost}:{website.ProxyPort}/");
                // ProxyHTMLURLMap lines rewrite backend URLs found in HTML responses back to "/"
                // on this site.
                result.AppendLine($"    ProxyHTMLURLMap http://localhost:{website.ProxyHost}:{website.ProxyPort}/ /");
                result.AppendLine($"    ProxyHTMLURLMap http://{website.ProxyHost}:{website.ProxyPort}/ /");
                result.AppendLine();
                break;
            case "redirect":
                result.AppendLine("    RewriteEngine On");
                result.AppendLine($"    Redirect permanent / {website.RedirectURL}/");
                result.AppendLine();
                break;
        }
            
        // SSL 证书配置: the vhost template writes SSLCertificateFile/KeyFile from ssl_cert_path/ssl_key_path
    }
    
    /// <summary>
    /// 获取httpd.conf的ConfigFile
    /// </summary>
    public static ConfigFile HttpdConfTemplate(ApacheConfigModel? model = null)
    {
        // 如果没有提供model，使用默认值
        model ??= new ApacheConfigModel();
        
        // A null model is replaced by a default ApacheConfigModel, so every value below is always
        // read from an instance. The modules key receives the Listen lines from
        // GenerateModuleList, which queries the database on every call, and default_types receives
        // the module lines from GenerateMimeTypes. Log, pid and lock paths are resolved through
        // PathConvertor each time the file is built.
        var realModel = new ScriptObject
        {
            ["timestamp"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture),
            ["apache_path"] = PathConvertor.GetFullPathForConfig("homebrew", "bin", "httpd"),
            ["server_name"] = model.ServerName,
            ["server_root"] = model.ServerRoot,
            ["modules"] = GenerateModuleList(model),
            ["http_port"] = model.HttpPort,
            ["https_port"] = model.HttpsPort,
            
            // 性能与连接管理
            ["timeout"] = model.Timeout,
            ["keep_alive"] = model.KeepAlive,
            ["max_keep_alive_requests"] = model.MaxKeepAliveRequests,
            ["keep_alive_timeout"] = model.KeepAliveTimeout,
            
            // 安全与兼容性
            ["use_canonical_name"] = model.UseCanonicalName,
            ["access_file_name"] = model.AccessFileName,
            ["server_signature"] = model.ServerSignature,
            ["hostname_lookups"] = model.HostnameLookups,
            ["server_admin"] = model.ServerAdmin,
            
            // 日志与目录
            ["log_dir"] = PathConvertor.GetFullPathForConfig("Logs" , "apache"),
            ["log_level"] = model.LogLevel,
            ["log_file"] = PathConvertor.CreateAndGetFullFilePathForConfig("Logs" , "apache" , "error.log"),
            ["default_types"] = GenerateMimeTypes(model),
            
            // Worker MPM异步设置
            ["threads_per_child"] = model.ThreadsPerChild,
            ["max_connections_per_child"] = model.MaxRequestsPerChild,
            ["directory_index"] = model.DirectoryIndex,
            ["pid_file"] = PathConvertor.CreateAndGetFullFilePathForConfig("Logs" , "apache" , "apache-httpd.pid"),
            ["lock_file"] = PathConvertor.CreateAndGetFullFilePathForConfig("Logs" , "apache" , "accept.lock"),
            ["virtual_host_include"] = PathConvertor.GetFullPathForConfig("etc", "apache", "httpd-vhosts.conf"),
            ["ssl_session_cache_timeout"] = model.SslSessionCacheTimeout,

            // SSL加密与协议
            ["ssl_cipher_suite"] = model.SslCipherSuite,
            ["ssl_proxy_cipher_suite"] = model.SslProxyCipherSuite,
            ["ssl_honor_cipher_order"] = model.SslHonorCipherOrder,
            ["ssl_protocol"] = model.SslProtocol,
            ["ssl_proxy_protocol"] = model.SslProxyProtocol,
            ["ssl_strict_sni_vhost_check"] = model.SslStrictSNIVHostCheck,
            ["protocols_honor_order"] = model.ProtocolsHonorOrder,
            
            // 自定义配置注入
            ["include_configs"] = PathConvertor.CreateAndGetFullPathForConfig("etc", "apache", "vhosts"),
            ["webdav_configs"] = PathConvertor.GetFullPathForConfig("envs", "environments", "options.conf"),
        };

        // Uses the httpd template cached separately from the vhost template.
        var content = RenderTemplate(GetHttpdTemplate(), realModel);

        // Written to etc/apache/httpd.conf under the base path; the fixed name means each call
        // produces the same target file.
        return new ConfigFile
        {
            FileName = "httpd.conf",
            FilePath = Path.Combine(AppSettings.basePath , "etc", "apache"),
            FileContent = content
        };
    }

    /// <summary>
    /// 格式化域名列表
    /// </summary>
    private static string DataFormater(List<string> domains)
    {
        // Emits one four-space-indented ServerAlias line per hostname; an empty list gives an
        // empty string, so the template gets no alias lines.
        var result = new StringBuilder();
        foreach (var hostname in domains)
        {
            result.AppendLine($"    ServerAlias {hostname}");
        }
        return result.ToString();
    }
    
    /// <summary>
    /// 生成特定配置的指令
    /// </summary>
    private static string GenerateDirectives(WebsiteNavItemModel website, bool isHttps)
    {
        // Wraps the StringBuilder overload so the model can store a plain string; each call builds
        // a fresh buffer.
        var result = new StringBuilder();
        GenerateDirectives(result, website, isHttps);
        return result.ToString();
    }
    
    /// <summary>
    /// 生成Listen指令
    /// </summary>
    private static string GenerateModuleList(ApacheConfigModel model)
    {
        // 获取所有自定义端口
        var websites = DatabaseHelper.GetAllWebsites();
        // A HashSet removes duplicates, so two websites both on 8080 produce a single "Listen
        // 8080".
        var custom_ports = new HashSet<string>();
        
        foreach (var website in websites)
        {
            // Fully custom sites whose server type is set to something other than APACHE are
            // skipped; an unset (default) type is treated as Apache and counted.
            if (website.IsFullyCustomMode && website.WebServerType != WebServerType.APACHE && website.WebServerType != default)
                continue;
                    
            // Ports equal to the main HTTP or HTTPS port are left out; the comparison is ordinal
            // on strings, so "080" and "80" count as different ports.
            if (!string.IsNullOrEmpty(website.HttpPort) && website.HttpPort != model.HttpPort) 
                custom_ports.Add(website.HttpPort);

            if (!string.IsNullOrEmpty(website.HttpsPort) && website.HttpsPort != model.HttpsPort)
                custom_ports.Add(website.HttpsPort);
        }
            
        // 生成Listen指令
        var result = new StringBuilder();
        // Sorts numerically, with unparsable ports keyed as 0; e.g. {"8443", "8080", "abc"} gives
        // Listen abc, Listen 8080, Listen 8443.
        foreach (var port in custom_ports.OrderBy(p => int.TryParse(p, out var num) ? num : 0))
            result.AppendLine($"Listen {port}");
        
        return result.ToString();
    }
    
    /// <summary>
    /// 生成模块列表
    /// </summary>
    private static string GenerateMimeTypes(ApacheConfigModel model)
    {
        // One line per entry in model.Modules, produced by its ToConfigLine and kept in list
        // order; an empty list yields an empty string.
        var result = new StringBuilder();
        foreach (var module in model.Modules)
        {
            result.AppendLine(module.ToConfigLine());
        }
        return result.ToString();
    }
    
    /// <summary>
    /// 渲染Scriban模板
    /// </summary>
    private static string RenderTemplate(Template template, ScriptObject model)
    {
        // A new TemplateContext per render means no variables or state leak from one render into
        // the next.
        var context = new TemplateContext();
        // Pushing the model as a global lets the template refer to each key, such as http_port,
        // directly by name.
        context.PushGlobal(model);

        return template.Render(context);
    }
    
    /// <summary>
    /// 加载嵌入式模板
    /// </summary>
    private static Template GetHttpdTemplate()
    {
        // Passes the static field by ref so the loader can store the parsed template there, with
        // the field's own lock for coordination.
        return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _httpdTemplate, _httpdTemplateLock, HttpdTemplatePath);
    }

    /// <summary>
    /// 获取指定模板路径的缓存模板，不存在则动态加载并缓存
    /// </summary>
    private static Template LoadEmbeddedTemplate(string templatePath)
    {
        // 优化双重检查锁定缓存
        if (_patternTemplateCache.TryGetValue(templatePath, out var cached))
            return cached;

        // Double-checked: the first lookup avoids the lock once a template is cached, and the
        // second lookup inside the lock stops two threads that both missed from loading and
        // storing the same path twice.
        lock (_patternTemplateDictLock)
        {
            if (_patternTemplateCache.TryGetValue(templatePath, out cached))
                return cached;

            // A fresh null local means the loader's per-field caching is not used here; the
            // dictionary is the cache for these paths.
            Template? tmp = null;
            // The dictionary lock is passed in while already held; C# Monitor locks are reentrant,
            // so the loader locking on it again on the same thread does not block.
            var loaded = ScribanTemplateLoader.LoadEmbeddedTemplate(ref tmp, _patternTemplateDictLock, templatePath);
            _patternTemplateCache[templatePath] = loaded;
            return loaded;
        }
    }
    
    /// <summary>
    /// 获取VHost模板
    /// </summary>
    private static Template GetVhostTemplate()
    {
        // Same pattern as GetHttpdTemplate, using the vhost field and its lock.
        return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _vhostTemplate, _vhostTemplateLock, VhostTemplatePath);
    }
    
    private static ConfigFile CreateConfigFileFromTemplate(string templatePath, string fileName, string directory, string subDirectory) 
    {
        // An empty model: these templates are rendered with no variables supplied.
        var model = new ScriptObject();
        var content = RenderTemplate(LoadEmbeddedTemplate(templatePath), model);

        return new ConfigFile
        {
            FileName = fileName,
            FilePath = Path.Combine(AppSettings.basePath , "etc", directory ?? string.Empty, subDirectory ?? string.Empty),
            FileContent = content
        };
    }

    #endregion

    /// <summary>
    /// Produces the mime.types file under etc/serviceName/majorVersion through the shared helper.
    /// </summary>
    public static ConfigFile MimeTypesTemplate(string serviceName, string majorVersion)
    {
        return CreateConfigFileFromTemplate(
            MimeTypesTemplatePath, 
            "mime.types", 
            serviceName, 
            majorVersion
        );
    }

    /// <summary>
    /// Produces the file named "magic" in the same folder layout as mime.types.
    /// </summary>
    public static ConfigFile MgicTemplate(string serviceName, string majorVersion)
    {
        return CreateConfigFileFromTemplate(
            MagicTemplatePath, 
            "magic", 
            serviceName, 
            majorVersion
        );
    }

    /// <summary>
    /// Apache URL 重写规则
    /// </summary>
    /// <param name="rewriteRule">伪静态的重写规则</param>
    public static string GenerateRewriteRules(PhpRewriteRule rewriteRule)
    {
        // Every line carries a four-space indent so it sits inside the Directory block; values
        // with no case, and PHP, return an empty string.
        var sb = new System.Text.StringBuilder();
        
        switch (rewriteRule)
        {
            // === PHP 原生应用 ===
            case PhpRewriteRule.Laravel:
                // The two conditions skip real directories and files, so only unmatched paths are
                // sent to index.php.
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteRule ^ index.php [L]");
                break;
                
            case PhpRewriteRule.Symfony:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [QSA,L]");
                break;
                
            case PhpRewriteRule.ThinkPHP:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                // The path is passed in the query after "index.php?/"; e.g. /user/1 becomes
                // index.php?/user/1, with no [L] flag on this rule.
                sb.AppendLine("    RewriteRule (.*)$ index.php?/$1");
                break;
                
            case PhpRewriteRule.CodeIgniter:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php?/$1 [L]");
                break;

            case PhpRewriteRule.Yii2:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule . index.php [L]");
                break;

            // === 内容管理系统 ===
            case PhpRewriteRule.WordPress:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                // Requests for index.php itself pass through unchanged ("-") and stop, so the
                // final rule does not rewrite index.php again.
                sb.AppendLine("    RewriteRule ^index\\.php$ - [L]");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule . /index.php [L]");
                break;
                
            case PhpRewriteRule.Drupal:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                // The matched path is passed as q, and QSA keeps the original query string, so
                // /node/1?x=2 becomes index.php?q=node/1&x=2.
                sb.AppendLine("    RewriteRule ^(.+)$ index.php?q=$1 [L,QSA]");
                break;
                
            case PhpRewriteRule.Joomla:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;

            case PhpRewriteRule.Typecho:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php?/$1 [L]");
                break;

            case PhpRewriteRule.Grav:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php");
                break;
                
            case PhpRewriteRule.CraftCMS:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                // The path is passed as the p parameter, with QSA keeping any existing query
                // string.
                sb.AppendLine("    RewriteRule ^(.*)$ index.php?p=$1 [QSA,L]");
                break;
                
            case PhpRewriteRule.Statamic:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;

            // === 电商平台 ===
            case PhpRewriteRule.Magento:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.Shopware:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.PrestaShop:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule . /index.php [L]");
                break;
                
            case PhpRewriteRule.OpenCart:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                // The path is passed as the _route_ parameter.
                sb.AppendLine("    RewriteRule ^(.*)$ index.php?_route_=$1 [L]");
                break;

            // === 论坛社区 ===
            case PhpRewriteRule.DiscuzQ:
            // Both Discuz variants share one rule set.
            case PhpRewriteRule.DiscuzX:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.Flarum:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.PhpBB:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [QSA,L]");
                break;

            case PhpRewriteRule.MediaWiki:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                // Only paths under /wiki are rewritten, to index.php in the document root.
                sb.AppendLine("    RewriteRule ^/?wiki(/.*)?$ %{DOCUMENT_ROOT}/index.php [L]");
                break;
                
            case PhpRewriteRule.DokuWiki:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                // Unmatched paths go to doku.php instead of index.php.
                sb.AppendLine("    RewriteRule ^(.*)$ doku.php [QSA,L]");
                break;

            // === 企业应用 ===
            case PhpRewriteRule.Nextcloud:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule . index.php [L]");
                break;
                
            case PhpRewriteRule.Moodle:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php");
                break;
                
            case PhpRewriteRule.SuiteCRM:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;

            case PhpRewriteRule.Matomo:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.Friendica:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;

            // === 其他工具 ===
            case PhpRewriteRule.YOURLS:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteBase /");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^(.*)$ index.php [L]");
                break;
                
            case PhpRewriteRule.Showkase:
                sb.AppendLine("    RewriteEngine On");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-f");
                sb.AppendLine("    RewriteCond %{REQUEST_FILENAME} !-d");
                sb.AppendLine("    RewriteRule ^ index.php [L]");
                break;

            // === 纯 PHP（无重写）===
            case PhpRewriteRule.PHP:
                // 不生成任何重写规则
                break;
        }
        
        // Empty when the selected rule adds nothing, so the caller appends nothing inside the
        // Directory block.
        return sb.ToString();
    }

}
