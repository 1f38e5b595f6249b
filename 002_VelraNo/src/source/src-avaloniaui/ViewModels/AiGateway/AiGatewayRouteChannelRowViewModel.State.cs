using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

// The row built from a channel's state in a routing policy draft (AiGatewayRouteEditorProjection.Populate).
public partial class AiGatewayRouteChannelRowViewModel
{
    public AiGatewayRouteChannelRowViewModel(AiGatewayRouteChannelState state,
        Action<AiGatewayRouteChannelRowViewModel> toggle, Action<AiGatewayRouteChannelRowViewModel, int> move)
    {
        _toggle = toggle;
        _move = move;
        Id = state.Id;
        Name = state.Name;
        ChannelType = state.ChannelType;
        ProviderIconName = state.ChannelType;
        IsAvailable = state.Enabled;
        _isSelected = state.IsSelected;
        StatusText = GetStatusLabel(state.DisplayStatus);
        StatusBrush = CreateStatusBrush(state.DisplayStatus);
        StatusTextBrush = CreateStatusTextBrush(state.DisplayStatus);
        HasAllowance = HasAllowanceData(state.PrimaryAllowance);
        IsAllowanceKnown = HasAllowance;
        AllowancePercent = (state.PrimaryAllowance?.RemainingFraction ?? 0) * 100;
        IsAllowanceLow = state.PrimaryAllowance?.RemainingFraction is < 0.2;
        AllowanceText = FormatAllowanceText(state.PrimaryAllowance);
    }

    public bool CanReorder => ShowOrderControls;
}
