/*
 * Holds one AI client card's state for the view: a fixed kind and display name, detection and
 * integration results, and derived flags saying which action buttons to show. A row starts
 * undetected, so every action flag is false until ApplyStatus copies in a probe result and sets
 * Detected. Each change to IntegrationStatus or Detected raises change notifications for all three
 * Show flags, so bound buttons re-evaluate without manual refresh.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// VM 行：展示卡片（名字、集成状态、高级折叠）及按状态派生的操作按钮可见性。
/// </summary>
public partial class AiClientRowModel : ObservableObject
{
    private readonly AiClientKind _kind;
    private readonly string _displayName;

    /// <summary>CLI 可用；未收到探测结果时为 false。</summary>
    [ObservableProperty] private bool _cliAvailable;

    /// <summary>
    /// Changing this recomputes ShowIntegrate, ShowRepair and ShowRemove together, since each one
    /// reads it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowIntegrate))]
    [NotifyPropertyChangedFor(nameof(ShowRepair))]
    [NotifyPropertyChangedFor(nameof(ShowRemove))]
    private AiClientIntegrationStatus _integrationStatus;

    /// <summary>
    /// Starts false, which keeps every action button hidden until ApplyStatus runs once.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowIntegrate))]
    [NotifyPropertyChangedFor(nameof(ShowRepair))]
    [NotifyPropertyChangedFor(nameof(ShowRemove))]
    private bool _detected;

    /// <summary>高级详细区是否展开，手动切换。</summary>
    [ObservableProperty] private bool _advancedExpanded;

    /// <summary>正在验证（探测 CLI）。</summary>
    [ObservableProperty] private bool _isDetecting;

    /// <summary>全用户（全局）规则状态文案。</summary>
    [ObservableProperty] private string _globalRuleStatusText = "AI_Rule_NotWritten";

    [RelayCommand] private void ToggleAdvanced() => AdvancedExpanded = !AdvancedExpanded;

    public AiClientKind Kind => _kind;
    public string DisplayName => _displayName;
    public bool SupportsRule => AiRuleWriter.SupportsRule(_kind);
    public bool SupportsGlobalRule => AiRuleWriter.SupportsGlobalRule(_kind);
    public bool ShowRuleStatus => SupportsRule;
    public bool ShowGlobalRuleStatus => SupportsGlobalRule;
    /// <summary>规则状态文案。</summary>
    public string RuleStatusText => "AI_Rule_NotWritten";

    // ---- 行显示条件（按状态派生）----
    // 一键集成：ClientNotFound / NotConfigured
    public bool ShowIntegrate => Detected && IntegrationStatus is AiClientIntegrationStatus.NotConfigured or AiClientIntegrationStatus.ClientNotFound;
    // 修复：IntegratedStale
    public bool ShowRepair => Detected && IntegrationStatus == AiClientIntegrationStatus.IntegratedStale;
    // 移除：IntegratedOurs / IntegratedStale
    public bool ShowRemove => Detected && IntegrationStatus is AiClientIntegrationStatus.IntegratedOurs or AiClientIntegrationStatus.IntegratedStale;

    /// <summary>
    /// Kind and display name are fixed here; only the status fields change afterwards.
    /// </summary>
    public AiClientRowModel(AiClientKind kind, string displayName)
    {
        _kind = kind;
        _displayName = displayName;
    }

    /// <summary>由探测结果回填本行（不做探测）。</summary>
    public void ApplyStatus(AiClientStatus status)
    {
        CliAvailable = status.CliAvailable;
        IntegrationStatus = status.Status;
        // Set after the status fields, so once the row shows buttons they reflect this result. For
        // example, IntegratedStale yields ShowRepair and ShowRemove true and ShowIntegrate false.
        Detected = true;
    }
}
