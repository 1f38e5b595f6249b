/*
 * Lists the twelve gateway sub-pages. Overview is zero, which is the enum's default value.
 */
namespace VelraNo.ViewModels
{
    public enum AiGatewaySubPage
    {
        Overview,
        Channels,
        SubscriptionAccounts,
        Keys,
        RoutingStrategy,
        Endpoints,
        Clients,
        Statistics,
        Requests,
        Monitoring,
        AccessManagement,
        UsageRecords,
    }
}
