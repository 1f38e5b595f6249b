/*
 * Holds one progress report for a package operation: phase, optional percent and message.
 */
namespace VelraNo.Services;

public sealed class PackageProgress
{
    public PackageInstallPhase Phase { get; init; }
    public int? Percent { get; init; }
    public string? Message { get; init; }
}
