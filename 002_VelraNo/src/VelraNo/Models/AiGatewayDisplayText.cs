using VelraNo.Helpers;

namespace VelraNo.Models;

// Small constant and text classes that the AI-gateway models name and no file holds (written from their uses).

/// <summary>Subscription-account states as the gateway reports them (SubscriptionAccount.Status).</summary>
public static class AiGatewayStatus
{
    public const string Unknown = "unknown";
    public const string Enabled = "enabled";
    public const string Stale = "stale";
    public const string ReauthorizationRequired = "reauthorization_required";
    public const string Revoked = "revoked";
    public const string Disabled = "disabled";
}

/// <summary>Display ids of the subscription providers for their icons.</summary>
public static class AiGatewayProviderMetadata
{
    public const string DisplayProviderIdOpenAi = "openai";
    public const string DisplayProviderIdAnthropic = "anthropic";
}

/// <summary>Text colours of the account rows.</summary>
public static class UiHex
{
    public const string Label = "#1F2328";
    public const string Secondary = "#656D76";
    public const string Border = "#D0D7DE";
    public const string ControlDefaultBorder = "#8C959F";
    public const string Destructive = "#CF222E";
    public const string WarningAccent = "#BF8700";
}

public static class UiSep
{
    public const string Metadata = " \u00b7 ";
}

/// <summary>Mapping apply modes (model-mapping mirror).</summary>
public static class AiMirrorState
{
    public const string ApplyModeOverwrite = "overwrite";
}

/// <summary>Translated text of a language key.</summary>
public static class I18n
{
    public static string T(string key) => LanguageManager.GetTranslatedText(key);
}

/// <summary>Texts of a routing simulation's rows: the gateway's codes through the language table.</summary>
public static class RoutingDisplayText
{
    public static string FormatEligibility(bool eligible)
        => I18n.T(eligible ? "ai_gateway_routing_eligible" : "ai_gateway_routing_not_eligible");

    public static string FormatFilterReason(string reason) => I18n.T("ai_gateway_routing_filter_" + reason);

    public static string FormatAction(string action) => I18n.T("ai_gateway_routing_action_" + action);

    public static string FormatReason(string reason) => I18n.T("ai_gateway_routing_reason_" + reason);
}
