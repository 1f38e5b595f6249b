/*
 * Wraps the admin client's health call so the caller can abandon it. The call is raced against a
 * delay that never expires on its own, so the passed token is the only thing that can end the wait
 * early. A token that is already cancelled throws before the call is made.
 */
using System.Threading;

namespace VelraNo.Services.Diagnostics.Checks;

/// <summary>
/// Asks the AI Gateway admin client for its health; cancellation ends the wait.
/// </summary>
public sealed class AiGatewayAdminProbe : IAiGatewayProbe
{
    public async System.Threading.Tasks.Task<bool> IsHealthyAsync(System.Threading.CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var healthCheckTask = AiGatewayAdminClient.HealthCheckAsync();
        // Task.WhenAny does not throw when the delay is cancelled; it returns the cancelled delay
        // task, and the else branch then turns that into an OperationCanceledException.
        var completedTask = await System.Threading.Tasks.Task.WhenAny(healthCheckTask, System.Threading.Tasks.Task.Delay(Timeout.Infinite, ct));

        if (completedTask == healthCheckTask)
        {
            return await healthCheckTask;
        }
        else
        {
            ct.ThrowIfCancellationRequested();

            return false;
        }
    }
}
