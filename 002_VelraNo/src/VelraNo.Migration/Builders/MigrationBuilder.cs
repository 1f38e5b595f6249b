/*
 * Collects migration settings into one MigrationDefinition through chained calls, then checks the
 * required fields in Build and returns that same object as an IMigration. Steps arrive in one of
 * two ways: as ready instances through AddStep(IMigrationStep), or through a GenericStepBuilder,
 * which adds its step only when its Done method calls AddStepInternal. Setters can be called in
 * any order and more than once; the last value wins.
 */
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Builders;

/// <summary>
/// 迁移构建器 - 用于流畅地构建迁移
/// </summary>
public class MigrationBuilder
{
    private readonly MigrationDefinition _migration;

    public MigrationBuilder()
    {
        _migration = new MigrationDefinition();
    }

    /// <summary>
    /// 设置迁移ID
    /// </summary>
    public MigrationBuilder WithId(string migrationId)
    {
        _migration.MigrationId = migrationId;
        return this;
    }

    /// <summary>
    /// 设置版本号
    /// </summary>
    public MigrationBuilder IntroducedIn(string version)
    {
        _migration.IntroducedInVersion = version;
        return this;
    }

    /// <summary>
    /// 设置名称
    /// </summary>
    public MigrationBuilder WithName(string name)
    {
        _migration.Name = name;
        return this;
    }

    /// <summary>
    /// 设置描述
    /// </summary>
    public MigrationBuilder WithDescription(string description)
    {
        _migration.Description = description;
        return this;
    }

    /// <summary>
    /// 设置作者
    /// </summary>
    public MigrationBuilder WithAuthor(string author)
    {
        _migration.Author = author;
        return this;
    }

    /// <summary>
    /// 设置架构版本范围
    /// </summary>
    public MigrationBuilder WithSchemaVersion(int minimum, int target)
    {
        // Both checks run before any assignment, so a rejected pair leaves the earlier range
        // intact; for example (0, 0) and (3, 3) throw, while (2, 5) is stored.
        if (minimum < 0)
        {
            throw new ArgumentException("Minimum schema version cannot be negative.", nameof(minimum));
        }
        if (target <= minimum)
        {
            throw new ArgumentException("Target schema version must be greater than minimum.", nameof(target));
        }

        _migration.MinimumSchemaVersion = minimum;
        _migration.TargetSchemaVersion = target;
        return this;
    }

    /// <summary>
    /// 添加步骤（泛型版本）
    /// </summary>
    public GenericStepBuilder<TStep> AddStep<TStep>(string stepId)
        where TStep : IMigrationStep, new()
    {
        // Nothing is added here; the step reaches this migration only when Done is called on the
        // returned builder.
        return new GenericStepBuilder<TStep>(this, stepId);
    }

    /// <summary>
    /// 直接添加步骤（使用实例）
    /// </summary>
    public MigrationBuilder AddStep(IMigrationStep step)
    {
        _migration.AddStep(step);
        return this;
    }

    /// <summary>
    /// 内部方法：添加步骤
    /// </summary>
    internal void AddStepInternal(IMigrationStep step)
    {
        _migration.AddStep(step);
    }

    /// <summary>
    /// 构建迁移
    /// </summary>
    public IMigration Build()
    {
        // IsNullOrWhiteSpace is needed because the definition's setters reject only null, so empty
        // or blank text would otherwise get through.
        if (string.IsNullOrWhiteSpace(_migration.IntroducedInVersion))
        {
            throw new InvalidOperationException("IntroducedInVersion must be set.");
        }
        if (string.IsNullOrWhiteSpace(_migration.Name))
        {
            throw new InvalidOperationException("Migration name must be set.");
        }
        // Zero is the unset default; WithSchemaVersion demands a target greater than a
        // non-negative minimum, so any accepted target is at least 1.
        if (_migration.TargetSchemaVersion == 0)
        {
            throw new InvalidOperationException("Target schema version must be set.");
        }

        // The live definition is returned, not a copy, so later calls on this builder still change
        // it.
        return _migration;
    }

    /// <summary>
    /// 创建新的构建器实例
    /// </summary>
    public static MigrationBuilder Create()
    {
        return new MigrationBuilder();
    }
}
