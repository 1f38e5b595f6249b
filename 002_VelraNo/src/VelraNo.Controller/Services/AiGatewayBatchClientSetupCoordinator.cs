/*
 * Runs client setup steps in order, applying and then verifying each, and stops at the first step
 * that fails either check. On failure, each step already applied, including one that applied but
 * then failed verification, is rolled back with the receipt its Apply returned. The outcome lists
 * the applied client kinds, the failing kind and any kinds whose rollback returned false.
 */
namespace VelraNo.Services;

public sealed record AiGatewayBatchClientApplyResult(bool Success, string? ReceiptId = null)
{
    public static AiGatewayBatchClientApplyResult Succeeded(string? receiptId = null) =>
        new(true, receiptId);

    /// <summary>
    /// One shared instance; a failed apply carries no receipt.
    /// </summary>
    public static AiGatewayBatchClientApplyResult Failed { get; } = new(false);
}

public sealed record AiGatewayBatchClientSetupStep(
    string ClientKind,
    Func<Task<AiGatewayBatchClientApplyResult>> Apply,
    Func<Task<bool>> Verify,
    Func<string, Task<bool>> Rollback);

public sealed record AiGatewayBatchClientSetupOutcome(
    IReadOnlyList<string> AppliedClientKinds,
    string? FailedClientKind,
    IReadOnlyList<string> RollbackFailedClientKinds)
{
    /// <summary>
    /// A run in which a step failed never counts as successful, even when every rollback succeeds.
    /// </summary>
    public bool Succeeded =>
        FailedClientKind is null && RollbackFailedClientKinds.Count == 0;
}

public static class AiGatewayBatchClientSetupCoordinator
{
    public static async Task<AiGatewayBatchClientSetupOutcome> ExecuteAsync(
        IReadOnlyList<AiGatewayBatchClientSetupStep> steps)
    {
        var applied = new List<(AiGatewayBatchClientSetupStep Step, string? ReceiptId)>();
        foreach (var step in steps)
        {
            var result = await step.Apply();
            if (!result.Success)
            {
                return await RollbackAsync(applied, step.ClientKind);
            }

            // Recorded before Verify so a step that applied but fails verification is still rolled
            // back, while a step whose Apply failed is not.
            applied.Add((step, result.ReceiptId));
            if (!await step.Verify())
            {
                return await RollbackAsync(applied, step.ClientKind);
            }
        }

        // An empty step list reaches here directly and yields success with no applied kinds.
        return new AiGatewayBatchClientSetupOutcome(
            applied.Select(item => item.Step.ClientKind).ToList(),
            FailedClientKind: null,
            RollbackFailedClientKinds: Array.Empty<string>());
    }

    private static async Task<AiGatewayBatchClientSetupOutcome> RollbackAsync(
        IReadOnlyList<(AiGatewayBatchClientSetupStep Step, string? ReceiptId)> applied,
        string failedClientKind)
    {
        var rollbackFailures = new List<string>();
        // Walks from the last applied step back to the first and does not stop at a failed
        // rollback, so every applied step gets exactly one rollback attempt.
        for (var index = applied.Count - 1; index >= 0; index--)
        {
            var item = applied[index];
            if (!await item.Step.Rollback(item.ReceiptId!))
            {
                rollbackFailures.Add(item.Step.ClientKind);
            }
        }

        return new AiGatewayBatchClientSetupOutcome(
            applied.Select(item => item.Step.ClientKind).ToList(),
            failedClientKind,
            rollbackFailures);
    }
}
