namespace VelraNo.ViewModels.AiGatewayItems
{
    // Resource types, usage groups and texts of the channel ledger (AiGatewayLedger); no file of the tree holds them.
    public static class AiGatewayText
    {
        public const string AiResourceTypeManagedKey = "managed_key";
        public const string AiResourceTypeKeyBalance = "key_balance";
        public const string AiResourceTypeAccount = "account";
        public const string AiAccountStatusExpired = "expired";
        public const string Disabled = "disabled";
        public const string AiUsageGroupChannel = "channel";
        public const string AiUsageLoadFailedPrefix = "[AiGateway Ledger] usage load failed: ";
        public const string AiUsageComponent = "AiGateway";
        public const string AiUsageSeverityWarning = "warning";
        public const string MonetaryAmountFormat = "${0:0.00}";
        public const string UsageSummaryFormat = "ai_gateway_ledger_usage_summary";
        public const string NoSpend = "ai_gateway_ledger_no_spend";
        public const string Estimated = "ai_gateway_ledger_estimated";
        public const string Unknown = "ai_gateway_ledger_unknown";
    }
}

namespace VelraNo.ViewModels.AiGatewayItems
{
    // Timestamp format and sparkline ranges of the ledger windows (AiGatewayLedgerRanges).
    public static class AiGatewayConstants
    {
        public const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
        public const string SparklineToday = "24h";
        public const string SparklineWeek = "7d";
        public const string SparklineMonth = "30d";
        public const string SparklineTotal = "all";

        // Proxy paths and client environment names shown by the key receipt (AiGatewayKeyReceipt).
        public const string OpenAiApiBasePath = "/v1";
        public const string ChatCompletionsPath = "/v1/chat/completions";
        public const string ResponsesPath = "/v1/responses";
        public const string MessagesPath = "/v1/messages";
        public const string AnthropicApiBasePath = "";
        public const string OpenAiBaseUrlEnvVar = "OPENAI_BASE_URL";
        public const string OpenAiApiKeyEnvVar = "OPENAI_API_KEY";
        public const string AnthropicBaseUrlEnvVar = "ANTHROPIC_BASE_URL";
        public const string AnthropicApiKeyEnvVar = "ANTHROPIC_API_KEY";
    }

    // Language keys of the ledger windows.
    public static class LanguageTokens
    {
        public const string AiGatewayLedgerRangeToday = "ai_gateway_ledger_range_today";
        public const string AiGatewayLedgerRangeWeek = "ai_gateway_ledger_range_week";
        public const string AiGatewayLedgerRangeMonth = "ai_gateway_ledger_range_month";
        public const string AiGatewayLedgerRangeTotal = "ai_gateway_ledger_range_total";

        // Protocol ids of the key receipt's first-call examples.
        public const string AiGatewayProtocolOpenAiChat = "openai_chat";
        public const string AiGatewayProtocolOpenAiResponses = "openai_responses";
        public const string AiGatewayProtocolAnthropicMessages = "anthropic_messages";
    }
}
