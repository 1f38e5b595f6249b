/*
 * Success flag, optional error message and VcName for one VCRedist dependency outcome.
 */
namespace VelraNo.Models;

public class VCRedistDependencyResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string? VcName { get; set; }
}
