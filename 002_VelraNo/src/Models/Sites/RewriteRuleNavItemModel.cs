using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

/// <summary>
/// Single entry in a rewrite-rule list (name/type/usage info), plus a runtime
/// <see cref="IsActive"/> flag marking the rule currently in use.
/// </summary>
public partial class RewriteRuleNavItemModel : ObservableObject
{
    public long      RuleId     { get; }
    public string    Title      { get; }
    public WebServerType WebServer  { get; }
    public bool      IsBuiltin  { get; }
    public int       UsageCount { get; }
    /// <summary>
    /// Computed on each read, so zero or negative counts mean unused.
    /// </summary>
    public bool      HasUsage   => UsageCount > 0;

    /// <summary>
    /// Only this flag raises change notifications; the toolkit generates IsActive from this field's
    /// name, while other values stay fixed after construction.
    /// </summary>
    [ObservableProperty]
    private bool _isActive = false;

    public RewriteRuleNavItemModel(long ruleId, string title, WebServerType webServer,
                                   bool isBuiltin, int usageCount)
    {
        RuleId      = ruleId;
        Title       = title;
        WebServer   = webServer;
        IsBuiltin   = isBuiltin;
        UsageCount  = usageCount;
    }
}
