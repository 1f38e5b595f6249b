using System.Collections.Generic;
using System.Text.Json;

namespace VelraNo.Services.Entitlement;

/// <summary>
/// VIP gate decision for bridge methods: gated methods are blocked for callers
/// without entitlement, all other methods pass unconditionally.
/// </summary>
public static class BridgeVIPGate
{
    /// <summary>
    /// Set of bridge methods gated by entitlement.
    /// </summary>
    public static readonly HashSet<string> GatedMethods = new HashSet<string>
    {
        daa.eqy.aTp(), daa.eqy.aTQ(), daa.eqy.aTq(), daa.eqy.aTR(), daa.eqy.aTr(), daa.eqy.aTS()
    };

    /// <summary>
    /// Whether a bridge method must be blocked. Returns true only when the method is
    /// gated and the caller is not entitled. A gated method with entitlement, or a
    /// non-gated method, does not block.
    /// </summary>
    /// <param name="method">Bridge method name</param>
    /// <param name="isEntitled">Whether the current identity holds VIP</param>
    public static bool ShouldBlock(string method, bool isEntitled) =>
        GatedMethods.Contains(method) && !isEntitled;
}
