namespace VelraNo.ViewModels.AiGatewayItems
{
    public enum AiGatewayCardEntryKind
    {
        Channel,
        SubscriptionAccount,
        EmptySubscription,
        // the card expander's names: a channel shown as itself, and one that only a projection (subscription) lists
        RegularChannel = Channel,
        InactiveProjectionChannel = EmptySubscription + 1,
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
