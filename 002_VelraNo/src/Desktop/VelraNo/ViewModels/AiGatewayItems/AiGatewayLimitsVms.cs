/*
 * Immutable value bundling optional per-key rate, total and cost limits; any of them may be null.
 */
namespace VelraNo.ViewModels.AiGatewayItems;

public readonly record struct AiGatewayKeyLimits(
    uint? RequestsPerMinute,
    uint? TokensPerMinute,
    uint? RequestsPerDay,
    uint? TokensPerDay,
    long? MaxRequests,
    long? MaxTokens,
    double? MaxCostUsd);
