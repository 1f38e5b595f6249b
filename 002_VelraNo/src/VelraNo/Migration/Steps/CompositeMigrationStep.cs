/*
 * Runs a list of child migration steps as one step, either one after another or all at once, and
 * folds their outcomes into a single success or failure. Children are appended through
 * AddChildStep or AddChildSteps into one shared list that both ExecuteAsync and RollbackAsync
 * read. Each executed child goes through CanExecuteAsync, then ExecuteAsync, then ValidateAsync,
 * and ContinueOnFailure decides whether a failed child ends the run or is only logged. Rollback
 * walks the children that report SupportsRollback from last to first and counts failures instead
 * of stopping.
 */
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Steps;

/// <summary>
/// Composite migration step that contains multiple child steps
/// </summary>
public class CompositeMigrationStep : MigrationStepBase
{
    /// <summary>
    /// List order is the execution order in sequential mode and is reversed for rollback; there is
    /// no duplicate check, so an instance added twice runs twice.
    /// </summary>
    private readonly List<IMigrationStep> _childSteps = new();
    /// <summary>
    /// Read once from the resource strings when the instance is created.
    /// </summary>
    private readonly string _name = VelraNo.Migration.Resources.Strings.CompositeStep_Name;

    /// <summary>
    /// Gets the step name
    /// </summary>
    public override string Name => _name;

    /// <summary>
    /// Gets the step type
    /// </summary>
    public override MigrationStepType Type => MigrationStepType.Custom;

    /// <summary>
    /// Gets child steps
    /// </summary>
    public IReadOnlyList<IMigrationStep> ChildSteps => _childSteps.AsReadOnly();

    /// <summary>
    /// Determines whether child steps should be executed sequentially
    /// </summary>
    public bool Sequential { get; set; } = true;

    /// <summary>
    /// Determines whether to continue when a child step fails
    /// </summary>
    public bool ContinueOnFailure { get; set; } = false;

    /// <summary>
    /// Adds a child step
    /// </summary>
    public void AddChildStep(IMigrationStep step)
    {
        // Appends to the end, so the step runs after every step added earlier.
        _childSteps.Add(step);
    }

    /// <summary>
    /// Adds multiple child steps
    /// </summary>
    public void AddChildSteps(IEnumerable<IMigrationStep> steps)
    {
        // Keeps the enumeration order of the given sequence.
        _childSteps.AddRange(steps);
    }

    /// <summary>
    /// Executes all child steps
    /// </summary>
    public override async Task<MigrationStepResult> ExecuteAsync(IMigrationContext context)
    {
        // An empty composite succeeds at once without reporting progress or logging.
        if (_childSteps.Count == 0)
        {
            return MigrationStepResult.Success(VelraNo.Migration.Resources.Strings.CompositeStep_NoChildSteps);
        }

        // The child calls have their own handlers, so this outer handler catches what escapes
        // them, such as errors from progress reporting, logging or message formatting.
        try
        {
            ReportProgress(0, string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_StartingExecutionFormat, _childSteps.Count));
            context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_StartingExecutionFormatLog, _childSteps.Count);

            // Holds only children that actually ran; in sequential mode a skipped child never gets
            // an entry, so it counts as neither success nor failure.
            var results = new List<(IMigrationStep Step, MigrationStepResult Result)>();

            if (Sequential)
            {
                // Execute sequentially
                for (int i = 0; i < _childSteps.Count; i++)
                {
                    var step = _childSteps[i];
                    // Scaled by 0.9 below so child progress stays under the 95 reported after the
                    // loop; with 4 children, i = 0 gives 25 * 0.9 = 22.5 and the last gives 90,
                    // each reported before that child runs.
                    var stepProgress = (double)(i + 1) / _childSteps.Count * 100;
                    
                    ReportProgress(stepProgress * 0.9, string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_ExecutingChildFormat, i + 1, _childSteps.Count, step.Name));
                    context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_ExecutingChildLogFormat, i + 1, _childSteps.Count, step.Name);

