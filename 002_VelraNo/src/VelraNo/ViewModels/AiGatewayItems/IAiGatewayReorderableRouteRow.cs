/*
 * A row that reports whether it can be reordered and tries a move onto an untyped target.
 */
namespace VelraNo.ViewModels.AiGatewayItems
{
    public interface IAiGatewayReorderableRouteRow
    {
        bool CanReorder { get; }

        bool TryMoveTo(object target);
    }
}
