namespace VelraNo.ViewModels.AiGatewayItems;

// Names the Overview page and its consumer rows compare with (AiGatewayOverviewViewModel, AiGatewayConsumerItem);
// no file of the tree holds them. Event types as the Overview reads route events ("routed", "model_sync").
public static class AiGatewayEventTypes
{
    public const string Routed = "routed";
    public const string ModelSync = "model_sync";
}

// A key's route selection "any channel" (the smart routing) next to channel ids.
public static class AiChannelKinds
{
    public const string Auto = "auto";
}

// The Overview's two consumer tabs: a key bound to a client app, or a project key.
public static class AiGatewayConsumerKinds
{
    public const string ClientApp = "client_app";
    public const string Project = "project";
}

// A consumer row's default kind and the all-upstream row.
public static class AiGatewayLogEntryKinds
{
    public const string Consumer = "consumer";
    public const string UpstreamAll = "upstream_all";
}

// Icon names of the Overview's disclosure and consumer action buttons.
public static class AiGatewayUiConstants
{
    public const string ChevronReveal = "ChevronUp";
    public const string ChevronHide = "ChevronDown";
    public const string AddCircleOutline = "PlusCircleOutline";
    public const string Key = "Key";
}
