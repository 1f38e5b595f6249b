namespace VelraNo.Resources.Languages
{
    /// <summary>Language keys of the Clients page's setup sheet and receipt (texts in Assets/Strings/en.json).</summary>
    public static class AppStrings
    {
        public const string AiSetupClaudeDecisionDirect = "AI_SETUP_CLAUDE_DECISION_DIRECT";
        public const string AiSetupClaudeDecisionMixed = "AI_SETUP_CLAUDE_DECISION_MIXED";
        public const string AiSetupClaudeDecisionMapping = "AI_SETUP_CLAUDE_DECISION_MAPPING";
        public const string AiSetupClaudeDecisionUnknown = "AI_SETUP_CLAUDE_DECISION_UNKNOWN";
        public const string AiSetupClaudeDecisionNone = "AI_SETUP_CLAUDE_DECISION_NONE";
        public const string AiSetupClaudeCandidateGroups = "AI_SETUP_CLAUDE_CANDIDATE_GROUPS";
        public const string AiSetupClaudeCandidateGroupsUnknownSuffix = "AI_SETUP_CLAUDE_CANDIDATE_GROUPS_UNKNOWN_SUFFIX";
        public const string AiSetupClaudeTierAwareUnknown = "AI_SETUP_CLAUDE_TIER_AWARE_UNKNOWN";
        public const string AiSetupClaudeTierUpstreamManaged = "AI_SETUP_CLAUDE_TIER_UPSTREAM_MANAGED";
        public const string AiSetupReceiptFirstSetup = "AI_SETUP_RECEIPT_FIRST_SETUP";
        public const string AiSetupReceiptKeepDefault = "AI_SETUP_RECEIPT_KEEP_DEFAULT";
        public const string AiSetupReceiptPrimaryModel = "AI_SETUP_RECEIPT_PRIMARY_MODEL";
        public const string AiSetupReceiptSmallModel = "AI_SETUP_RECEIPT_SMALL_MODEL";
        public const string AiSetupReceiptModels = "AI_SETUP_RECEIPT_MODELS";
        public const string AiIntegrationReceiptLoadFailedPrefix = "AI_INTEGRATION_RECEIPT_LOAD_FAILED_PREFIX";
    }
}

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>Client kinds the Clients page's setup compares cards with (card.ClientKind).</summary>
    public static class AiGatewayClientOrder
    {
        public const string ClaudeCode = "ClaudeCode";
        public const string Codex = "Codex";

        /// <summary>The client configured with a list of models (Qwen Code).</summary>
        public const string MultiModelClient = "QwenCode";
    }

    /// <summary>Separators and keys of the setup receipt's lines.</summary>
    public static class AiGatewayClientValues
    {
        public const string ReceiptSeparator = " → ";
        public const string ReceiptListSeparator = ", ";
        public const string ReceiptLabelSeparator = ": ";
        public const string ModelListSeparator = ", ";
        public const string NoModelPlaceholder = "—";
        public const string RoutingModeKeyPrefix = "AI_GATEWAY_KEYS_ROUTE_MODE_";

        /// <summary>The model a Codex client's first request is verified with.</summary>
        public const string DefaultCodexModel = "gpt-5";
    }
}
