/*
 * Defines the outcome record for a client disconnect, where Fail always reports Removed as false,
 * and an exception with a fixed message for when takeover blocks client config changes.
 */
using System;

namespace VelraNo.Services
{
    public sealed record AiClientDisconnectResult(bool Success, bool Removed, string? Detail)
    {
        public static AiClientDisconnectResult Ok(bool removed) => new(true, removed, null);

        public static AiClientDisconnectResult Fail(string detail) => new(false, false, detail);
    }

    public sealed class AiGatewayTakeoverGateException : Exception
    {
        public AiGatewayTakeoverGateException()
            : base("VelraNo AI Gateway takeover is active. Client config changes are unavailable.")
        {
        }
    }
}
