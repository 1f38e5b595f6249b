using System;

namespace VelraNo.Models;

/// <summary>
/// Provider-side wire strings for vendor plan kinds. Do not use
/// <see cref="System.Enum.ToString"/> on these values.
/// </summary>
public static class AiGatewayPlanKindExtensions
{
    /// <summary>
    /// Only the two plan kinds listed map to a wire string. Any other value throws
    /// ArgumentOutOfRangeException, so a new enum member needs its own case here before it can be
    /// sent.
    /// </summary>
    public static string ToWireValue(this AiGatewayPlanKind kind) => kind switch
    {
        AiGatewayPlanKind.CodingPlanApiKey => "coding-plan-api-key",
        AiGatewayPlanKind.CodingPlanOauth => "coding-plan-oauth",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null)
    };

    /// <summary>
    /// A null plan kind means a plain API key and maps to "normal-api-key" instead of throwing.
    /// </summary>
    public static string ToWireValue(this AiGatewayPlanKind? kind)
        => kind is { } value ? value.ToWireValue() : "normal-api-key";
}

/// <summary>
/// One vendor-specific process env var contributed as a fact-only
/// context (the gateway layers it onto the client subprocess, then
/// overlays the resolved model knobs).
/// </summary>
public sealed class AiGatewayContextEnv
{
    public string Key { get; }
    public string Value { get; }

    public AiGatewayContextEnv(string key, string value)
    {
        Key = key;
        Value = value;
    }
}

/// <summary>
/// Per client wire policy contributed by a vendor. Vendor-specific
/// model *names* never live here; model-role resolution stays
/// business-ignorant and keyed by canonical tier strings.
/// </summary>
public sealed class AiGatewayClientProfile
{
    /// <summary>
    /// Canonical client id for the Claude Code wire profile.
    /// </summary>
    public const string ClaudeCode = "claude-code";

    public System.Collections.Generic.IReadOnlyDictionary<string, string> TierModels { get; }
    public System.Collections.Generic.IReadOnlyList<string> OneMModels { get; }
    public AiGatewayContextEnv? ContextEnv { get; }
    public System.Collections.Generic.IReadOnlyDictionary<string, string> ExtraEnv { get; }

    /// <summary>
    /// Omitted collections become empty, so readers can enumerate TierModels, OneMModels and
    /// ExtraEnv without null checks. ContextEnv alone stays nullable.
    /// </summary>
    public AiGatewayClientProfile(
        System.Collections.Generic.IReadOnlyDictionary<string, string>? tierModels = null,
        System.Collections.Generic.IReadOnlyList<string>? oneMModels = null,
        AiGatewayContextEnv? contextEnv = null,
        System.Collections.Generic.IReadOnlyDictionary<string, string>? extraEnv = null)
    {
        // Dictionaries passed in are stored by reference, not copied.
        TierModels = tierModels ?? new System.Collections.Generic.Dictionary<string, string>();
        OneMModels = oneMModels ?? System.Array.Empty<string>();
        ContextEnv = contextEnv;
        ExtraEnv = extraEnv ?? new System.Collections.Generic.Dictionary<string, string>();
    }
}

/// <summary>
/// A vendor display name: the UI resolves
/// <see cref="ResourceKey"/> for the active locale; <see cref="BrandZh"/>
/// and <see cref="BrandEn"/> are the frozen-brand strings cc-switch
/// publishes per user-visible preset (both null for presets cc-switch
/// did not localize).
/// </summary>
public sealed class AiGatewayProviderDisplayName
{
    public string? BrandZh { get; }
    public string? BrandEn { get; }
    public string ResourceKey { get; }

    public AiGatewayProviderDisplayName(
        string resourceKey,
        string? brandZh = null,
        string? brandEn = null)
    {
        ResourceKey = resourceKey;
        BrandZh = brandZh;
        BrandEn = brandEn;
    }
}
