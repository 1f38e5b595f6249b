/*
 * Manages rewrite rule templates kept through DatabaseHelper. Templates are split into built-in
 * and custom categories for each web server, and the manager maps them to and from the value a
 * website stores in PhpRewriteRuleName. Static helpers translate between template names (a
 * server-specific prefix plus the rule name), site values and display names, and the instance
 * methods list, create, update, delete and duplicate rules on top of them. Custom rules exist only
 * for NGINX and CADDY, and built-in categories only for NGINX and APACHE. Renames and deletions
 * are refused while any website's stored value matches the rule's site value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VelraNo.ConfigTemplate;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services;

public partial class RewriteRuleManager
{

    /// <summary>
    /// Rule names are one or more word characters, so spaces are not allowed; GetDisplayName turns
    /// underscores back into spaces.
    /// </summary>
    private static readonly Regex ValidRuleName = new(@"^\w+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private const string CustomPrefix = "CUSTOM_";

    /// <summary>
    /// Returns null for CADDY and DEFAULT, which GetBuiltinRules turns into an empty array.
    /// </summary>
    private static string? BuiltinCategoryFor(WebServerType webServer) => webServer switch
    {
        WebServerType.NGINX => VelraNo.ConfigTemplate.RewriteRuleSeeds.BuiltinNginxCategory,
        WebServerType.APACHE => VelraNo.ConfigTemplate.RewriteRuleSeeds.BuiltinApacheCategory,
        _ => null
    };

    /// <summary>
    /// Returns null for APACHE and DEFAULT; CreateCustomRule treats null as WebServerNotSupported.
    /// </summary>
    private static string? CustomCategoryFor(WebServerType webServer) => webServer switch
    {
        WebServerType.NGINX => VelraNo.ConfigTemplate.RewriteRuleSeeds.CustomNginxCategory,
        WebServerType.CADDY => VelraNo.ConfigTemplate.RewriteRuleSeeds.CustomCaddyCategory,
        _ => null
    };

    public static bool ValidateRuleName(string name) =>
        !string.IsNullOrEmpty(name) && ValidRuleName.IsMatch(name);

    /// <summary>
    /// Builds the stored template name for a custom rule. It covers the same servers as
    /// CustomCategoryFor, so a non-null category implies a non-null name.
    /// </summary>
    private static string? AddNameFor(WebServerType webServer, string name) => webServer switch
    {
        WebServerType.NGINX => VelraNo.ConfigTemplate.RewriteRuleSeeds.NginxCustomName(name),
        WebServerType.CADDY => VelraNo.ConfigTemplate.RewriteRuleSeeds.CaddyCustomName(name),
        _ => null
    };

    /// <summary>
    /// DEFAULT means use the configured server, so the web server setting is read and parsed; any
    /// other value is returned unchanged.
    /// </summary>
    public static WebServerType ResolveWebServer(WebServerType webServer)
    {
        if (webServer != WebServerType.DEFAULT)
        {
            return webServer;
        }

        var settingValue = DatabaseHelper.GetSettingValueByName(VelraNo.Constants.kSettingWebServer);
        return ParseWebServerName(settingValue);
    }

    /// <summary>
    /// Uses a case-insensitive prefix match: null becomes "NGINX", "apache2" gives APACHE and
    /// "caddy" gives CADDY. Anything unrecognised, such as "iis", falls back to NGINX.
    /// </summary>
    public static WebServerType ParseWebServerName(string? settingValue)
    {
        var value = settingValue ?? nameof(WebServerType.NGINX);

        if (value.StartsWith(nameof(WebServerType.APACHE), StringComparison.OrdinalIgnoreCase))
        {
            return WebServerType.APACHE;
        }

        if (value.StartsWith(nameof(WebServerType.CADDY), StringComparison.OrdinalIgnoreCase))
        {
            return WebServerType.CADDY;
        }

        return WebServerType.NGINX;
    }

    /// <summary>
    /// Unlike ParseWebServerName, this has no fallback server. Text without a known leading server
    /// name yields DEFAULT, for which AddNameFor returns null and UpdateCustomRule reports
    /// WebServerNotSupported.
    /// </summary>
    private static WebServerType ServerFromCategory(string category)
    {
        if (category.StartsWith(nameof(WebServerType.NGINX), StringComparison.OrdinalIgnoreCase))
        {
            return WebServerType.NGINX;
        }

        if (category.StartsWith(nameof(WebServerType.APACHE), StringComparison.OrdinalIgnoreCase))
        {
            return WebServerType.APACHE;
        }

        if (category.StartsWith(nameof(WebServerType.CADDY), StringComparison.OrdinalIgnoreCase))
        {
            return WebServerType.CADDY;
        }

        return WebServerType.DEFAULT;
    }

    /// <summary>
    /// Counts brace depth outside single- or double-quoted text. For example, "a { b '}' }" goes to
    /// depth 1 and back to 0 with the quoted brace ignored, so it returns true, while "} {" fails
    /// at the first character because depth drops below zero. Null or empty content counts as
    /// balanced.
    /// </summary>
    public static bool HasBalancedBraces(string content)
    {
        if (string.IsNullOrEmpty(content))
        {
            return true;
        }

        var depth = 0;
        // Holds the opening quote character while inside a quoted run, or '\0' when outside one.
        var inQuote = '\0';
        for (var i = 0; i < content.Length; i++)
        {
            var c = content[i];
            if (inQuote != '\0')
            {
                // A backslash inside quotes skips the next character, so an escaped quote such as
                // \" does not end the quoted run.
                if (c == '\\' && i + 1 < content.Length)
                {
                    i++;
                }
                else if (c == inQuote)
                {
                    inQuote = '\0';
                }
            }
            else
            {
                switch (c)
                {
                    case '"':
                    case '\'':
                        inQuote = c;
                        break;
                    case '{':
                        depth++;
                        break;
                    case '}':
                        depth--;
                        if (depth < 0)
                        {
                            return false;
                        }
                        break;
                }
            }
        }

        // An unclosed quote swallows the rest of the text, so braces after it are not counted.
        return depth == 0;
    }

    /// <summary>
    /// Only NGINX content passes through RewriteRuleContent; content for other servers is stored as
    /// given.
    /// </summary>
    private static string NormalizeRuleContent(string content, WebServerType webServer)
    {
        if (webServer != WebServerType.NGINX)
        {
            return content;
        }

        return RewriteRuleContent.NormalizeNginxContent(content);
    }

    /// <summary>
    /// Built-in status is decided by the category prefix, not by the template name.
    /// </summary>
    private static bool IsBuiltinTemplate(TemplateModel rule)
        => rule.Category.StartsWith(VelraNo.ConfigTemplate.RewriteRuleSeeds.BuiltinPrefix, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Strips the first matching server prefix, testing them in array order with an ordinal,
    /// case-sensitive comparison. A name with no known prefix is returned whole.
    /// </summary>
    public static string ExtractRuleName(string templateName)
    {
        string[] prefixes =
        [
            VelraNo.ConfigTemplate.RewriteRuleSeeds.NginxBuiltinNamePrefix,
            VelraNo.ConfigTemplate.RewriteRuleSeeds.NginxCustomNamePrefix,
            VelraNo.ConfigTemplate.RewriteRuleSeeds.ApacheBuiltinNamePrefix,
            VelraNo.ConfigTemplate.RewriteRuleSeeds.ApacheCustomNamePrefix,
            VelraNo.ConfigTemplate.RewriteRuleSeeds.CaddyBuiltinNamePrefix,
            VelraNo.ConfigTemplate.RewriteRuleSeeds.CaddyCustomNamePrefix
        ];

        foreach (var prefix in prefixes)
        {
            if (templateName.StartsWith(prefix, StringComparison.Ordinal))
            {
                return templateName.Substring(prefix.Length);
            }
        }
        return templateName;
    }

    public static string GetDisplayName(TemplateModel rule)
        => ExtractRuleName(rule.Name).Replace('_', ' ');

    /// <summary>
    /// Turns a website's stored value into the template name to look up. A custom value carries its
    /// server: the site value prefix followed by "caddy_my_rule" splits at the first underscore
    /// into key "caddy" and rule "my_rule", and the CADDY custom name is built from them.
    /// </summary>
    public static string ResolveTemplateName(string siteValue, WebServerType webServer)
    {
        if (siteValue.StartsWith(VelraNo.ConfigTemplate.RewriteRuleSeeds.SiteValuePrefix, StringComparison.OrdinalIgnoreCase))
        {
            var remainder = siteValue.Substring(VelraNo.ConfigTemplate.RewriteRuleSeeds.SiteValuePrefix.Length);
            var separatorIndex = remainder.IndexOf('_');
            // Requires at least one character before the underscore; otherwise the value is
            // treated as a built-in name below.
            if (separatorIndex > 0)
            {
                var categoryKey = remainder.Substring(0, separatorIndex);
                var ruleName = remainder.Substring(separatorIndex + 1);
                var server = categoryKey.ToUpperInvariant() switch
                {
                    nameof(WebServerType.NGINX) => WebServerType.NGINX,
                    nameof(WebServerType.CADDY) => WebServerType.CADDY,
                    nameof(WebServerType.APACHE) => WebServerType.APACHE,
                    _ => webServer
                };
                // If the key names APACHE, or is unknown and the given server has no custom names,
                // AddNameFor returns null and the raw "key_rule" form is returned.
                return AddNameFor(server, ruleName) ?? $"{categoryKey}_{ruleName}";
            }
        }

        // Built-in values are lowercased and given the built-in prefix of the given server;
        // DEFAULT and NGINX both use the NGINX prefix.
        var lowered = siteValue.ToLowerInvariant();
        return webServer switch
        {
            WebServerType.APACHE => VelraNo.ConfigTemplate.RewriteRuleSeeds.ApacheBuiltinNamePrefix + lowered,
            WebServerType.CADDY => VelraNo.ConfigTemplate.RewriteRuleSeeds.CaddyBuiltinNamePrefix + lowered,
            _ => VelraNo.ConfigTemplate.RewriteRuleSeeds.NginxBuiltinNamePrefix + lowered
        };
    }

    /// <summary>
    /// Works as the inverse of ResolveTemplateName. A custom rule becomes the site value prefix,
    /// the server read from the start of the rule's name, an underscore and the bare name, while a
    /// built-in rule maps through PhpRewriteRule.
    /// </summary>
    public static string ToSiteValue(TemplateModel rule)
    {
        var name = ExtractRuleName(rule.Name);
        if (!IsBuiltinTemplate(rule))
        {
            var server = ServerFromCategory(rule.Name);
            return $"{VelraNo.ConfigTemplate.RewriteRuleSeeds.SiteValuePrefix}{server}_{name}";
        }

        // IsDefined is needed because Enum.TryParse also accepts numeric text such as "99" that
        // matches no member. Such names, and any other name that does not parse, are returned
        // bare.
        if (!System.Enum.TryParse<PhpRewriteRule>(name, true, out var builtin) || !System.Enum.IsDefined(typeof(PhpRewriteRule), builtin))
        {
            return name;
        }

        return VelraNo.ConfigTemplate.RewriteRuleSeeds.ToRuleName(builtin);
    }

    public TemplateModel[] GetBuiltinRules(WebServerType webServer)
    {
        var category = BuiltinCategoryFor(webServer);
        return category != null ? DatabaseHelper.GetTemplatesByCategory(category) : System.Array.Empty<TemplateModel>();
    }

    public TemplateModel[] GetCustomRules(WebServerType webServer)
    {
        var category = CustomCategoryFor(webServer);
        return category != null ? DatabaseHelper.GetTemplatesByCategory(category) : System.Array.Empty<TemplateModel>();
    }

    public TemplateModel? GetRuleById(long id) => DatabaseHelper.GetTemplateById(id);

    /// <summary>
    /// Built-in options come from every PhpRewriteRule member regardless of server. Custom options
    /// are read for the resolved server and get their own header only when at least one exists.
    /// </summary>
    public List<RewriteRuleOption> BuildOptions(WebServerType webServer, Func<string, string> translate)
    {
        var options = new List<RewriteRuleOption>
        {
            RewriteRuleOption.Header(translate(VelraNo.ConfigTemplate.RewriteRuleSeeds.BuiltinRuleSection))
        };

        foreach (PhpRewriteRule builtin in System.Enum.GetValues(typeof(PhpRewriteRule)))
        {
            options.Add(new RewriteRuleOption
            {
                DisplayName = builtin.GetDescription(),
                SiteValue = VelraNo.ConfigTemplate.RewriteRuleSeeds.ToRuleName(builtin),
                BuiltinRule = builtin
            });
        }

        // ResolveWebServer lets DEFAULT pick up the configured server before the custom category
        // is looked up.
        var customRules = GetCustomRules(ResolveWebServer(webServer));
        if (customRules.Length > 0)
        {
            options.Add(RewriteRuleOption.Header(translate(VelraNo.ConfigTemplate.RewriteRuleSeeds.CustomRuleSection)));
            options.AddRange(customRules.Select(rule => new RewriteRuleOption
            {
                DisplayName = ExtractRuleName(rule.Name),
                SiteValue = ToSiteValue(rule)
            }));
        }

        return options;
    }

    /// <summary>
    /// Checks run in order: supported server, valid name, balanced braces, then a name clash. The
    /// first failure is returned and nothing is written; on success the row is read back by name so
    /// the result carries the stored record.
    /// </summary>
    public RewriteRuleResult CreateCustomRule(string name, string content, WebServerType webServer)
    {
        var category = CustomCategoryFor(webServer);
        if (category == null)
        {
            return RewriteRuleResult.Fail(RewriteRuleError.WebServerNotSupported);
        }

        if (!ValidateRuleName(name))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.InvalidName);
        }

        if (!HasBalancedBraces(content))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.UnbalancedBraces);
        }

        // Cannot be null here, because the category check above already ruled out servers without
        // custom names.
        var fullName = AddNameFor(webServer, name);
        if (DatabaseHelper.TemplateExists(fullName))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.DuplicateName);
        }

        DatabaseHelper.UpsertTemplate(category, fullName, NormalizeRuleContent(content, webServer));
        return RewriteRuleResult.Ok(DatabaseHelper.GetTemplateByName(fullName));
    }

    /// <summary>
    /// A null name or null content keeps the current value, and built-in templates are refused.
    /// </summary>
    public RewriteRuleResult UpdateCustomRule(long id, string? name, string? content)
    {
        var existing = DatabaseHelper.GetTemplateById(id);
        if (existing == null)
        {
            return RewriteRuleResult.Fail(RewriteRuleError.RuleNotFound);
        }

        if (IsBuiltinTemplate(existing))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.CannotModifyBuiltin);
        }

        var targetName = existing.Name;
        if (name != null)
        {
            if (!ValidateRuleName(name))
            {
                return RewriteRuleResult.Fail(RewriteRuleError.InvalidName);
            }

            var candidateName = AddNameFor(ServerFromCategory(existing.Name), name);
            if (candidateName == null)
            {
                return RewriteRuleResult.Fail(RewriteRuleError.WebServerNotSupported);
            }

            targetName = candidateName;
            // The duplicate and usage checks run only when the name actually changes, so
            // resubmitting the same name skips them.
            if (!string.Equals(targetName, existing.Name, StringComparison.Ordinal))
            {
                if (DatabaseHelper.TemplateExists(targetName, id))
                {
                    return RewriteRuleResult.Fail(RewriteRuleError.DuplicateName);
                }

                // Websites store the rule's site value, which includes the name. Renaming while
                // the rule is in use would leave those sites holding a value no rule produces, so
                // the usage count is returned with the error.
                var usage = GetRuleUsageCount(existing);
                if (usage > 0)
                {
                    return RewriteRuleResult.Fail(RewriteRuleError.RuleInUse, usage);
                }
            }
        }

        if (content != null && !HasBalancedBraces(content))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.UnbalancedBraces);
        }

        // New content is normalised for the server read from the rule's name, matching what
        // CreateCustomRule does on insert.
        var newContent = content == null
            ? existing.Template
            : NormalizeRuleContent(content, ServerFromCategory(existing.Name));

        DatabaseHelper.UpdateTemplateById(id, targetName, newContent);
        return RewriteRuleResult.Ok(DatabaseHelper.GetTemplateById(id));
    }

    /// <summary>
    /// Refuses to delete built-in rules and any rule a website still uses, and reports the usage
    /// count in the latter case.
    /// </summary>
    public RewriteRuleResult DeleteCustomRule(long id)
    {
        var existing = DatabaseHelper.GetTemplateById(id);
        if (existing == null)
        {
            return RewriteRuleResult.Fail(RewriteRuleError.RuleNotFound);
        }

        if (IsBuiltinTemplate(existing))
        {
            return RewriteRuleResult.Fail(RewriteRuleError.CannotDeleteBuiltin);
        }

        var usage = GetRuleUsageCount(existing);
        if (usage > 0)
        {
            return RewriteRuleResult.Fail(RewriteRuleError.RuleInUse, usage);
        }

        DatabaseHelper.DeleteTemplateById(id);
        return RewriteRuleResult.Ok();
    }

    /// <summary>
    /// Copies the content of any rule, including built-in ones, into a new custom rule for the
    /// server read from the source's name. All of CreateCustomRule's checks apply, so a source
    /// whose name does not yield NGINX or CADDY fails with WebServerNotSupported.
    /// </summary>
    public RewriteRuleResult DuplicateRule(long id, string newName)
    {
        var existing = DatabaseHelper.GetTemplateById(id);
        if (existing == null)
        {
            return RewriteRuleResult.Fail(RewriteRuleError.RuleNotFound);
        }

        return CreateCustomRule(newName, existing.Template, ServerFromCategory(existing.Name));
    }

    public int GetRuleUsageCount(TemplateModel rule, IReadOnlyCollection<WebsiteNavItemModel>? allSites = null)
        => GetSitesUsingRule(rule, allSites).Length;

    /// <summary>
    /// Passing allSites lets a caller that checks many rules load the website list once; otherwise
    /// every call reads all websites. Matching against ToSiteValue is case-insensitive.
    /// </summary>
    public WebsiteNavItemModel[] GetSitesUsingRule(TemplateModel rule, IReadOnlyCollection<WebsiteNavItemModel>? allSites = null)
    {
        var siteValue = ToSiteValue(rule);
        return (allSites ?? DatabaseHelper.GetAllWebsites())
            .Where(website => string.Equals(website.PhpRewriteRuleName, siteValue, StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }
}
