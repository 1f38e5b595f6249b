/*
 * Builds the seed tables for built-in rewrite rules: one nginx entry and one apache entry for each
 * PhpRewriteRule value, including None. Keys come from the name helpers, which add a prefix to the
 * enum name in lowercase. Nginx values are JSON-serialised RewriteRuleContent built from
 * NginxTemplate output, while apache values are the template text stored as is.
 */
using System.Text.Json;
using VelraNo.ConfigTemplate;
using VelraNo.Models;

namespace VelraNo.ConfigTemplate;

/// <summary>
/// Seeds for the built-in rewrite-rule library, generated once for every PHP
/// framework rule.
///
/// Keys are rule names; values are the serialised RewriteRuleContent for nginx
/// and the raw rule text for apache. The category keys are exposed so callers
/// stay aligned.
/// </summary>
public static partial class RewriteRuleSeeds
{
    public const string NginxBuiltinCategory = "builtin_rewrite_nginx";
    public const string NginxCustomCategory = "custom_rewrite_nginx";
    public const string ApacheBuiltinCategory = "builtin_rewrite_apache";
    public const string CaddyCustomCategory = "custom_rewrite_caddy";

    public static string ToRuleName(PhpRewriteRule rule)
        => rule == PhpRewriteRule.None ? "none" : rule.ToString().ToLowerInvariant();

    /// <summary>
    /// ToLowerInvariant keeps built-in keys the same under every culture. Custom names are appended
    /// without changing their case.
    /// </summary>
    public static string NginxBuiltinName(PhpRewriteRule rule) => $"{NginxBuiltinNamePrefix}{rule.ToString().ToLowerInvariant()}";
    public static string ApacheBuiltinName(PhpRewriteRule rule) => $"{ApacheBuiltinNamePrefix}{rule.ToString().ToLowerInvariant()}";
    public static string NginxCustomName(string customName) => $"{NginxCustomNamePrefix}{customName}";
    public static string CaddyCustomName(string customName) => $"{CaddyCustomNamePrefix}{customName}";

    public static IReadOnlyDictionary<string, string> BuildNginxBuiltinRules()
    {
        var result = new Dictionary<string, string>();
        // If enum members share a value, the indexer assignment below overwrites the entry instead
        // of throwing.
        foreach (PhpRewriteRule rule in Enum.GetValues(typeof(PhpRewriteRule)))
        {
            // NginxTemplate receives the enum member's name as a string, unlike ApacheTemplate,
            // which receives the enum value.
            var generated = NginxTemplate.GenerateRewriteRules(rule.ToString());
            var content = new RewriteRuleContent
            {
                Server = generated.ServerBlockRules,
                Location = generated.LocationBlockRules,
                SpecialPhpPaths = new List<string>(generated.SpecialPhpHandlingPaths),
            };
            result[NginxBuiltinName(rule)] = JsonSerializer.Serialize(content);
        }
        return result;
    }

    public static IReadOnlyDictionary<string, string> BuildApacheBuiltinRules()
    {
        var result = new Dictionary<string, string>();
        foreach (PhpRewriteRule rule in Enum.GetValues(typeof(PhpRewriteRule)))
        {
            // The apache value is stored as raw rule text, not JSON.
            result[ApacheBuiltinName(rule)] = ApacheTemplate.GenerateRewriteRules(rule);
        }
        return result;
    }
}
