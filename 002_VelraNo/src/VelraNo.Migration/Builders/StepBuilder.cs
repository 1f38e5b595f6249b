/*
 * Configures one freshly constructed step through chained calls and returns the concrete builder
 * type each time, so chaining keeps the subclass type. Most setters name an IMigrationStep
 * property in a lambda, and SetProperty writes the value by reflection onto the property of that
 * name on TStep. Dependencies go instead into MigrationStepBase's private list. Done registers the
 * step with the parent MigrationBuilder and returns that builder, while Build only hands the step
 * back.
 */
using System.Reflection;
using System.Linq.Expressions;
using VelraNo.Migration.Core;

namespace VelraNo.Migration.Builders;

/// <summary>
/// 步骤构建器
/// </summary>
public abstract class StepBuilder<TStep, TBuilder>
    where TStep : IMigrationStep, new()
    where TBuilder : StepBuilder<TStep, TBuilder>
{
    protected readonly TStep _step;
    protected readonly MigrationBuilder _parentBuilder;

    protected StepBuilder(MigrationBuilder parentBuilder, string stepId)
    {
        _parentBuilder = parentBuilder ?? throw new ArgumentNullException(nameof(parentBuilder));
        // Requires TStep's parameterless constructor; this one instance lives for the whole
        // builder and every setter changes it.
        _step = new TStep();

        // 设置步骤ID
        var stepIdProperty = typeof(TStep).GetProperty(nameof(IMigrationStep.StepId));
        // If TStep has no writable StepId, the step keeps the value its constructor gave it, such
        // as the GUID default in MigrationStepBase.
        if (stepIdProperty != null && stepIdProperty.CanWrite)
        {
            stepIdProperty.SetValue(_step, stepId);
        }
    }

    /// <summary>
    /// 设置步骤名称
    /// </summary>
    public TBuilder WithName(string name)
    {
        SetProperty((IMigrationStep s) => s.Name, name);
        // The cast holds because TBuilder is constrained to a subtype of this class; a subclass
        // that names a different TBuilder would get an InvalidCastException here.
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置步骤描述
    /// </summary>
    public TBuilder WithDescription(string description)
    {
        SetProperty((IMigrationStep s) => s.Description, description);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置执行顺序
    /// </summary>
    public TBuilder WithOrder(int order)
    {
        SetProperty((IMigrationStep s) => s.Order, order);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置是否幂等
    /// </summary>
    public TBuilder IsIdempotent(bool isIdempotent = true)
    {
        SetProperty((IMigrationStep s) => s.IsIdempotent, isIdempotent);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置是否支持回滚
    /// </summary>
    public TBuilder SupportsRollback(bool supportsRollback = true)
    {
        SetProperty((IMigrationStep s) => s.SupportsRollback, supportsRollback);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置是否在事务中执行
    /// </summary>
    public TBuilder RequiresTransaction(bool requiresTransaction = true)
    {
        SetProperty((IMigrationStep s) => s.RequiresTransaction, requiresTransaction);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置是否可并行执行
    /// </summary>
    public TBuilder CanRunInParallel(bool canRunInParallel = true)
    {
        SetProperty((IMigrationStep s) => s.CanRunInParallel, canRunInParallel);
        return (TBuilder)this;
    }

    /// <summary>
    /// 添加依赖
    /// </summary>
    public TBuilder DependsOn(string stepId)
    {
        // Only MigrationStepBase subclasses can receive dependencies; for other step types the
        // call returns without recording anything.
        if (_step is MigrationStepBase baseStep)
        {
            var dependsOnField = typeof(MigrationStepBase).GetField("_dependsOn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (dependsOnField != null)
            {
                var list = dependsOnField.GetValue(baseStep) as List<string>;
                // Duplicates are skipped, so calling DependsOn("a") twice leaves one entry, the
                // same rule as AddDependency in the base class.
                if (list != null && !list.Contains(stepId))
                {
                    list.Add(stepId);
                }
            }
        }
        return (TBuilder)this;
    }

    /// <summary>
    /// 添加多个依赖
    /// </summary>
    public TBuilder DependsOn(params string[] stepIds)
    {
        foreach (var stepId in stepIds)
        {
            // Each id goes through the single-id overload, so the type check and duplicate
            // skipping apply to every entry.
            DependsOn(stepId);
        }
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置最大重试次数
    /// </summary>
    public TBuilder WithMaxRetries(int maxRetries)
    {
        SetProperty((IMigrationStep s) => s.MaxRetries, maxRetries);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置重试延迟
    /// </summary>
    public TBuilder WithRetryDelay(int retryDelayMs)
    {
        SetProperty((IMigrationStep s) => s.RetryDelayMs, retryDelayMs);
        return (TBuilder)this;
    }

    /// <summary>
    /// 设置是否忽略失败
    /// </summary>
    public TBuilder IgnoreFailure(bool ignoreFailure = true)
    {
        SetProperty((IMigrationStep s) => s.IgnoreFailure, ignoreFailure);
        return (TBuilder)this;
    }

    /// <summary>
    /// 配置步骤属性
    /// </summary>
    public TBuilder WithProperty<TValue>(System.Linq.Expressions.Expression<Func<TStep, TValue>> propertyExpression, TValue value)
    {
        // Only a plain member access such as s => s.MaxRetries is honoured; any other body, for
        // example s => s.Order + 1, is ignored without error.
        if (propertyExpression.Body is MemberExpression memberExpression)
        {
            var propertyName = memberExpression.Member.Name;
            var property = typeof(TStep).GetProperty(propertyName);
            if (property != null && property.CanWrite)
            {
                property.SetValue(_step, value);
            }
        }
        return (TBuilder)this;
    }

    /// <summary>
    /// 完成步骤配置并返回父构建器
    /// </summary>
    public MigrationBuilder Done()
    {
        // Each call appends the same instance, so calling Done twice puts the step in the
        // migration twice.
        _parentBuilder.AddStepInternal(_step);
        return _parentBuilder;
    }

    /// <summary>
    /// 构建步骤
    /// </summary>
    public TStep Build()
    {
        // Unlike Done, this does not register the step with the parent builder.
        return _step;
    }

    protected void SetProperty<TValue>(System.Linq.Expressions.Expression<Func<IMigrationStep, TValue>> propertyExpression, TValue value)
    {
        if (propertyExpression.Body is MemberExpression memberExpression)
        {
            var propertyName = memberExpression.Member.Name;
            // The name is resolved on TStep, not on IMigrationStep, so a TStep property without a
            // setter is skipped without error.
            var property = typeof(TStep).GetProperty(propertyName);
            if (property != null && property.CanWrite)
            {
                property.SetValue(_step, value);
            }
        }
    }
}
