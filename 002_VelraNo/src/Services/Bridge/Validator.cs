using System.Text.RegularExpressions;

namespace VelraNo.Services.Bridge;

/// <summary>Checks of the domain names a bridge call gives (certificates, sites).</summary>
public static partial class Validator
{
    /// <summary>A host name (dot-separated labels of letters, digits and inner hyphens) or a wildcard <c>*.&lt;host name&gt;</c>.</summary>
    public static bool IsValidDomainWildcard(string? domain) =>
        domain is { Length: > 0 and <= 253 } && DomainPattern().IsMatch(domain);

    [GeneratedRegex(@"^(\*\.)?([a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\.)*[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?$", RegexOptions.IgnoreCase)]
    private static partial Regex DomainPattern();
}
