/*
 * Builds nginx configuration text and returns each result as a ConfigFile: a name, a directory
 * under AppSettings.basePath/etc/nginx and the content. NginxConfTemplate and VHostTemplate fill a
 * ScriptObject and render an embedded Scriban template with it as globals. The static include
 * files get only a timestamp. For a site, PHPRewriteInclude builds the block body: log paths,
 * optional CORS headers, then a section chosen by website type. For PHP sites, rewrite rules come
 * either from a named template stored in the database or from the built-in table in
 * GenerateRewriteRules. Loaded templates are kept in static fields or a dictionary so later calls
 * can reuse them.
 */
using System.Collections.Generic;
using System;
using Scriban;
using Scriban.Runtime;
using VelraNo.Models;
using System.Globalization;
using VelraNo.ConfigHelper;
using System.IO;
using VelraNo.Utils;
using VelraNo.Services;
using VelraNo.Configuration.Template;
using System.Text;
using VelraNo.Helpers;
using System.Linq;

namespace VelraNo.ConfigTemplate
{
    /// <summary>
    /// Static generator for nginx files. Its include names (cors_options.conf, pathinfo.conf,
    /// enable-php-fpm*.conf) must match the file names written by the static ...Template methods at
    /// the end.
    /// </summary>
    public class NginxTemplate
    {

        /// <summary>
        /// Manifest resource names of the embedded Scriban templates. Each static ...Template
        /// method below pairs one of these with the file name it is written to.
        /// </summary>
        private const string MainTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.main.conf.liquid";
        private const string VhostTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.vhost.conf.liquid";
        private const string CorsTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.cors.conf.liquid";
        private const string CorsOptionsTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.cors_options.conf.liquid";
        private const string EnablePhpFpmTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.enable-php-fpm.conf.liquid";
        private const string EnablePhpFpmDefaultPathinfoTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.enable-php-fpm-default-pathinfo.conf.liquid";
        private const string EnablePhpFpmDefaultTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.enable-php-fpm-default.conf.liquid";
        private const string EnablePhpFpmPathinfoTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.enable-php-fpm-pathinfo.conf.liquid";
        private const string FastCgiConfTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.fastcgi.conf.liquid";
        private const string FastCgiParamsTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.fastcgi_params.liquid";
        private const string H3ConfTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.h3.conf.liquid";
        private const string KoiUTFTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.koi-utf.liquid";
        private const string KoiWinTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.koi-win.liquid";
        private const string MimeTypesTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.mime.types.liquid";
        private const string PathinfoConfTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.pathinfo.conf.liquid";
        private const string ScgiParamsTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.scgi_params.liquid";
        private const string UwsgiParamsTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.uwsgi_params.liquid";
        private const string WinUtfTemplateName = "VelraNo.ConfigTemplate.Templates.nginx.win-utf.liquid";
        /// <summary>
        /// GetMainTemplate passes _serverRuleLock to the loader and GetVhostTemplate passes
        /// _locationRuleLock, so the two lazy loads use separate locks.
        /// </summary>
        private static readonly object _locationRuleLock = new object();
        private static readonly object _serverRuleLock = new object();
        /// <summary>
        /// Guards writes to _embeddedTemplateCache in GetEmbeddedTemplate.
        /// </summary>
        private static readonly object _templateCacheLock = new object();
        /// <summary>
        /// Templates rendered by RenderStaticTemplate, keyed by resource name. GetEmbeddedTemplate
        /// fills it on the first request for each name.
        /// </summary>
        private static readonly Dictionary<string, Template> _embeddedTemplateCache = new();

        /// <summary>
        /// Passed by ref to ScribanTemplateLoader.LoadEmbeddedTemplate, which receives the field so
        /// it can fill and reuse it across calls.
        /// </summary>
        private static Template? _mainTemplate;
        private static Template? _vhostTemplate;

        /// <summary>
        /// Represents a collection of rewrite rules for Nginx server blocks, location blocks, and special PHP handling paths.
        /// </summary>
        public class NginxRewriteResult
        {
            /// <summary>
            /// Server block rewrite rules
            /// </summary>
            public string ServerBlockRules { get; set; } = string.Empty;

            /// <summary>
            /// Location block rewrite rules
            /// </summary>
            public string LocationBlockRules { get; set; } = string.Empty;

