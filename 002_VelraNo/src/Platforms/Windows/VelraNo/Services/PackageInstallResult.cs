/*
 * Holds the result of a package install as a status and optional detail text, with shared Ok and
 * NotFound instances and Fail for error messages.
 */
namespace VelraNo.Services;

public sealed class PackageInstallResult
{
    public PackageInstallStatus Status { get; init; }
    public string? Detail { get; init; }

    /// <summary>
    /// Init-only properties keep these shared instances from changing after they are created.
    /// </summary>
    public static readonly PackageInstallResult Ok = new() { Status = PackageInstallStatus.Ok };
    public static readonly PackageInstallResult NotFound = new() { Status = PackageInstallStatus.NotFound };

    public static PackageInstallResult Fail(string detail) =>
        new() { Status = PackageInstallStatus.Failed, Detail = detail };
}
