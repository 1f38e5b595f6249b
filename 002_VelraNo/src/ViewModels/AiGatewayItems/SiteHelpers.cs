namespace VelraNo.Helpers;

// Texts of the AI gateway's Endpoints page (written from AiGatewayEndpointsViewModel, its only caller): the gateway
// domain site, the proxy's paths and the client env snippets.
public static class SiteHelpers
{
    public const string AiGatewaySiteName = "ai-gateway";
    public const string AiGatewaySiteDomains = "gateway.example";
    public const string AiGatewaySrc = "AiGatewayEndpoints";
    public const string AiGatewayClipboardSrc = "AiGatewayClipboard";
    public const string AiGatewayCatError = "Error";
    public const string DomainSiteReadFailedPrefix = "Reading the gateway domain site failed: ";
    public const string ClipboardSetFailedPrefix = "Copy to clipboard failed: ";

    public const string AiGatewayEpAnthropicMessages = "/v1/messages";
    public const string AiGatewayEpAnthropicCountTokens = "/v1/messages/count_tokens";
    public const string AiGatewayEpAnthropicCountTh = "/v1/messages/count_tokens?beta=true";
    public const string AiGatewayEpCapabilities = "/v1/capabilities";
    public const string AiGatewayEpOpenAiChat = "/v1/chat/completions";
    public const string AiGatewayEpResponses = "/v1/responses";
    public const string AiGatewayEpOpenAiResponses = "/v1/responses/{id}";
    public const string AiGatewayEpBaseStatus = "/v1/models";

    public const string AiGatewaySnippetClaudeFirstLine = "# Claude Code";
    public const string AiGatewaySnippetClaudeMid = "export ANTHROPIC_BASE_URL=\"";
    public const string AiGatewaySnippetClaudeApiKey = "\"\nexport ANTHROPIC_AUTH_TOKEN=\"";
    public const string AiGatewaySnippetCodexFirstLine = "# Codex";
    public const string AiGatewaySnippetCodexMid = "export OPENAI_BASE_URL=\"";
    public const string AiGatewaySnippetCodexApiKey = "export OPENAI_API_KEY=\"";
    public const string AiGatewaySnippetShellQuote = "\"";

    public static class S
    {
        public const string Anthropic = "Anthropic";
        public const string OpenAiBadge = "OpenAI";
        public const string CountTokensBadge = "Tokens";
        public const string VerbPost = "POST";
        public const string VerbPostOpenAi = "POST";
        public const string VerbGet = "GET";
        public const string VerbGetStatus = "GET";
    }
}
