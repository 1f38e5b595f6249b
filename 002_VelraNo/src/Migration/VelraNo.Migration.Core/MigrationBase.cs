using System.Security.Cryptography;
using System.Text;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Core;

/// <summary>
/// Provides a base implementation of the IMigration interface with common functionality
/// </summary>
public abstract class MigrationBase : IMigration
{
    /// <summary>
    /// Gets or sets the unique migration identifier
    /// Auto-generated as a stable GUID derived from the migration type if not manually set
    /// </summary>
    public virtual string MigrationId
    {
        // The generated ID is cached on first read, so later reads return the same string. A value
        // assigned through the setter takes precedence, and assigning null makes the next read
        // generate the ID again.
        get => _migrationId ??= GetType().GUID.ToString();
        set => _migrationId = value;
    }

    private string? _migrationId;

    /// <summary>
    /// Gets the version by which the migration was introduced
    /// </summary>
    public abstract string IntroducedInVersion { get; protected set; }

    /// <summary>
    /// Gets the minimum schema version required before applying this migration
    /// </summary>
    public virtual int MinimumSchemaVersion { get; set; }

    /// <summary>
    /// Gets the schema version this migration upgrades the database to
    /// </summary>
    public virtual int TargetSchemaVersion { get; set; }

    /// <summary>
    /// Gets a human-readable name for the migration
    /// </summary>
    public abstract string Name { get; protected set; }

    /// <summary>
    /// Gets or sets a detailed description of what the migration does
    /// Defaults to empty string if not provided
    /// </summary>
    public virtual string Description { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the timestamp when the migration object was created
    /// Defaults to DateTime.UtcNow
    /// </summary>
    public virtual DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the username of the person who created the migration
    /// Defaults to system user
    /// </summary>
    public virtual string Author { get; set; } = Environment.UserName;

    /// <summary>
    /// List of migration steps
    /// </summary>
    public IReadOnlyList<IMigrationStep> Steps => _steps.AsReadOnly();

    /// <summary>
    /// The internal list of migration steps
    /// </summary>
    protected List<IMigrationStep> _steps = new();

    /// <summary>
    /// Performs pre-checks before migration execution
    /// Override to implement migration-specific pre-checks
    /// </summary>
    /// <param name="context">The migration context</param>
    /// <returns>Pre-check result indicating if migration can proceed</returns>
    public virtual Task<PreCheckResult> PreCheckAsync(IMigrationContext context)
    {
        return Task.FromResult(PreCheckResult.Success());
    }

    /// <summary>
    /// Performs validation after migration execution
    /// Override to implement migration-specific validation
    /// </summary>
    /// <param name="context">The migration context</param>
    /// <returns>Validation result indicating if migration was successful</returns>
    public virtual Task<ValidationResult> PostValidateAsync(IMigrationContext context)
    {
        return Task.FromResult(ValidationResult.Success());
    }

    /// <summary>
    /// Calculates a checksum for the migration to detect changes
    /// </summary>
    /// <returns>SHA256 checksum of the migration definition</returns>
    public virtual string CalculateChecksum()
    {
        var content = new StringBuilder();
        // Only the ID, version, name and each step's ID, name and type feed the hash. Description,
        // Author, CreatedAt and the schema versions do not, so changing them leaves the checksum
        // unchanged.
        content.Append(MigrationId);
        content.Append(IntroducedInVersion);
        content.Append(Name);

        // Add step details to checksum
        foreach (var step in Steps.OrderBy(s => s.Order))
        {
            content.Append(step.StepId);
            content.Append(step.Name);
            content.Append(step.Type.ToString());
        }

        using var sha256 = SHA256.Create();
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(content.ToString()));
        // The result is always 64 lowercase hex characters (32 SHA-256 bytes).
        return Convert.ToHexString(hashBytes).ToLowerInvariant();
    }

    /// <summary>
    /// Adds a migration step to the list
    /// </summary>
    /// <param name="step">The step to add</param>
    protected void AddStep(IMigrationStep step)
    {
        // Steps are not checked for null or duplicates here.
        _steps.Add(step);
    }

    /// <summary>
    /// Adds multiple migration steps to the list
    /// </summary>
    /// <param name="steps">The steps to add</param>
    protected void AddSteps(IEnumerable<IMigrationStep> steps)
    {
        _steps.AddRange(steps);
    }
}
