/*
 * Gives StepBuilder a concrete self type, so any step type with a parameterless constructor gets
 * the fluent API.
 */
using VelraNo.Migration.Core;

namespace VelraNo.Migration.Builders;

/// <summary>
/// 泛型步骤构建器
/// </summary>
public class GenericStepBuilder<TStep> : StepBuilder<TStep, GenericStepBuilder<TStep>>
    where TStep : IMigrationStep, new()
{
    public GenericStepBuilder(MigrationBuilder parentBuilder, string stepId)
        : base(parentBuilder, stepId)
    {
    }
}
