/*
 * Result of a rewrite-rule operation. Ok may carry the affected rule, while Fail carries an error
 * code and a usage count that defaults to zero.
 */
using VelraNo.ConfigHelper;
using VelraNo.Models;

namespace VelraNo.Services
{
    public sealed class RewriteRuleResult
    {
        public bool Success { get; init; }
        public RewriteRuleError? Error { get; init; }
        public TemplateModel Rule { get; init; }
        public int UsageCount { get; init; }

        public static RewriteRuleResult Ok(TemplateModel rule = null) =>
            new() { Success = true, Rule = rule };

        public static RewriteRuleResult Fail(RewriteRuleError error, int usageCount = 0) =>
            new() { Success = false, Error = error, UsageCount = usageCount };
    }
}
