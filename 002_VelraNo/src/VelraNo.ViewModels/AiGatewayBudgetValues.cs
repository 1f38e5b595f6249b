/*
 * Holds a budget limit with three alert thresholds, and a routing choice that pairs a value with
 * its display name.
 */
using Avalonia.Controls;
using VelraNo.Models;
using VelraNo.ViewModels;

namespace VelraNo.ViewModels.AiGatewayItems;

public readonly record struct AiGatewayBudgetValues(
    double LimitUsd,
    double AlertThreshold1,
    double AlertThreshold2,
    double AlertThreshold3);

public sealed class AiGatewayRoutingOption(
    string value,
    string displayName)
{
    public string Value { get; } = value;
    public string DisplayName { get; } = displayName;
}
