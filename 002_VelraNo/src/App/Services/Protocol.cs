namespace VelraNo.Services
{
    /// <summary>
    /// Cloud endpoints and HTTP constants of the licence requests (<see cref="AiGatewayLicensePusher"/>).
    /// </summary>
    public static class Protocol
    {
        /// <summary>Signs a v3 gateway licence token for the session ({requested_ttl_days, nonce}).</summary>
        public static string ClientDataUrl => AppSettings.ApiEndpoints.SignLicense;

        /// <summary>Signs a v4 entitlement licence bound to the machine ({requested_ttl_days, nonce, machine_fingerprint}).</summary>
        public static string EntitlementLicenseUrl => AppSettings.ApiEndpoints.SignLicenseV4;

        public const string AuthorizationHeaderScheme = "Bearer";

        public const string JsonMediaType = "application/json";
    }
}
