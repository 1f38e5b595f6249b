/*
 * Contract for an asynchronous, cancellable health check that yields only true or false.
 */
namespace VelraNo.Services.Diagnostics.Checks
{
    public interface IAiGatewayProbe
    {
        System.Threading.Tasks.Task<bool> IsHealthyAsync(System.Threading.CancellationToken ct);
    }
}
