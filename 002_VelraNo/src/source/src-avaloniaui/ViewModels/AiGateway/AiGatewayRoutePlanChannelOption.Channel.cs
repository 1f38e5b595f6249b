using Avalonia.Media;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

// The route plan editor's channel row built from a channel and its primary allowance (AiGatewayRoutePlansViewModel).
public partial class AiGatewayRoutePlanChannelOption
{
    public AiGatewayRoutePlanChannelOption(AiChannel channel, AiAllowance? allowance, bool selected,
        Action notifySelectionChanged, Func<AiGatewayRoutePlanChannelOption, AiGatewayRoutePlanChannelOption, bool>? move)
        : this(channel.Id, channel.Name, channel.ChannelType,
            LanguageManager.GetTranslatedText(channel.Enabled ? "ai.routing.channel.status.active" : "ai.routing.channel.status.paused"),
            new SolidColorBrush(Color.Parse(channel.Enabled ? UiColorTokens.Emerald600 : UiColorTokens.Gray600)),
            channel.Enabled, allowance?.HasDisplayableRemaining == true, (allowance?.RemainingFraction ?? 0) * 100,
            allowance?.Remaining, null, selected, notifySelectionChanged, move)
    {
    }
}
