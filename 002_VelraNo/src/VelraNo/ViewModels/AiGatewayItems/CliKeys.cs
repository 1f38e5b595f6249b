namespace VelraNo.ViewModels.AiGatewayItems
{
    // Language keys of a client card's status line (AiGatewayClientCardViewModel.StatusText);
    // "not connected" is per client: StatusNotConnected + the card's I18nPrefix + NotConnectedSuffix.
    internal static class CliKeys
    {
        public const string StatusVerified = "ai_client_status_verified";
        public const string StatusConnectedUnverified = "ai_client_status_connected_unverified";
        public const string StatusConnectedOther = "ai_client_status_connected_other";
        public const string StatusNotInstalled = "ai_client_status_not_installed";
        public const string StatusRecentFailure = "ai_client_status_recent_failure";
        public const string StatusUnknown = "ai_client_status_unknown";
        public const string StatusNotConnected = "ai_client_status_";
        public const string NotConnectedSuffix = "_not_connected";
    }
}
