namespace VelraNo.ViewModels.AiGatewayItems;

// Language keys of the model mapping editor (MappingEditorState); no file of the tree holds them.
public static class MappingEditorKeys
{
    public const string ScopeGlobal = "ai_gateway_mapping_scope_global";
    public const string ScopeToken = "ai_gateway_mapping_scope_token";
    public const string ScopeClient = "ai_gateway_mapping_scope_client";
    public const string TargetAgnostic = "ai_gateway_mapping_target_agnostic";
    public const string TargetPinned = "ai_gateway_mapping_target_pinned";
    public const string SourcePatternError = "ai_gateway_mapping_source_pattern_error";
    public const string TargetEmptyError = "ai_gateway_mapping_target_empty";
    public const string TargetNotOnChannel = "ai_gateway_mapping_target_not_on_channel";
}

// The channel API formats the mapping editor offers as source protocols.
public static class AiChannelConstants
{
    public const string ApiFormatAnthropic = "anthropic";
    public const string ApiFormatGoogle = "google";
}
