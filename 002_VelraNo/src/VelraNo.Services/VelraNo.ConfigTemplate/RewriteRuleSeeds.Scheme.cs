namespace VelraNo.ConfigTemplate;

/// <summary>
/// The one naming scheme of rewrite rules, shared by the seeding (DatabaseHelper.SyncBuiltinRewriteRules,
/// TemplateCategory), RewriteRuleManager and the Nginx/Caddy templates.
///
/// - Templates.Category: builtin_rewrite_{server} for the seeded rules (read-only; they start with
///   <see cref="BuiltinPrefix"/>), custom_rewrite_{server} for the user's rules.
/// - Templates.Name: {server}_builtin_{rule} / {server}_custom_{rule}. Names are unique across servers
///   (the upsert matches on Name) and start with the web server's name, which
///   RewriteRuleManager.ServerFromCategory reads back.
/// - Site value (sites.php_rewrite_rule_name): a builtin rule is <see cref="ToRuleName"/> ("laravel");
///   a custom rule is {SiteValuePrefix}{WebServerType}_{rule} ("custom/NGINX_myrule").
/// </summary>
public static partial class RewriteRuleSeeds
{
    public const string BuiltinPrefix = "builtin_";

    public const string BuiltinNginxCategory = NginxBuiltinCategory;
    public const string BuiltinApacheCategory = ApacheBuiltinCategory;
    public const string CustomNginxCategory = NginxCustomCategory;
    public const string CustomCaddyCategory = CaddyCustomCategory;

    public const string NginxBuiltinNamePrefix = "nginx_builtin_";
    public const string NginxCustomNamePrefix = "nginx_custom_";
    public const string ApacheBuiltinNamePrefix = "apache_builtin_";
    public const string ApacheCustomNamePrefix = "apache_custom_";
    public const string CaddyBuiltinNamePrefix = "caddy_builtin_";
    public const string CaddyCustomNamePrefix = "caddy_custom_";

    /// <summary>Marks a site value that names a custom rule template.</summary>
    public const string SiteValuePrefix = "custom/";

    /// <summary>Section headers of the rule choice (translated by the caller).</summary>
    public const string BuiltinRuleSection = "Built-in rules";
    public const string CustomRuleSection = "Custom rules";
}
