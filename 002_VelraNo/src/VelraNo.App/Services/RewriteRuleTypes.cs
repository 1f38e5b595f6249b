using VelraNo.Models;

namespace VelraNo.Services
{
    /// <summary>Why a rewrite-rule change was refused (see RewriteRuleEditViewModel for the texts).</summary>
    public enum RewriteRuleError
    {
        InvalidName,
        DuplicateName,
        RuleNotFound,
        CannotModifyBuiltin,
        CannotDeleteBuiltin,
        RuleInUse,
        WebServerNotSupported,
        UnbalancedBraces
    }

    /// <summary>One entry of a site's rewrite-rule choice: a builtin rule, a custom rule, or a section header.</summary>
    public sealed class RewriteRuleOption
    {
        public string DisplayName { get; init; } = string.Empty;

        /// <summary>The value stored on the site; null for a section header.</summary>
        public string? SiteValue { get; init; }

        public PhpRewriteRule? BuiltinRule { get; init; }

        public static RewriteRuleOption Header(string title) => new() { DisplayName = title };
    }
}
