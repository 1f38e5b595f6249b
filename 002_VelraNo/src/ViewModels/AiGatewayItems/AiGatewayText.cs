namespace VelraNo.ViewModels.AiGatewayItems;

// Names the AI gateway ledger (Views/AiGateway.Ledger.cs, AiGatewayLedgerRanges) uses: the admin API's resource
// types, usage groups and account states, its log tags and the language keys of its texts.
public static class AiGatewayText
{
    public const string AiResourceTypeManagedKey = "managed_key";
    public const string AiResourceTypeKeyBalance = "key_balance";
    public const string AiResourceTypeAccount = "account";
    public const string AiUsageGroupChannel = "channel";
    public const string AiAccountStatusExpired = "expired";
    public const string Disabled = "disabled";
    public const string AiUsageLoadFailedPrefix = "[AI-Ledger] usage failed: ";
    public const string AiUsageComponent = "AiGateway";
    public const string AiUsageSeverityWarning = "Warning";
    public const string MonetaryAmountFormat = "${0:0.00}";
    public const string UsageSummaryFormat = "AI_GATEWAY_LEDGER_USAGE_FORMAT";
    public const string NoSpend = "AI_GATEWAY_LEDGER_NO_SPEND";
    public const string Estimated = "AI_GATEWAY_LEDGER_ESTIMATED";
    public const string Unknown = "AI_GATEWAY_LEDGER_UNKNOWN";
}

public static class AiGatewayConstants
{
    public const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";
    public const string SparklineToday = "24h";
    public const string SparklineWeek = "7d";
    public const string SparklineMonth = "30d";
    public const string SparklineTotal = "30d";
    public const string AllChannelsSelectionSentinel = "*";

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

public static class LanguageTokens
{
    public const string AiGatewayLedgerRangeToday = "AI_GATEWAY_LEDGER_RANGE_TODAY";
    public const string AiGatewayLedgerRangeWeek = "AI_GATEWAY_LEDGER_RANGE_WEEK";
    public const string AiGatewayLedgerRangeMonth = "AI_GATEWAY_LEDGER_RANGE_MONTH";
    public const string AiGatewayLedgerRangeTotal = "AI_GATEWAY_LEDGER_RANGE_TOTAL";

    // Protocol ids of the key receipt's first-call examples.
    public const string AiGatewayProtocolOpenAiChat = "openai_chat";
    public const string AiGatewayProtocolOpenAiResponses = "openai_responses";
    public const string AiGatewayProtocolAnthropicMessages = "anthropic_messages";

    // Keys page: a key edit refused without a name or a route
    public const string AiGatewayViewModelKeyNameRequired = "AI_GATEWAY_KEYS_NAME_REQUIRED";
    public const string AiGatewayViewModelKeyRouteRequired = "AI_GATEWAY_KEYS_ROUTE_REQUIRED";
}
