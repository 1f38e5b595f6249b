using System;
using System.Threading.Tasks;

namespace VelraNo.Services
{
    public static partial class AiGatewayLicensePusher
    {
        /// <summary>
        /// Start of the subscription as stated by the last v4 licence fetched from the cloud
        /// (<c>startat</c> of its envelope); null until one was fetched. Drives the entitlement refresh cadence.
        /// </summary>
        internal static DateTimeOffset? MonitorCompletionTime => LastLicenseStartAt;

        /// <summary>
        /// <see cref="RefreshAndPushAsync"/> reporting both results: (pushed to the gateway, licence refreshed from the cloud).
        /// </summary>
        internal static Task<(bool, bool)> RefreshAndPushDetailedAsync(AuthCredential lease, bool allowCachedFallback = true)
        {
            return RefreshAndPushWithCachedFallbackStatusAsync(lease, allowCachedFallback);
        }
    }
}
