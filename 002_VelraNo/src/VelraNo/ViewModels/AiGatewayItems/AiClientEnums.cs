/*
 * Declares four client message levels and seven takeover states, with Neutral and Verified first.
 */
namespace VelraNo.ViewModels.AiGatewayItems
{
    public enum AiClientMessageLevel
    {
        Neutral,
        Success,
        Warning,
        Error,
    }

    public enum AiClientTakeoverState
    {
        Verified,
        ConnectedUnverified,
        ConnectedElsewhere,
        NotConnected,
        NotInstalled,
        RecentFailure,
        Unknown,
    }
}
