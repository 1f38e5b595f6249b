namespace VelraNo.Models.Diagnostics;

/// <summary>
///     Represents a specific detail within a diagnostic check
/// </summary>
/// <param name="Key">The diagnostic detail key</param>
/// <param name="Value">The detail value or description</param>
/// <param name="IsWarning">Whether this detail represents a warning condition</param>
public sealed record DiagnosticDetail(string Key, string Value, bool IsWarning = false);

/// <summary>
///     Represents the result of a diagnostic check operation
/// </summary>
/// <param name="Name">The name of the diagnostic check</param>
/// <param name="Details">List of detailed diagnostic information</param>
/// <param name="Level">The severity level of the diagnostic result</param>
public sealed record DiagnosticResult(
    string Name,
    IReadOnlyList<DiagnosticDetail> Details,
    DiagnosticLevel Level);
