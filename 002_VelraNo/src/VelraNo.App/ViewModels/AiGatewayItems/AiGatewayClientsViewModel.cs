using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Resources.I18n;
using VelraNo.Services;
using VelraNo.Services.AiGatewaySetup;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// "AI 网关 / 客户端" 页面 ViewModel。
/// </summary>
public partial class AiGatewayClientsViewModel : ViewModelBase
{
    /// <summary>一次批量接入的计划：选中的客户端卡片、路由策略、各客户端的模型选择与汇总行。</summary>
    private sealed record BatchSetupPlan(
        IReadOnlyList<AiGatewayClientCardViewModel> Cards,
        AiRoutingPolicy Policy,
        IReadOnlyDictionary<string, AiGatewayConnectService.SetupModelChoice> ModelChoices,
        IReadOnlyList<A.E> SummaryRows);
}
