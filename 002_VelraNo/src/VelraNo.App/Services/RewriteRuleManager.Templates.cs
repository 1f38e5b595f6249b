using VelraNo.ConfigTemplate;

namespace VelraNo.Services;

/// <summary>
/// Names the web-server templates use to recognise a custom rule chosen by name (see RewriteRuleSeeds for the scheme).
/// </summary>
public partial class RewriteRuleManager
{
    /// <summary>NginxTemplate: a site value with this prefix names a custom rule template.</summary>
    public const string TemplateNamePrefix = RewriteRuleSeeds.SiteValuePrefix;

    /// <summary>NginxTemplate: category such a template must have.</summary>
    public const string CategoryName = RewriteRuleSeeds.CustomNginxCategory;

    /// <summary>CaddyTemplate: same prefix as <see cref="TemplateNamePrefix"/>.</summary>
    public const string PhpRewriteRuleNameMarker = RewriteRuleSeeds.SiteValuePrefix;

    /// <summary>CaddyTemplate: category of the rules written as Caddyfile snippets.</summary>
    public const string PhpCategory = RewriteRuleSeeds.CustomCaddyCategory;
}
