using System;

namespace VelraNo.Services;

// moved out of VelraNo/Services/AiGatewayAdminClient.2.cs (a competing copy of the admin client, left out)
public static class AiGatewayAllowanceUnitFormatter
{
    public const string RequestsUnit = "requests";

    public static string? SuffixFor(string? unit, string? windowKind, string? requestsLabel)
    {
        if (!string.Equals(unit, AiGatewayAllowanceCatalog.RequestsUnit, StringComparison.Ordinal))
        {
            return null;
        }
        if (string.Equals(windowKind, AiGatewayAllowanceCatalog.RequestsUnit, StringComparison.Ordinal))
        {
            return null;
        }
        return string.IsNullOrWhiteSpace(requestsLabel) ? null : requestsLabel;
    }

    public static string? Append(string? value, string? suffix)
    {
        if (value == null)
        {
            return null;
        }
        if (string.IsNullOrWhiteSpace(suffix))
        {
            return value;
        }
        if (value == AiGatewayAllowanceCatalog.NotConfigured)
        {
            return value;
        }
        return value + AiGatewayAllowanceCatalog.MiddleDot + suffix;
    }
}

/// <summary>The allowance display constants the formatter names (written from its use).</summary>
public static class AiGatewayAllowanceCatalog
{
    public const string RequestsUnit = AiGatewayAllowanceUnitFormatter.RequestsUnit;
    public const string MiddleDot = " \u00b7 ";

    /// <summary>The text an allowance shows when nothing is configured (AiAllowance's own placeholder).</summary>
    public static string NotConfigured => daa.eqy.wL();
}
