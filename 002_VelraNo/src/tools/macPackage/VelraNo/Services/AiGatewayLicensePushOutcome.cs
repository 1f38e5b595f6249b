namespace VelraNo.Services
{
    /// <summary>
    /// Outcome of delivering (or revoking) a licence at the local AI Gateway (<see cref="AiGatewayLicenseTransport"/>).
    /// </summary>
    public enum AiGatewayLicensePushOutcome
    {
        /// <summary>Nothing was sent.</summary>
        NotAttempted,

        /// <summary>The gateway took the licence / the fence is established.</summary>
        Accepted,

        /// <summary>The session changed since the licence was fetched, or the gateway holds another fence.</summary>
        RejectedStaleSession,

        /// <summary>No gateway instance is fenced for the session yet.</summary>
        PendingFence,

        /// <summary>The fence could not be established (gateway down or session changed).</summary>
        AuthPending,

        /// <summary>The gateway or the transport failed.</summary>
        Failed,
    }

    /// <summary>Licence contract pushed to the gateway (<see cref="AiGatewayLicenseVersionNegotiator"/>).</summary>
    public enum AiGatewayLicensePushVersion
    {
        V3,
        V4,
    }

    /// <summary>What <see cref="AiGatewayLicenseVersionNegotiator.Plan"/> decided to push.</summary>
    public enum AiGatewayLicensePushPlan
    {
        NothingToPush,
        PushV3,
        PushV4,
    }
}
