namespace VelraNo.Models.Diagnostics;

/// <summary>
///     Severity of a diagnostic check's result; each check reports with its own words
///     (Ok/Warning, Pass/Fail, Passed/Critical; Error for a check that threw).
/// </summary>
public enum DiagnosticLevel
{
    Ok,
    Pass,
    Passed,
    Warning,
    Warn,
    Error,
    Fail,
    Critical,
}
