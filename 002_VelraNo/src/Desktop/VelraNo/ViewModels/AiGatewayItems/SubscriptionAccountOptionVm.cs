/*
 * Pairs an account identifier with its display label as a read-only option, both fixed at
 * construction.
 */
namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class SubscriptionAccountOptionVm
{
    public SubscriptionAccountOptionVm(string id, string label)
    {
        Id = id;
        Label = label;
    }

    public string Id { get; }
    public string Label { get; }
}