            /// <summary>
            /// Specific PHP paths requiring special handling
            /// </summary>
            public List<string> SpecialPhpHandlingPaths { get; set; } = new List<string>();
        }


        /// <summary>
        /// Generates rewrite rules for Nginx server configuration based on the specified rewrite type.
        /// </summary>
        /// <param name="rewriteType">The type of rewrite to apply. Unknown types fall back to the default rule.</param>
        /// <returns>A NginxRewriteResult containing the generated server and location block rewrite rules.</returns>
        public static NginxRewriteResult GenerateRewriteRules(string rewriteType)
        {
            // Both strings start empty and the list starts empty, so a case that sets only one
            // field leaves the other blank until the headers are added at the end.
            var result = new NginxRewriteResult();

            // Matching ignores case, because the enum name from GeneratePhpRewriteRules (for
            // example "Typecho") becomes "typecho" here. A null rewriteType throws at this call.
            switch (rewriteType.ToLowerInvariant())
            {
                // $args appends the original query string to the front controller, e.g. /post?p=1
                // that is not a file becomes /index.php?p=1.
                case "wordpress":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?$args;
                        }
                        """;
                    break;

                case "laravel":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?$query_string;
                        }
                        """;
                    break;

                case "phalcon":
                    result.LocationBlockRules = """
                        location /
                        {
                            try_files $uri $uri/ /index.php?_url=$uri&$args;
                        }
                        """;
                    break;

                // These three labels share one rule by falling through to the same body. $is_args
                // adds "?" only when a query string exists.
                case "thinkphp":
                case "symfony":
                case "codeigniter":
                    result.LocationBlockRules = """
                        location /
                        {
                            try_files $uri $uri/ /index.php$is_args$args;
                        }
                        """;
                    break;


                case "joomla":
                    result.LocationBlockRules = """
                        location / {
                        try_files $uri $uri/ /index.php?option=$uri&Itemid=$args;
                        }
                        """;
                    break;

                // Produces the same text as "thinkcmf5" below. The path is passed to index.php as
                // the s parameter.
                case "think":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?s=$uri&$args;
                        }
                        """;
                    break;

                // Drupal is the only case here that fills both fields. The .well-known locations
                // go into the server section, and the clean-URL logic and deny rules go into the
                // location section.
                case "drupal":
                    result.ServerBlockRules = """
                        location /.well-known {
                            try_files $uri =404;
                        }

                        location ~ /.well-known/assetlinks.json {
                            try_files $uri /index.php$is_args$args;
                        }
                        """;

                    // This string holds more than location /. It also holds the image and deny
                    // regex locations, all emitted together wherever the location rules are
                    // placed.
                    result.LocationBlockRules = """
                        location / {
                            # 设置一个标记 $drupal_clean_url
                            set $drupal_clean_url 1;

                            # 直接检查 $uri 是否存在，如果存在则回退到 /index.php
                            try_files $uri @drupal;

                            # 检查带有后缀的 URI (比如伪静态，去掉后缀名，str match uri)
                            if ($uri ~ index.php) {
                                set $drupal_clean_url 0;
                            }

                            # 忽略参数列表：wd|app|core|profiles|index|rebuild|upgrade
                            if ($uri ~* /(wd|app|core|profiles|index|rebuild|upgrade|cron)\.php) {
                                set $drupal_clean_url 0;
                            }

                            # 1. 存储上传文件，包括本地文件（Local file uploads）
                            # 2. Views 模块中缓存的图片样式（Imagecache）
                            # 3. 虚拟域名支持（Virtual host support）

                            # 处理带有 '.' 的 URI，比如 index.json，需要重新检查 URI
                            if ($drupal_clean_url = 0) {
                                rewrite ^ /index.php$is_args$args;
                            }
                            rewrite ^ /index.php$is_args$args;
                        }

                        # 确保 .png .gif .jpeg .jpg 静态文件不被权限阻止访问；必须放在更通用的 location 块之前
                        location ~* \.(png|gif|jpeg|jpg)$ {
                            try_files $uri @drupal;
                        }

                        # 保护 .php 文件或文本文件不被直接访问，有些版本的 Drupal 使用 /authorize.php 页面来升级用户权限 
                        location ~* ^.+\.(?:engine|inc|install|info|log|module|ics|make|po|profile|script|theme|twig|sh|txt|tpl(\.php)?|xtmpl)(~|\.sw[op]|\.bak|\.orig|\.save)?$|^\.(?!well-known).* {
                            deny all;
                        }
                        """;
                    break;

                case "codeigniter4":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?=$uri&$args;
                        }
                        """;
                    break;

