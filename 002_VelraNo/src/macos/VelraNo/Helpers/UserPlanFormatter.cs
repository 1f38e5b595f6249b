/*
 * Turns a raw plan string into a display label: blank input and callers without VIP entitlement
 * get Free, and a leading product prefix is removed, matched without regard to case.
 */
using System;

namespace VelraNo.Helpers;

public static class UserPlanFormatter
{
    private const string Prefix = "VelraNo ";
    private const string Fallback = "Free";

    public static string Format(string plan)
    {
        if (string.IsNullOrWhiteSpace(plan)) {
            return Fallback;
        }

        string trimmed = plan.Trim();
        // For example, "  velrano Pro " trims to "velrano Pro", matches the prefix and yields
        // "Pro", while a bare "VelraNo " trims to "VelraNo", no longer matches the prefix and
        // comes back unchanged.
        if (!trimmed.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase)) {
            return trimmed;
        }

        string rest = trimmed[Prefix.Length..].Trim();
        return rest;
    }

    public static string FormatForDisplay(string plan, bool vipEntitled)
    {
        if (!vipEntitled) {
            return Fallback;
        }

        return Format(plan);
    }
}