                    try
                    {
                        // A child that declines to run is skipped silently and leaves no entry in
                        // results.
                        if (!await step.CanExecuteAsync(context))
                        {
                            context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_SkippingChildFormat, step.Name);
                            continue;
                        }

                        var result = await step.ExecuteAsync(context);
                        results.Add((step, result));

                        if (!result.IsSuccess)
                        {
                            context.Logger.LogWarning(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepFailedFormat, step.Name, result.ErrorMessage);
                            
                            // Returns at the first failed child, carrying its exception, and
                            // leaves the remaining children unrun.
                            if (!ContinueOnFailure)
                            {
                                return MigrationStepResult.Failure(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepFailedMessageFormat, step.Name, result.ErrorMessage), result.Exception);
                            }
                        }
                        else
                        {
                            context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepCompletedFormat, step.Name);
                        }

                        // Validate step
                        if (!await step.ValidateAsync(context))
                        {
                            // Validation also runs for a child whose ExecuteAsync failed when
                            // ContinueOnFailure is true; a validation failure then is only logged
                            // and the stored entry keeps the execute result.
                            context.Logger.LogWarning(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepValidationFailedFormat, step.Name);
                            
                            if (!ContinueOnFailure)
                            {
                                // This failure carries no exception, unlike the execute-failure
                                // return above.
                                return MigrationStepResult.Failure(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepFailedMessageFormat, step.Name, VelraNo.Migration.Resources.Strings.CompositeStep_ValidationFailed));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches exceptions from CanExecuteAsync, ExecuteAsync or ValidateAsync
                        // of this child.
                        context.Logger.LogError(ex, VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionExecutingChildFormat, step.Name);
                        
                        if (!ContinueOnFailure)
                        {
                            return MigrationStepResult.Failure(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepFailedMessageFormat, step.Name, ex.Message), ex);
                        }
                        
                        // If ValidateAsync threw after the execute result was stored, the same
                        // step now has a second, failed entry, and both count in the summary.
                        results.Add((step, MigrationStepResult.Failure(ex.Message, ex)));
                    }
                }
            }
            else
            {
                // Execute in parallel
                context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_ExecutingInParallel);
                
                // ToList enumerates the async lambdas and starts every child before WhenAll awaits
                // them, so all children share the same context concurrently; ContinueOnFailure
                // cannot stop a child here and only matters in the summary below.
                var tasks = _childSteps.Select(async step =>
                {
                    try
                    {
                        if (!await step.CanExecuteAsync(context))
                        {
                            // Unlike sequential mode, a skipped child is recorded as a success and
                            // adds to successCount.
                            return (step, MigrationStepResult.Success(VelraNo.Migration.Resources.Strings.CompositeStep_Skipped));
                        }
                        
                        var result = await step.ExecuteAsync(context);
                        
                        if (result.IsSuccess)
                        {
                            // Validate step
                            if (!await step.ValidateAsync(context))
                            {
                                context.Logger.LogWarning(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepValidationFailedFormat, step.Name);
                                // Validation runs only after a successful execute, and its failure
                                // replaces that result.
                                result = MigrationStepResult.Failure(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepFailedMessageFormat, step.Name, VelraNo.Migration.Resources.Strings.CompositeStep_ValidationFailed));
                            }
                        }
                        
                        return (step, result);
                    }
                    catch (Exception ex)
                    {
                        context.Logger.LogError(ex, VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionExecutingChildFormat, step.Name);
                        return (step, MigrationStepResult.Failure(ex.Message, ex));
                    }
                }).ToList();

                // WhenAll returns the tuples in the order of the child list, not in completion
                // order.
                var taskResults = await Task.WhenAll(tasks);
                results.AddRange(taskResults);
            }

            ReportProgress(95, VelraNo.Migration.Resources.Strings.CompositeStep_AllCompletedProcessingResults);

            // Check all results
            var successCount = results.Count(r => r.Result.IsSuccess);
            // Sequential runs with ContinueOnFailure false return at the first failure, so
            // failures reach the check below in that setting only from parallel runs.
            var failureCount = results.Count(r => !r.Result.IsSuccess);

            context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_ExecutionResultsSummaryFormat, successCount, failureCount);

            // With ContinueOnFailure true, any number of child failures still ends in an overall
            // success.
            if (failureCount > 0 && !ContinueOnFailure)
            {
                // Names every failed entry in list order; a step with two failed entries is named
                // twice.
                var failedSteps = string.Join(", ", results.Where(r => !r.Result.IsSuccess).Select(r => r.Step.Name));
                var message = string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_FailureSummaryFormat, failureCount, failedSteps);
                
                return MigrationStepResult.Failure(message);
            }

            // Reports successes against all children, so one skipped or tolerated failure among 4
            // gives 3 of 4.
            ReportProgress(100, string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_AllSucceededResultsFormat, successCount, _childSteps.Count));

            return MigrationStepResult.Success(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_AllSucceededDetailedFormat, successCount, _childSteps.Count));
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionDuringExecution);
            // The prefix marks failures that came from this handler rather than from a child.
            return MigrationStepResult.Failure(VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionPrefix + ex.Message, ex);
        }
    }

    /// <summary>
    /// Rolls back all child steps
    /// </summary>
    public override async Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
    {
        try
        {
            // Logs the total child count, not the count that supports rollback.
            context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_StartingRollbackFormat, _childSteps.Count);

            // Rollback in reverse order
            var rollbackSteps = _childSteps.Where(s => s.SupportsRollback).Reverse().ToList();
            
            // Rollback covers every child that supports it, whether or not it ran; with children
            // A, B, C where B doesn't support rollback, C is rolled back and then A.
            if (rollbackSteps.Count == 0)
            {
                context.Logger.LogWarning(VelraNo.Migration.Resources.Strings.CompositeStep_NoRollbackSupportedSteps);
                return MigrationStepResult.Success(VelraNo.Migration.Resources.Strings.CompositeStep_NoRollbackNeeded);
            }

            // A failed or throwing rollback is counted and the loop goes on, so every remaining
            // child still gets its rollback attempt.
            var failureCount = 0;

            foreach (var step in rollbackSteps)
            {
                try
                {
                    context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_RollingBackChildStep, step.Name);
                    
                    // Each child is awaited before the next starts, keeping the reverse order
                    // strict.
                    var result = await step.RollbackAsync(context);
                    
                    if (result.IsSuccess)
                    {
                        context.Logger.LogInformation(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepRollbackCompleted, step.Name);
                    }
                    else
                    {
                        context.Logger.LogWarning(VelraNo.Migration.Resources.Strings.CompositeStep_ChildStepRollbackFailedFormat, step.Name, result.ErrorMessage);
                        failureCount++;
                    }
                }
                catch (Exception ex)
                {
                    context.Logger.LogError(ex, VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionRollingBackChildStep, step.Name);
                    failureCount++;
                }
            }

            if (failureCount > 0)
            {
                // Any rollback failure makes the whole rollback fail, reporting only how many
                // failed.
                return MigrationStepResult.Failure(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_RollbackFailureSummaryFormat, failureCount));
            }

            // Reports the number of children attempted, which equals the number rolled back since
            // no failures occurred.
            return MigrationStepResult.Success(string.Format(VelraNo.Migration.Resources.Strings.CompositeStep_RollbackCompletedSummaryFormat, rollbackSteps.Count));
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionDuringRollback);
            // Reached only when something outside the per-child handlers throws, such as the
            // initial logging or building the rollback list.
            return MigrationStepResult.Failure(VelraNo.Migration.Resources.Strings.CompositeStep_ExceptionDuringRollbackPrefix + ex.Message, ex);
        }
    }
}
