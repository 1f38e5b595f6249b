namespace VelraNo.Services;

/// <summary>Messages of AiRuleWriter's results (shown by the MCP page).</summary>
internal static class AiMcpStrings
{
    public const string NoProjectRuleTarget = "This client has no project rule file";
    public const string NoGlobalRuleTarget = "This client has no global rule file";
    public const string RuleAlreadyAbsent = "The rule is not there";
    public const string RuleRemoved = "Rule removed";
}

/// <summary>The suffix of the copy kept before a rule or client config file is rewritten.</summary>
internal static class AiMcpPaths
{
    public const string BackupSuffix = ".bak";
}
