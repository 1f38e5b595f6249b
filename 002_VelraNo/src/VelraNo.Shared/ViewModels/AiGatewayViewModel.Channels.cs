/*
 * Holds the bindable state of the channel editing drawer and the add-channel wizard. Each
 * [ObservableProperty] field becomes a public property generated by the CommunityToolkit source
 * generator, and that property raises change notifications so bound views refresh when code
 * assigns it.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    // ---------- 编辑抽屉 ----------

    [ObservableProperty]
    private bool _isDestinationDraftInitializing;

    /// <summary>
    /// Exposed as EditingChannelId. The generated setter raises notifications only when the new
    /// value differs from the current one.
    /// </summary>
    [ObservableProperty]
    private string _editingChannelId;

    [ObservableProperty]
    private bool _editAdvancedSettingsExpanded;

    [ObservableProperty]
    private int _editPriority;

    [ObservableProperty]
    private int _editWeight;

    [ObservableProperty]
    private string _editingChannelType;

    [ObservableProperty]
    private bool _isEditDiscovering;

    [ObservableProperty]
    private string? _editDiscoverError;

    /// <summary>
    /// Starts as an empty string rather than null, so text bindings read empty text.
    /// </summary>
    [ObservableProperty]
    private string _editModelsManual = "";

    [ObservableProperty]
    private bool _editUseAllModels;

    /// <summary>
    /// Defaults to 1 instead of the double default of 0.
    /// </summary>
    [ObservableProperty]
    private double _editRateMultiplier = 1;

    [ObservableProperty]
    private string _editQuotaType = "";

    [ObservableProperty]
    private double _editQuotaLimitUsd;

    [ObservableProperty]
    private string _editQuotaPeriod;

    [ObservableProperty]
    private bool _isResettingQuota;

    [ObservableProperty]
    private string _quotaResetError;

    [ObservableProperty]
    private string _editBalanceDisplay = "";

    [ObservableProperty]
    private bool _editShowBalance;

    [ObservableProperty]
    private string _editBalanceUpdatedAtDisplay = "";

    [ObservableProperty]
    private bool _editShowBalanceUpdatedAt;

    [ObservableProperty]
    private bool _isRefreshingBalance;

    // ---------- 「添加频道」向导 ----------

    [ObservableProperty]
    private int _wizardStep;

    /// <summary>
    /// Setting this also raises PropertyChanged for IsGlobalRegion, so bindings to that derived
    /// property refresh along with it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGlobalRegion))]
    private bool _isChinaRegion;

    [ObservableProperty]
    private string _newChannelModelsManual = "";

    [ObservableProperty]
    private int _newChannelPriority;

    [ObservableProperty]
    private int _newChannelWeight;

    /// <summary>
    /// Like EditRateMultiplier, this starts at 1 instead of 0 for the wizard's new channel.
    /// </summary>
    [ObservableProperty]
    private double _newChannelRateMultiplier = 1;
}
