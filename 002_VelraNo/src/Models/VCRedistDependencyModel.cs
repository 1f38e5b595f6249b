/*
 * Plain settable data describing one required VCRedist dependency: category, major version,
 * required version, build number and name.
 */
using VelraNo.Utils;

namespace VelraNo.Models;

public class VCRedistDependencyModel
{
    public string? Category { get; set; }
    public string? MajorVersion { get; set; }
    public VCRedistVersion RequiredVcVersion { get; set; }
    public uint? RequiredVcBuildNumber { get; set; }
    public string? VcName { get; set; }
}
