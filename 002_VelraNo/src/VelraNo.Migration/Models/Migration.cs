/*
 * Holds a migration's metadata and step list and derives a SHA-256 fingerprint from its identity
 * and steps. The builder fills it through settable properties and the internal AddStep. The
 * pre-check and post-validation hooks succeed unless overridden.
 */
using System.Security.Cryptography;
using System.Text;
using VelraNo.Migration.Core;

namespace VelraNo.Migration.Models;

/// <summary>
/// 迁移定义
/// </summary>
internal class MigrationDefinition : IMigration
{
    private readonly List<IMigrationStep> _steps = new();
    private string _introducedInVersion = string.Empty;
    private string _name = string.Empty;

    /// <summary>
    /// A fresh GUID per instance unless WithId replaces it; it feeds the checksum, so two otherwise
    /// identical definitions built without WithId get different checksums.
    /// </summary>
    public string MigrationId { get; set; } = Guid.NewGuid().ToString();

    public string IntroducedInVersion
    {
        get => _introducedInVersion;
        // Null is rejected here, but empty or blank text is accepted and left for
        // MigrationBuilder.Build to catch.
        set => _introducedInVersion = value ?? throw new ArgumentNullException(nameof(value));
    }

    public int MinimumSchemaVersion { get; set; } = 0;
    public int TargetSchemaVersion { get; set; } = 0;

    public string Name
    {
        get => _name;
        set => _name = value ?? throw new ArgumentNullException(nameof(value));
    }

    public string Description { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Author { get; set; } = "VelraNo Team";
    public IReadOnlyList<IMigrationStep> Steps => _steps.AsReadOnly();

    /// <summary>
    /// 预检查（默认实现，子类可重写）
    /// </summary>
    public virtual Task<PreCheckResult> PreCheckAsync(IMigrationContext context)
    {
        // 默认不进行预检查
        return Task.FromResult(PreCheckResult.Success());
    }

    /// <summary>
    /// 验证（默认实现，子类可重写）
    /// </summary>
    public virtual Task<ValidationResult> PostValidateAsync(IMigrationContext context)
    {
        // 默认不进行额外验证
        return Task.FromResult(ValidationResult.Success(null));
    }

    /// <summary>
    /// 计算校验和
    /// </summary>
    public virtual string CalculateChecksum()
    {
        // The hash covers only MigrationId, IntroducedInVersion, Name and each step's StepId, Name
        // and Type; changing Description, Author, CreatedAt or the schema versions keeps the
        // checksum.
        var builder = new StringBuilder();
        builder.Append(this.MigrationId);
        builder.Append(this.IntroducedInVersion);
        builder.Append(this.Name);

        // 对所有步骤计算校验和
        foreach (var step in this.Steps.OrderBy(s => s.Order))
        {
            // Steps are taken by Order, and OrderBy is stable, so steps with equal Order keep
            // their insertion order.
            builder.Append(step.StepId);
            builder.Append(step.Name);
            builder.Append(step.Type.ToString());
        }

        using var sha256 = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(builder.ToString());
        var hash = sha256.ComputeHash(bytes);
        // The result is 64 lowercase hex characters, two for each byte of the 32-byte digest.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// 添加步骤（内部方法）
    /// </summary>
    internal void AddStep(IMigrationStep step)
    {
        // No duplicate or null check is made, so the same step can appear more than once.
        _steps.Add(step);
    }
}
