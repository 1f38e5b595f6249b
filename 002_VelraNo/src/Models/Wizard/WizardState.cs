
namespace VelraNo.Models.Wizard;

/// <summary>
///     Represents the overall state of the configuration wizard
/// </summary>
public class WizardState
{
    /// <summary>
    ///     Current step in the wizard flow
    /// </summary>
    public int CurrentStep { get; set; } = 0;

    /// <summary>
    ///     Selected development role key
    /// </summary>
    public string SelectedRoleKey { get; set; } = string.Empty;

    /// <summary>
    ///     Selected web server
    /// </summary>
    public string SelectedWebServer { get; set; } = (daa.eqy.pF());

    /// <summary>
    ///     Selected packages to install (package name and version)
    /// </summary>
    public List<PackageRequirement> SelectedPackages { get; set; } = new();

    /// <summary>
    ///     Whether the wizard has been completed
    /// </summary>
    public bool IsCompleted { get; set; } = false;

    /// <summary>
    ///     Timestamp when wizard was started
    /// </summary>
    public DateTime? StartedAt { get; set; }

    /// <summary>
    ///     Timestamp when wizard was completed
    /// </summary>
    public DateTime? CompletedAt { get; set; }

    /// <summary>
    ///     Estimated total download size in bytes
    /// </summary>
    public long EstimatedDownloadSize { get; set; } = 0;

    /// <summary>
    ///     Estimated installation time in minutes
    /// </summary>
    public int EstimatedMinutes { get; set; } = 0;

    /// <summary>
    ///     Cached API package data to ensure consistency across all steps
    /// </summary>
    public ApiClient.Models.RootPackageModel? CachedPackageData { get; set; }
}
