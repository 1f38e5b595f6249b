namespace VelraNo.Services
{
    /// <summary>
    /// Classification of an <see cref="AiGatewayAdminException"/>; the user-facing text follows from it.
    /// </summary>
    public enum AiGatewayAdminErrorKind
    {
        /// <summary>No admin token yet.</summary>
        NoToken,

        /// <summary>The gateway does not answer (connection refused, timeout).</summary>
        GatewayNotRunning,

        /// <summary>The gateway was reached but the request failed on the way.</summary>
        Network,

        /// <summary>Another HTTP error status.</summary>
        Http,

        /// <summary>The answer could not be decoded.</summary>
        Decoding,

        /// <summary>409: the change conflicts with the gateway's state.</summary>
        Conflict,

        /// <summary>400/422: the gateway refused the input.</summary>
        ValidationFailed,

        /// <summary>The GUI's write gate blocked the request (see <see cref="AiGatewayWriteBlockReason"/>).</summary>
        WriteGateBlocked,

        /// <summary>The gateway is older than this GUI needs.</summary>
        GatewayTooOld,

        VipRequired,
        FeatureRequiresUpgrade,
        ChannelLimitReached,
        KeyLimitReached,

        LicenseFenceMismatch,
        LicenseFenceInvalid,
        LicenseNonceInvalid,
        LicenseNonceReplay,
        LicenseSignatureInvalid,
        LicenseExpiryTooFar,
    }
}
