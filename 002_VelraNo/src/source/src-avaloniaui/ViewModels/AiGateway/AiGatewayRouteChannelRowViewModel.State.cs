using VelraNo.Helpers;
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
        // the channel's health (derived_status / health_status) in the row's status kinds
        var statusKind = state.DisplayStatus switch
        {
            Common.AiGatewayChannelDerivedStatusHealthy => "active",
            Common.AiGatewayChannelDerivedStatusDegraded => "warning",
            Common.AiGatewayChannelDerivedStatusUnhealthy => "error",
            Common.AiGatewayChannelDerivedStatusDisabled => "info",
            var kind => kind
        };
        StatusText = GetStatusLabel(statusKind);
        StatusBrush = CreateStatusBrush(statusKind);
        StatusTextBrush = CreateStatusTextBrush(statusKind);
        HasAllowance = HasAllowanceData(state.PrimaryAllowance);
        IsAllowanceKnown = HasAllowance;
        AllowancePercent = (state.PrimaryAllowance?.RemainingFraction ?? 0) * 100;
        IsAllowanceLow = state.PrimaryAllowance?.RemainingFraction is < 0.2;
        AllowanceText = FormatAllowanceText(state.PrimaryAllowance);
    }

    public bool CanReorder => ShowOrderControls;
}
