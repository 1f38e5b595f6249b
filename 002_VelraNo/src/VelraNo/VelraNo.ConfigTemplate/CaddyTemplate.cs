/*
 * Builds the text of the Caddy web server configuration from Scriban templates and database data.
 * CaddyConfTemplate renders the main Caddyfile from server settings, plus a block of user-defined
 * PHP rewrite snippets. It also renders and saves a vhost file for every enabled website that is
 * not in fully custom mode, and waits for all those saves before returning. VhostTemplate produces
 * one site's .conf: either the site's custom code as-is, or the vhost template rendered with
 * variables drawn from the site. For PHP sites that render includes a route running php_fastcgi
 * against a version-specific socket, optionally preceded by an import of a named rewrite snippet.
 * Both parsed templates are cached in static fields, each handed to the loader with its own lock
 * object.
 */
using System.Globalization;
using System.Text.Json;
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate
{
    public class CaddyTemplate
    {
        private const string CaddyfileTemplateId = "VelraNo.ConfigTemplate.Templates.caddy.Caddyfile.liquid";
        private const string VhostTemplateId = "VelraNo.ConfigTemplate.Templates.caddy.vhost.conf.liquid";

        /// <summary>
        /// Null until first requested; passed by reference with a lock to ScribanTemplateLoader, so
        /// later renders can reuse the parsed template.
        /// </summary>
        private static Template? _mainTemplate;
        private static Template? _vhostTemplate;

        private static readonly object _mainLock = new object();
        private static readonly object _vhostLock = new object();

        public static ConfigFile CaddyConfTemplate(CaddyConfigModel? model = null)
        {
            // Without a caller-supplied model, settings come from the JSON stored in the database.
            model ??= LoadConfiguration();

            // Null settings become empty strings so the template gets a value rather than null.
            // Paths use forward slashes. The invariant culture keeps month and AM/PM text the same
            // on every machine.
            var mainContext = new ScriptObject
            {
                ["datetime"] = DateTime.Now.ToString("MMM dd, yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                ["server_root"] = PathConvertor.GetFullPath("bin").Replace("\\", "/"),
                ["home_dir"] = PathConvertor.GetFullPath("etc", "caddy").Replace("\\", "/"),
                ["http_port"] = model.HttpPort ?? string.Empty,
                ["https_port"] = model.HttpsPort ?? string.Empty,
                ["bind_ip"] = model.BindIp ?? string.Empty,
                ["email"] = model.Email ?? string.Empty,
                ["rewrite_rules"] = LoadRewriteRules(),
            };

            var mainContent = RenderTemplate(GetMainTemplate(), mainContext);

            // Regenerating the Caddyfile also rewrites site files. Disabled sites and fully custom
            // sites are skipped here, so their existing .conf files are left untouched by this
            // call.
            var allSites = DatabaseHelper.GetAllWebsites();
            var tasks = new List<Task>();
            foreach (var website in allSites)
            {
                if (website.IsEnabled && !website.IsFullyCustomMode)
                {
                    // Rendering happens one site at a time on this thread; only the file saves run
                    // in parallel.
                    var vhost = VhostTemplate(website);
                    tasks.Add(Task.Run(() => ConfFileWriter.SaveConfFile(vhost, false)));
                }
            }

            // Blocks until every save finishes; if a save throws, the exception surfaces here and
            // the Caddyfile is not returned.
            Task.WhenAll(tasks).GetAwaiter().GetResult();

            // The Caddyfile itself is returned, not written; saving it is left to the caller.
            return new ConfigFile
            {
                FileName = "Caddyfile",
                FilePath = Path.Combine(
                    AppSettings.basePath,
                    "etc", "caddy"
                ),
                FileContent = mainContent,
            };
        }

        public static ConfigFile VhostTemplate(WebsiteNavItemModel website)
        {
            string serverName = website.Domains.Split(',')[0];

            // Custom mode with empty custom code falls through to normal template rendering.
            if (website.IsFullyCustomMode && !string.IsNullOrEmpty(website.FullyCustomCode))
            {
                return new ConfigFile
                {
                    FileName = serverName + ".conf",
                    FilePath = PathConvertor.CreateAndGetFullPath("etc", "caddy", "vhosts"),
                    FileContent = website.FullyCustomCode,
                };
            }

            var varEnv = BuildVariableEnvironment(website, serverName);
            var vhostContent = RenderTemplate(GetVhostTemplate(), varEnv);

            return new ConfigFile
            {
                FileName = serverName + ".conf",
                FilePath = PathConvertor.CreateAndGetFullPath("etc", "caddy", "vhosts"),
                FileContent = vhostContent,
            };
        }

        #region Private Methods - Template Loading

        private static CaddyConfigModel LoadConfiguration()
        {
            // An empty setting, or JSON that deserializes to null, yields a default model;
            // malformed JSON makes JsonSerializer throw.
            var settingValue = DatabaseHelper.GetSettingValueByName("caddy.custom.configs");
            if (!string.IsNullOrEmpty(settingValue))
            {
                var model = JsonSerializer.Deserialize<CaddyConfigModel>(settingValue);
                if (model is not null)
                {
                    return model;
                }
            }

            return new CaddyConfigModel();
        }

        private static Template GetMainTemplate()
        {
            return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _mainTemplate, _mainLock, CaddyfileTemplateId);
        }

        private static Template GetVhostTemplate()
        {
            return ScribanTemplateLoader.LoadEmbeddedTemplate(ref _vhostTemplate, _vhostLock, VhostTemplateId);
        }

        #endregion

        #region Private Methods - Template Rendering

        /// <summary>
        /// The keys are the variable names the vhost template reads. route_common stays empty
        /// unless the site is PHP.
        /// </summary>
        private static ScriptObject BuildVariableEnvironment(WebsiteNavItemModel website, string serverName)
        {
            var variableEnv = new ScriptObject
            {
                ["server_name"] = serverName,
                ["ssl_path"] = website.SslCertPath.Replace("\\", "/"),
                ["ssl_key_path"] = website.SslKeyPath.Replace("\\", "/"),
                ["website_type"] = website.WebsiteType.ToString().ToLowerInvariant(),
                ["proxy_host"] = website.ProxyHost ?? string.Empty,
                ["proxy_port"] = website.ProxyPort ?? string.Empty,
                ["redirect_url"] = website.RedirectURL ?? string.Empty,
                ["redirect_code"] = website.RedirectCode ?? string.Empty,
                ["root_path"] = website.PublicRootPath.Replace("\\", "/"),
                ["route_common"] = string.Empty,
            };

            if (website.WebsiteType == WebsiteType.PHP)
            {
                // The site's PHP version picks the socket that php_fastcgi will target.
                var fastCgiPass = GetFastCgiPass(website.GetPHPVersion());
                string phpRewriteRule = ResolvePhpRewriteRule(website, fastCgiPass);
                // The resolved rule text, not the bare socket, is what gets wrapped in the route
                // block.
                variableEnv["route_common"] = BuildFastCgiPassFromDb(website, phpRewriteRule);
            }

            return variableEnv;
        }

        /// <summary>
        /// Three cases. A name with the marker prefix is looked up as a Caddy template and imported
        /// by its lowercased short name, falling back to plain php_fastcgi when no PHP-category
        /// template is found. Otherwise, a built-in enum rule other than None or PHP is imported by
        /// its lowercased enum name. Anything else gives plain php_fastcgi.
        /// </summary>
        private static string ResolvePhpRewriteRule(WebsiteNavItemModel website, string fastCgiPass)
        {
            string ruleName = website.PhpRewriteRuleName;

            if (ruleName.StartsWith(VelraNo.Services.RewriteRuleManager.PhpRewriteRuleNameMarker, StringComparison.OrdinalIgnoreCase))
            {
                string templateName = RewriteRuleManager.ResolveTemplateName(ruleName, WebServerType.CADDY);
                var template = DatabaseHelper.GetTemplateByName(templateName);

                if (template is not null && string.Equals(template.Category, RewriteRuleManager.PhpCategory, StringComparison.OrdinalIgnoreCase))
                {
                    // Lowercasing with ExtractRuleName matches the snippet name LoadRewriteRules
                    // declares in the Caddyfile, so the import resolves.
                    string shortName = RewriteRuleManager.ExtractRuleName(template.Name).ToLowerInvariant();
                    return $"import {shortName}\nphp_fastcgi {fastCgiPass}";
                }

                DebugLog.Log($"Rewrite rule '{templateName}' not found, falling back to default for site {website.Domains}",
                    ModuleLogSource.WebServer.Caddy, nameof(website));
                return $"php_fastcgi {fastCgiPass}";
            }

            if (website.PhpRewriteRule is not (PhpRewriteRule.None or PhpRewriteRule.PHP))
            {
                return $"import {website.PhpRewriteRule.ToString().ToLowerInvariant()}\nphp_fastcgi {fastCgiPass}";
            }

            return $"php_fastcgi {fastCgiPass}";
        }

        /// <summary>
        /// Turns each PHP-category template into a Caddy snippet "(name) { ... }" for the
        /// Caddyfile. With no such templates, returns an empty string, so the template receives
        /// nothing to insert.
        /// </summary>
        private static string LoadRewriteRules()
        {
            var templates = DatabaseHelper.GetTemplatesByCategory(RewriteRuleManager.PhpCategory);
            if (templates.Length == 0)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder();

            sb.AppendLine();
            sb.AppendLine("# User-defined PHP rewrite rules");
            sb.AppendLine();

            foreach (var template in templates)
            {
                string shortName = RewriteRuleManager.ExtractRuleName(template.Name).ToLowerInvariant();
                sb.AppendLine($"    # Rewrite rule: {shortName}");
                sb.AppendLine($"    ({shortName}) {{");

                // Splitting on '\n' and then trimming also strips the '\r' of CRLF text. Blank
                // lines are dropped, so a body of "a\r\n\r\n  b" yields just "a" and "b".
                foreach (string line in template.Template.Split('\n'))
                {
                    string trimmed = line.Trim();
                    if (trimmed.Length > 0)
                    {
                        sb.AppendLine($"            {trimmed}");
                    }
                }

                sb.AppendLine("        }");
                sb.AppendLine();
            }

            return sb.ToString();
        }

        private static string RenderTemplate(Template template, ScriptObject context)
        {
            // A fresh context per render keeps one site's variables from leaking into another
            // render.
            var templateContext = new TemplateContext();
            templateContext.PushGlobal(context);
            return template.Render(templateContext);
        }

        #endregion

        #region Private Methods - PHP Configuration

        private static string BuildFastCgiPassFromDb(WebsiteNavItemModel website, string fastCgiPass)
        {
            var sb = new System.Text.StringBuilder();
            // Marker comments bracket the PHP block, which sets the site root and then runs the
            // rule text inside a route.
            sb.AppendLine("####<PHP RULE>####");
            sb.AppendLine();
            sb.AppendLine($"       root * {website.PublicRootPath.Replace("\\", "/")}");
            sb.AppendLine();
            sb.AppendLine("       route {");
            sb.AppendLine($"           {fastCgiPass}");
            sb.AppendLine("       }");
            sb.AppendLine();
            sb.AppendLine("####</PHP RULE>####");
            return sb.ToString();
        }

        private static string GetFastCgiPass(string version)
        {
            // Versions must match these strings exactly; any other value, including an
            // unrecognized version, uses the 8.4 socket.
            var socketPath = version switch
            {
                "8.2" => VelraNoServicesConstant.Php82MainSocketPath,
                "8.3" => VelraNoServicesConstant.Php83MainSocketPath,
                "8.4" => VelraNoServicesConstant.Php84MainSocketPath,
                "8.0" => VelraNoServicesConstant.Php80MainSocketPath,
                "8.1" => VelraNoServicesConstant.Php81MainSocketPath,
                "5.6" => VelraNoServicesConstant.Php56MainSocketPath,
                "7.0" => VelraNoServicesConstant.Php70MainSocketPath,
                "7.1" => VelraNoServicesConstant.Php71MainSocketPath,
                "7.2" => VelraNoServicesConstant.Php72MainSocketPath,
                "7.3" => VelraNoServicesConstant.Php73MainSocketPath,
                "7.4" => VelraNoServicesConstant.Php74MainSocketPath,
                _ => VelraNoServicesConstant.Php84MainSocketPath
            };

            return socketPath;
        }

        #endregion
    }
}