                case "codeigniter3":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?$args;
                        }
                        """;
                    break;

                case "thinkcmf5":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?s=$uri&$args;
                        }
                        """;
                    break;

                // Looks files up under public/wp/ relative to the site root and falls back to that
                // folder's index.php.
                case "bootstrapwp":
                    result.LocationBlockRules = """
                        location / {
                            set $wp_root "public/wp/";
                            try_files /$wp_root$uri /public/wp/index.php?$args;
                        }
                        """;
                    break;

                case "z-blog":
                    result.LocationBlockRules = """
                        location /
                        {
                            try_files $uri $uri/ /index.php$is_args$args;
                        }
                        """;
                    break;

                case "typecho":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php$is_args$args;
                        }
                        """;
                    break;

                // The two paths become exact-match locations in HandlePhpWebsite. The server rules
                // include pathinfo.conf, which PathinfoConfTemplate writes.
                case "phppathinfo":
                    result.SpecialPhpHandlingPaths.Add("index.php");
                    result.SpecialPhpHandlingPaths.Add("pathinfo.php");
                    result.LocationBlockRules = """
                        location / { try_files $uri $uri/ /index.php?$args; }
                        """;
                    result.ServerBlockRules = """
                        include pathinfo.conf;
                        """;
                    break;

                // Returns 404 for /actuator/ at server level. The location block only changes
                // proxy buffering and client-abort behaviour.
                case "halo":
                    result.ServerBlockRules = """
                        location /actuator/ {
                                return 404;
                        }
                        """;
                    result.LocationBlockRules = """
                        location / {
                            proxy_buffering  off;
                            proxy_ignore_client_abort on;
                        }
                        """;
                    break;

                // Only server rules are set. After the header step below, the location rules
                // consist of the header line alone.
                case "symfony5":
                    result.ServerBlockRules = """
                        location ~ ^/index\.php(/|$) {
                            try_files $uri $uri/ /index.php?$query_string;
                            internal;
                        }
                        """;
                    result.LocationBlockRules = "";
                    break;

                case "tp8":
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php?$query_string;
                        }
                        """;
                    break;

                // A bare try_files at server level rather than inside a location block.
                case "yii2":
                    result.ServerBlockRules = """
                        try_files $uri $uri/ /index.php$is_args$args;
                        """;
                    result.LocationBlockRules = "";
                    break;

                // Every unrecognised name lands here. The text is identical to the typecho and
                // z-blog rules.
                default:
                    result.LocationBlockRules = """
                        location / {
                            try_files $uri $uri/ /index.php$is_args$args;
                        }
                        """;
                    break;

            }

            // After this step neither string is ever empty; each holds at least its header line.
            // For symfony5, LocationBlockRules becomes "# === Rewrite rules for location === #\n".
            // Trim removes the indentation and line breaks left by the raw literals.
            result.ServerBlockRules = "# === Rewrite rules for server === #\n" + result.ServerBlockRules.Trim();
            result.LocationBlockRules = "# === Rewrite rules for location === #\n" + result.LocationBlockRules.Trim();

            return result;
        }



        /// <summary>
        /// A null or omitted model is replaced by a default NginxConfigModel. Each model property
        /// is then copied under the variable name the main template reads.
        /// </summary>
        public static ConfigFile NginxConfTemplate(NginxConfigModel model = null!)
        {
            if (model == null)
            {
                model = new NginxConfigModel();
            }

            // Keys must match the variable names in the main template. A key the template uses
            // that is missing here is not supplied by this method. The timestamp uses local time
            // in a culture-independent format.
            var data = new ScriptObject
            {
                ["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["worker_processes"] = model.WorkerProcesses,
                ["error_log"] = PathConvertor.CreateAndGetFullFilePathForConfig("runtime", "nginx_error.log"),
                ["worker_rlimit_nofile"] = model.WorkerRlimitNoFile,
                ["worker_connections"] = model.WorkerConnections,
                ["enable_http2"] = model.HTTP2,
                ["enable_http3"] = model.HTTP3,
                ["server_names_hash_bucket_size"] = model.ServerNamesHashBucketSize,
                ["client_header_buffer_size"] = model.ClientHeaderBufferSize,
                ["large_client_header_buffers"] = model.LargeClientHeaderBuffers,
                ["client_max_body_size"] = model.ClientMaxBodySize,
                ["sendfile_max_chunk"] = model.SendfileMaxChunk,
                ["tcp_nodelay"] = model.TCPNodelay,
                ["keepalive_timeout"] = model.KeepAliveTimeOut,
                ["fastcgi_connect_timeout"] = model.FastCGIConnectTimeout,
                ["fastcgi_send_timeout"] = model.FastCGISendTimeout,
                ["fastcgi_read_timeout"] = model.FastCGIReadTimeout,
                ["fastcgi_buffer_size"] = model.FastcgiBufferSize,
                ["fastcgi_buffers"] = model.FastcgiBuffers,
                ["fastcgi_busy_buffers_size"] = model.FastcgiBusyBuffersSize,
                ["fastcgi_temp_file_write_size"] = model.FastcgiTempFileWriteSize,
                ["enable_gzip"] = model.Gzip,
                ["gzip_min_length"] = model.GzipMinLength,
                ["gzip_buffers"] = model.GzipBuffers,
                ["gzip_comp_level"] = model.GzipCompLevel,
                ["gzip_types"] = model.GzipTypes,
                ["server_tokens"] = model.ServerTokens,
            };
            string nginxConfig = RenderTemplateWithData(GetMainTemplate(), data);


            // Written as basePath/etc/nginx/nginx.conf.
            return new ConfigFile
            {
                FileName = "nginx.conf",
                FilePath = Path.Combine(Services.AppSettings.basePath, "etc", "nginx"),
                FileContent = nginxConfig
            };
        }


        /// <summary>
        /// Renders one site's server configuration. serverName is the first comma-separated entry
        /// of Domains, not trimmed, so "a.com, b.com" gives "a.com". That name is also the output
        /// file name, a.com.conf.
        /// </summary>
        public static ConfigFile VHostTemplate(WebsiteNavItemModel website)
        {
            var serverName = website.Domains.Split(",")[0];

            // In fully custom mode the user's text is returned verbatim, skipping template
            // rendering and PHPRewriteInclude. Empty custom code falls through to normal
            // generation.
            if (website.IsFullyCustomMode && !string.IsNullOrEmpty(website.FullyCustomCode))
            {
                return new ConfigFile
                {
                    FileName = $"{serverName}.conf",
                    FilePath = Path.Combine(Services.AppSettings.basePath, "etc", "nginx", "vhosts"),
                    FileContent = website.FullyCustomCode
                };
            }

            // server_names trims entries and drops empty ones: "a.com, b.com," becomes "a.com
            // b.com". The listen directives are built as complete IPv6 lines, e.g. HttpPort 8080
            // gives "listen [::]:8080;". Without a custom port they use 80 and 443.
            var site = new ScriptObject
            {
                ["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                ["serverName"] = serverName,
                ["server_names"] = string.Join(" ", website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)),
                ["is_http"] = website.WebProtocol == HostProtocolType.Http,
                ["is_https_http"] = website.WebProtocol == HostProtocolType.HttpHttps,
                ["is_https"] = website.IsHttps,
                ["http_port"] = (website.IsCustomPort ? ("listen [::]:" + website.HttpPort + ";") : ("listen [::]:80;")),
                ["https_port"] = (website.IsCustomPort ? ("listen [::]:" + website.HttpsPort + " ssl;") : ("listen [::]:443 ssl;")),
                ["ssl_cert"] = PathConvertor.Convert(website.SslCertPath),
                ["ssl_key"] = PathConvertor.Convert(website.SslKeyPath),
                ["website_content"] = PHPRewriteInclude(website),
            };
            string websiteConfig = RenderTemplateWithData(GetVhostTemplate(), site);
            return new ConfigFile
            {
                FileName = $"{serverName}.conf",
                FilePath = Path.Combine(Services.AppSettings.basePath, "etc", "nginx", "vhosts"),
                FileContent = websiteConfig
            };
        }

        /// <summary>
        /// Backslash-escapes single quotes because the values are placed inside single-quoted
        /// add_header arguments. For example a'b becomes a\'b. No other characters are changed.
        /// </summary>
        private static string EscapeTemplateString(string value)
        {
            return value.Replace("'", "\\'");
        }

        /// <summary>
        /// Builds the website_content block for the vhost template: log directives, optional CORS
        /// headers, then the section for the site type. The log file names embed the whole Domains
        /// string, so "a.com,b.com" gives logs/nginx/access.a.com,b.com.log.
        /// </summary>
        private static string PHPRewriteInclude(WebsiteNavItemModel website)
        {
            var sb = new StringBuilder();

            sb.AppendLine($@"access_log {PathConvertor.CreateAndGetFullFilePathForConfig($"logs/nginx/access.{website.Domains}.log")};");
            sb.AppendLine();
            sb.AppendLine($"error_log {PathConvertor.CreateAndGetFullFilePathForConfig($"logs/nginx/error.{website.Domains}.log")};");
            sb.AppendLine();

            // CORS headers
            if (website.IsCorsEnabled)
            {
                sb.AppendLine("""
                # === Cors start === #
                """);

                // Origin, methods and headers are escaped for single quotes.
                sb.AppendLine($"""add_header 'Access-Control-Allow-Origin'     '{EscapeTemplateString(website.CorsFactor.CorsAllowOrigin)}'     always;""");
                sb.AppendLine($"""add_header 'Access-Control-Allow-Methods'    '{EscapeTemplateString(website.CorsFactor.CorsAllowMethods)}'    always;""");
                // Credentials is not passed through EscapeTemplateString; its value is inserted as
                // formatted.
                sb.AppendLine($"""add_header 'Access-Control-Allow-Credentials' '{website.CorsFactor.CorsAllowCredentials}'                    always;""");
                sb.AppendLine($"""add_header 'Access-Control-Allow-Headers'    '{EscapeTemplateString(website.CorsFactor.CorsAllowHeaders)}'    always;""");

                sb.AppendLine("""
                # === Cors end === #
                """);
                sb.AppendLine();
            }

            // Now, add the main content
            sb.Append(RenderWebsiteConfig(website));

            // TrimEnd drops trailing blank lines so the block ends cleanly where the vhost
            // template inserts it.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Dispatches on WebsiteType. An unmatched type yields an empty section, so the site block
        /// then holds only the log directives and any CORS headers.
        /// </summary>
        private static string RenderWebsiteConfig(WebsiteNavItemModel website)
        {
            return website.WebsiteType switch
            {
                WebsiteType.Php => HandlePhpWebsite(website),
                WebsiteType.Static => HandleStaticWebsite(website),
                WebsiteType.Redirect => HandleRedirectWebsite(website),
                WebsiteType.Rproxy => HandleReverseProxyWebsite(website),
                _ => string.Empty, // No website type matched
            };
        }

        private static string HandlePhpWebsite(WebsiteNavItemModel website)
        {
            var index = 0;
            var publicPathSepecialHandle = "enable-php-fpm.conf";
            if (index != 0)
            {
                publicPathSepecialHandle = "enable-php-fpm-pathinfo.conf";
            }
            // Only a Domains value of exactly "default" switches to the default-pathinfo include.
            // EnablePhpFpmDefaultPathinfoTemplate writes that file.
            if (website.Domains == "default")
            {
                publicPathSepecialHandle = "enable-php-fpm-default-pathinfo.conf";
            }

            var sb = new StringBuilder();

            sb.AppendLine("""
            # === PHP support === #
            """);

            // The document root for the whole server block comes from PublicRootPath converted by
            // PathConvertor.
            sb.AppendLine($"root {PathConvertor.Convert(website.PublicRootPath)};");
            sb.AppendLine();
            // The value comes from website.GetPHPVersionAsPort() and is emitted as an nginx set
            // directive before the PHP location.
            sb.AppendLine($"set $php_fpm_pass {website.GetPHPVersionAsPort()};");
            // The regex matches a .php segment preceded by a non-slash character and followed by
            // "/" or the end. Both /index.php and /index.php/a/b match; /.php does not. Double
            // braces in the interpolated string produce single literal braces.
            sb.AppendLine($"location ~ [^/]\\.php(/|$) {{ include {publicPathSepecialHandle}; }}");

            sb.AppendLine();

            // Output order is fixed: server rules, then exact-match PHP paths, then the CORS
            // options include, then location rules.
            var result = GeneratePhpRewriteRules(website);

            // Results from GenerateRewriteRules always pass this check because of their header
            // line. A database rule with empty server text is skipped.
            if (!string.IsNullOrWhiteSpace(result.ServerBlockRules))
            {
                sb.AppendLine("""
               # === rewrite rules for server === #
               """);

                sb.AppendLine(result.ServerBlockRules);
                sb.AppendLine();
            }

            // Exact-match locations take precedence over regex locations in nginx. For phppathinfo
            // this emits "location = /index.php { include enable-php-fpm.conf; }" and the same
            // block for pathinfo.php.
            if (result.SpecialPhpHandlingPaths.Any())
            {
                sb.AppendLine("""
                # === Deny .php* access === #
                """);
                foreach (var specialPath in result.SpecialPhpHandlingPaths)
                {
                    sb.AppendLine($"location = /{specialPath} {{");
                    sb.AppendLine($"    include {publicPathSepecialHandle};");
                    sb.AppendLine("""
                    }
                    """);
                }
                sb.AppendLine();
            }


            sb.AppendLine("""
            # === rewrite rules === #
            """);

            // cors_options.conf is written by CorsOptionsTemplate. Here it is included before the
            // location rules.
            if (website.IsCorsEnabled)
            {
                sb.AppendLine("""
                include cors_options.conf;
                """);
            }

            // A database rule whose location text is blank is left out entirely.
            if (!string.IsNullOrWhiteSpace(result.LocationBlockRules))
            {
                sb.AppendLine(result.LocationBlockRules);
            }

            sb.AppendLine();

            return sb.ToString();
        }


        /// <summary>
        /// Static sites get only a location / with the root and index files. There is no PHP
        /// handling and no rewrite fallback.
        /// </summary>
        private static string HandleStaticWebsite(WebsiteNavItemModel website)
        {
            var sb = new StringBuilder();
            sb.AppendLine("""
            # === rewrite rules === #
            """);

            if (website.IsCorsEnabled)
            {
                sb.AppendLine("""
                include cors_options.conf;
                """);
            }

            // With $$ the interpolation uses double braces, so the single braces stay literal
            // nginx block delimiters.
            sb.AppendLine($$"""
            location / {
                root {{PathConvertor.Convert(website.PublicRootPath)}};
            """);
            sb.AppendLine("""
                index index.html index.htm;
            """);
            sb.AppendLine("""
            }
            """);

            return sb.ToString();
        }

        /// <summary>
        /// Only the exact strings "301" and "302" produce output. Any other code yields an empty
        /// section, so the site gets no redirect directive.
        /// </summary>
        private static string HandleRedirectWebsite(WebsiteNavItemModel website)
        {
            var sb = new StringBuilder();

            if (website.RedirectCode == "301")
            {
                // permanent makes nginx answer 301 and redirect makes it answer 302. RedirectURL
                // is inserted unchanged, and the captured path is not appended to it.
                sb.AppendLine($"""
                rewrite ^/(.*?)$ {website.RedirectURL} permanent;
                """);
            }
            else if (website.RedirectCode == "302")
            {
                sb.AppendLine($"""
                rewrite ^/(.*?)$ {website.RedirectURL} redirect;
                """);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reverse proxy section: fixed forwarding headers, HTTP/1.1 and 60-second timeouts, with
        /// the target built from ProxyHost and ProxyPort.
        /// </summary>
        private static string HandleReverseProxyWebsite(WebsiteNavItemModel website)
        {
            var sb = new StringBuilder();

            sb.AppendLine("""
            # === rewrite rules === #
            """);

            if (website.IsCorsEnabled)
            {
                sb.AppendLine("""
                include cors_options.conf;
                """);
            }

            sb.AppendLine("""
            # === Nginx proxy === #
            """);

            sb.AppendLine("""
            location / {
            """);

            sb.AppendLine("""
                proxy_redirect off;
            """);

            // The Host header carries the port as well, e.g. example.com:8080 on a custom port.
            sb.AppendLine("""
                proxy_set_header Host $host:$server_port;
            """);

            sb.AppendLine("""
                proxy_set_header X-Real-IP $remote_addr;
            """);

            sb.AppendLine("""
                proxy_set_header X-Forwarded-For $proxy_add_x_forwarded_for;
            """);

            sb.AppendLine("""
                proxy_set_header X-Forwarded-Proto $scheme;
            """);

            // This limit applies to this location regardless of client_max_body_size in
            // NginxConfigModel, since a location-level value overrides the http-level one.
            sb.AppendLine("""
                client_max_body_size 100M;
            """);

            sb.AppendLine("""
                proxy_http_version 1.1;
            """);

            sb.AppendLine("""
                proxy_connect_timeout 60s;
            """);

            sb.AppendLine("""
                proxy_read_timeout 60s;
            """);

            sb.AppendLine("""
                proxy_send_timeout 60s;
            """);

            sb.AppendLine($"""
                proxy_pass {website.ProxyHost}:{website.ProxyPort};
            """);

            sb.AppendLine("""
            }
            """);


            return sb.ToString();
        }



        /// <summary>
        /// Resolves the Nginx server and location block rewrite rules for a PHP website.
        /// A custom rule name is looked up as a rule template in the database; if no valid
        /// template is found, a fallback rewrite type is used. Otherwise the website's
        /// predefined rewrite type is evaluated.
        /// </summary>
        /// <param name="model">The website whose rewrite rule name or type is used.</param>
        /// <returns>
        /// A <see cref="NginxRewriteResult"/> with the generated rewrite rules.
        /// </returns>
        private static NginxRewriteResult GeneratePhpRewriteRules(WebsiteNavItemModel model)
        {
            // A null rule name throws at the StartsWith call below.
            var rule = model.PhpRewriteRuleName;

            // Custom rule or SOLUTION
            if (rule.StartsWith(RewriteRuleManager.TemplateNamePrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Turns the prefixed rule name into the full stored template name for NGINX.
                var ruleFullName = RewriteRuleManager.ResolveTemplateName(rule, WebServerType.NGINX);
                var fileRewriteRule = DatabaseHelper.GetTemplateByName(ruleFullName);
                // All three checks must pass: the template exists, its category matches, and its
                // JSON parses. Otherwise the code logs and falls back.
                if (fileRewriteRule != null &&
                    string.Equals(fileRewriteRule.Category, RewriteRuleManager.CategoryName, StringComparison.OrdinalIgnoreCase) &&
                    RewriteRuleContent.TryParseJson(fileRewriteRule.Template, out var ruleContent))
                {
                    // The rule's name is prepended as an nginx comment only when location text
                    // exists. Blank text is kept as is so HandlePhpWebsite skips it. Unlike
                    // GenerateRewriteRules, no header lines are added here.
                    var ruleDisplayName = RewriteRuleManager.ExtractRuleName(fileRewriteRule.Name);
                    var locationWithName = string.IsNullOrWhiteSpace(ruleContent.Location)
                        ? ruleContent.Location
                        : $"# {ruleDisplayName}{Environment.NewLine}{ruleContent.Location}";

                    return new NginxRewriteResult
                    {
                        ServerBlockRules = ruleContent.Server,
                        LocationBlockRules = locationWithName,
                        SpecialPhpHandlingPaths = ruleContent.SpecialPhpPaths
                    };
                }

                VelraNo.Utils.DebugLog.Log(
                    $"Rewrite rule template not found: {ruleFullName} for site {model.Domains}, falling back to default PHP rewrite type.",
                    nameof(VelraNo.ConfigTemplate),
                    nameof(NginxTemplate)
                );

                // The fallback is the typecho case, since "Typecho".ToLowerInvariant() is
                // "typecho".
                return GenerateRewriteRules(PhpRewriteRule.Typecho.ToString());
            }

            // Other web server types
            return GenerateRewriteRules(model.PhpRewriteRule.ToString());

        }

        /// <summary>
        /// A fresh TemplateContext per render keeps one render's globals out of another. Pushing
        /// data as a global lets the template read its keys as top-level variables.
        /// </summary>
        private static string RenderTemplateWithData(Template template, ScriptObject data)
        {
            var ctx = new TemplateContext();
            ctx.PushGlobal(data);
            return template.Render(ctx);
        }

        private static Template GetMainTemplate()
        {
            return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _mainTemplate, _serverRuleLock, MainTemplateName);
        }

        private static Template GetVhostTemplate()
        {
            return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _vhostTemplate, _locationRuleLock, VhostTemplateName);
        }

        /// <summary>
        /// Static include files receive only a timestamp and are all written directly under
        /// basePath/etc/nginx.
        /// </summary>
        private static ConfigFile RenderStaticTemplate(string template, string outputFileName)
        {
            var data = new ScriptObject
            {
                ["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            };
            string renderedConfig = RenderTemplateWithData(GetEmbeddedTemplate(template), data);

            return new ConfigFile
            {
                FileName = outputFileName,
                FilePath = Path.Combine(Services.AppSettings.basePath, "etc", "nginx"),
                FileContent = renderedConfig
            };
        }

        /// <summary>
        /// Double-checked lookup: the first read avoids taking the lock once a template is cached.
        /// The second read inside the lock stops two threads that missed together from both
        /// loading. The loader gets a fresh local and the same lock object, which C# lock
        /// re-entrancy allows on the holding thread.
        /// </summary>
        private static Template GetEmbeddedTemplate(string resourceName)
        {
            if (_embeddedTemplateCache.TryGetValue(resourceName, out var cachedTemplate))
            {
                return cachedTemplate;
            }

            lock (_templateCacheLock)
            {
                if (_embeddedTemplateCache.TryGetValue(resourceName, out cachedTemplate))
                {
                    return cachedTemplate;
                }

                Template? template = null;
                var loadedTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(ref template, _templateCacheLock, resourceName);
                // Only reached once per resource name; later calls return the stored template at
                // the first lookup.
                _embeddedTemplateCache[resourceName] = loadedTemplate;
                return loadedTemplate;
            }
        }

        public static ConfigFile CorsConfTemplate()
        {
            return RenderStaticTemplate(CorsTemplateName, "cors.conf");
        }

        /// <summary>
        /// Written as cors_options.conf, the name included by PHP, static and reverse-proxy sites
        /// when CORS is enabled.
        /// </summary>
        public static ConfigFile CorsOptionsTemplate()
        {
            return RenderStaticTemplate(CorsOptionsTemplateName, "cors_options.conf");
        }

        /// <summary>
        /// enable-php-fpm.conf is the include used by HandlePhpWebsite for every site except the
        /// one whose Domains is "default".
        /// </summary>
        public static ConfigFile EnablePhpFpmTemplate()
        {
            return RenderStaticTemplate(EnablePhpFpmTemplateName, "enable-php-fpm.conf");
        }

        /// <summary>
        /// The include selected in HandlePhpWebsite when Domains is exactly "default".
        /// </summary>
        public static ConfigFile EnablePhpFpmDefaultPathinfoTemplate()
        {
            return RenderStaticTemplate(EnablePhpFpmDefaultPathinfoTemplateName, "enable-php-fpm-default-pathinfo.conf");
        }

        public static ConfigFile EnablePhpFpmDefaultTemplate()
        {
            return RenderStaticTemplate(EnablePhpFpmDefaultTemplateName, "enable-php-fpm-default.conf");
        }

        public static ConfigFile EnablePhpFpmPathinfoTemplate()
        {
            return RenderStaticTemplate(EnablePhpFpmPathinfoTemplateName, "enable-php-fpm-pathinfo.conf");
        }

        public static ConfigFile FastCgiConfTemplate()
        {
            return RenderStaticTemplate(FastCgiConfTemplateName, "fastcgi.conf");
        }

        /// <summary>
        /// Standard nginx parameter and charset files are written without an extension, matching
        /// their usual names.
        /// </summary>
        public static ConfigFile FastCgiParamsTemplate()
        {
            return RenderStaticTemplate(FastCgiParamsTemplateName, "fastcgi_params");
        }

        public static ConfigFile H3ConfTemplate()
        {
            return RenderStaticTemplate(H3ConfTemplateName, "h3.conf");
        }

        public static ConfigFile KoiUTFTemplate()
        {
            return RenderStaticTemplate(KoiUTFTemplateName, "koi-utf");
        }

        public static ConfigFile KoiWinTemplate()
        {
            return RenderStaticTemplate(KoiWinTemplateName, "koi-win");
        }

        public static ConfigFile MimeTypesTemplate()
        {
            return RenderStaticTemplate(MimeTypesTemplateName, "mime.types");
        }

        public static ConfigFile PathinfoConfTemplate()
        {
            // pathinfo.conf is included at server level by the phppathinfo rewrite type.
            return RenderStaticTemplate(PathinfoConfTemplateName, "pathinfo.conf");
        }

        public static ConfigFile ScgiParamsTemplate()
        {
            return RenderStaticTemplate(ScgiParamsTemplateName, "scgi_params");
        }

        public static ConfigFile UwsgiParamsTemplate()
        {
            return RenderStaticTemplate(UwsgiParamsTemplateName, "uwsgi_params");
        }

        public static ConfigFile WinUtfTemplate()
        {
            return RenderStaticTemplate(WinUtfTemplateName, "win-utf");
        }
    }
}
