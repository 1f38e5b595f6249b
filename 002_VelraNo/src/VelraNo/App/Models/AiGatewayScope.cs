namespace VelraNo.Models
{
    /// <summary>The key scope values AiGatewayKeyAllowlist reads.</summary>
    public static class AiGatewayScope
    {
        /// <summary>A key's allowed channels holding this entry may use every channel (the gateway's wildcard).</summary>
        public const string ApiKeyAllowAllSentinel = VelraNo.ViewModels.AiGatewayItems.AiGatewayConstants.AllChannelsSelectionSentinel;
    }
}
