namespace VelraNo.Models
{
    /// <summary>
    /// Plan status of a subscription as the account server writes it (<c>plan_status</c>).
    /// </summary>
    public enum SubscriptionStatus
    {
        Active,
        Canceled,
    }
}

namespace VelraNo
{
    using VelraNo.Models;

    public static class SubscriptionStatusExtensions
    {
        /// <summary>The server's spelling of the status.</summary>
        public static string ToServerValue(this SubscriptionStatus status) => status switch
        {
            SubscriptionStatus.Active => "active",
            SubscriptionStatus.Canceled => "canceled",
            _ => status.ToString().ToLowerInvariant(),
        };
    }
}
