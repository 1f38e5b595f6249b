namespace VelraNo.ViewModels.AiGatewayItems
{
    public enum AiGatewayCardEntryKind
    {
        Channel,
        SubscriptionAccount,
        EmptySubscription,
    }

    public enum AiGatewayLedgerMode
    {
        Allowance,
        Amount,
        NoSpend,
        Unknown,
    }

    public enum AiGatewayLedgerRange
    {
        Today,
        Week,
        Month,
        Total,
    }
}
