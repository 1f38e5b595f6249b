/*
 * Loads route plans together with channel, token and allowance snapshots, shows them as item view
 * models, and runs an editor dialog for creating or editing a plan, plus commands to delete a plan
 * or detach a target token. Editor state lives in observable properties and in the EditorChannels
 * and EditorTargets collections. Property change handlers and option callbacks lead into
 * RefreshEditorOrder, which keeps the preview, the role labels and CanSaveEditor in step. Saving
 * validates locally, refreshes the write gate and captures a lease, then creates or updates the
 * plan and reloads. The internal override delegates, when set, replace client calls and
 * confirmation dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// ai-gateway-06 的 ViewModel：Route Plan 的创建/编辑/删除、
/// 渠道多选 + Fixed/Failover/Balanced 三模式的保存、目标 Token 的挂载与解绑。
/// 服务端不拥有 Plan 创建语义（design.md §3.2）：用户只能经由本页的组件面
/// 创建/更新/删除。
///
/// 渠道选择只保存选中项的集合，展示层从
/// <see cref="AiGatewayAdminClient.GetChannelsAsync" /> 的渠道快照派生。
/// 目标 Token 同样取自 <see cref="AiGatewayAdminClient.GetKeysAsync" />，
/// 在编辑弹窗里多选。
/// </summary>
public partial class AiGatewayRoutePlansViewModel : ViewModelBase
{
    /// <summary>本页自己的 DialogService，用于删除与解绑确认。</summary>
    private readonly DialogService _dialogService = new();

    /// <summary>渠道快照；编辑器渠道选项与名称解析要用。</summary>
    private List<AiChannel> _channels = new();

    /// <summary>Token 快照；目标选项与名称解析要用。</summary>
    private List<TokenInfo> _keys = new();

    /// <summary>
    /// 额度展示来自同一状态来源：/allowances（ai-gateway-06 差异2）；
    /// 拉取失败按无额度快照处理，不阻塞页面。
    /// </summary>
    private List<AiAllowance> _allowances = new();

    /// <summary>
    /// ApplyPlans re-finds this item by Id after each rebuild. The edit and delete commands fall
    /// back to it when they get no parameter.
    /// </summary>
    [ObservableProperty]
    private AiGatewayRoutePlanItemViewModel? _selectedPlan;

    /// <summary>
    /// Re-entry guard for RefreshAsync. A refresh requested while one is running returns at once
    /// without reloading.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isEditorOpen;

    /// <summary>
    /// Null or whitespace means the editor is creating a new plan. Its change handler raises
    /// IsEditing and EditorTitle.
    /// </summary>
    [ObservableProperty]
    private string? _editingPlanId;

    [ObservableProperty]
    private string _editorName = string.Empty;

    [ObservableProperty]
    private string _editorDescription = string.Empty;

    /// <summary>
    /// Holds one of the three mode constants. The ModeFixed, ModeFailover and ModeBalanced
    /// properties project it onto radio buttons.
    /// </summary>
    [ObservableProperty]
    private string _editorMode = AiGatewayRoutePlanModes.Fixed;

    /// <summary>
    /// Kept as raw text so that invalid input can sit in the box. It is parsed only through
    /// TryParseEditorThreshold.
    /// </summary>
    [ObservableProperty]
    private string _editorThreshold = AiGatewayRoutePlanModes.DefaultLowAllowanceThreshold;

    /// <summary>
    /// While true, CanSaveEditor is false, so a second save cannot start.
    /// </summary>
    [ObservableProperty]
    private bool _isSaving;

    /// <summary>解绑请求的替换入口；为空时直接调用管理客户端。</summary>
    internal Func<string, string, Task<AiGatewayRoutePlan>>? DetachTargetOverride { get; set; }

    /// <summary>解绑确认的替换入口；为空时走本页弹窗。</summary>
    internal Func<AiGatewayRoutePlanTargetLink, Task<bool?>>? DetachConfirmOverride { get; set; }

    /// <summary>创建请求的替换入口；为空时直接调用管理客户端。</summary>
    internal Func<SaveAiGatewayRoutePlanRequest, Task<AiGatewayRoutePlan>>? CreateRoutePlanOverride { get; set; }

    /// <summary>更新请求的替换入口；为空时直接调用管理客户端。</summary>
    internal Func<string, SaveAiGatewayRoutePlanRequest, Task<AiGatewayRoutePlan>>? UpdateRoutePlanOverride { get; set; }

    /// <summary>写闸门提示所用的视图工厂。</summary>
    internal Func<bool, UserControl>? GatePromptViewFactory { get; set; }

    /// <summary>
    /// Checks a captured lease with EvaluateLease. When it is blocked, it shows the gate prompt
    /// text in ErrorMessage, sends the prompt with the optional view factory, and returns false.
    /// </summary>
    private bool IsEditorWriteLeaseCurrent(AiGatewayWriteGate.Lease lease)
    {
        var reason = AiGatewayWriteGate.EvaluateLease(lease, false, false, false);
        if (reason == AiGatewayWriteBlockReason.None)
        {
            return true;
        }
        ErrorMessage = AiGatewayGatePrompt.Text(reason);
        AiGatewayGatePrompt.Send(reason, this, GatePromptViewFactory);
        return false;
    }

    /// <summary>
    /// Same pattern as the lease check, but uses EvaluateExpansion. Both editor-opening commands
    /// are gated by it.
    /// </summary>
    private bool CanOpenEditor()
    {
        var reason = AiGatewayWriteGate.EvaluateExpansion(false, true, false);
        if (reason == AiGatewayWriteBlockReason.None)
        {
            return true;
        }
        ErrorMessage = AiGatewayGatePrompt.Text(reason);
        AiGatewayGatePrompt.Send(reason, this, GatePromptViewFactory);
        return false;
    }

    /// <summary>
    /// Rebuilt wholesale by ApplyPlans, never patched in place.
    /// </summary>
    public ObservableCollection<AiGatewayRoutePlanItemViewModel> Plans { get; } = new();

    /// <summary>
    /// Order matters here: the selected options, read top to bottom, become the saved ChannelIds
    /// order. MoveChannel reorders this collection directly.
    /// </summary>
    public ObservableCollection<AiGatewayRoutePlanChannelOption> EditorChannels { get; } = new();

    public ObservableCollection<AiGatewayRoutePlanTargetOption> EditorTargets { get; } = new();

    /// <summary>
    /// 创建/编辑弹窗的渠道链预览（design.md §3.4）：
    /// 每个选中的目标 Token 一行，列出模式与选中渠道的顺序。
    /// </summary>
    public ObservableCollection<string> EditorPreviewRows { get; } = new();

    /// <summary>
    /// Nothing re-raises this from collection events, so ApplyPlans raises it explicitly.
    /// </summary>
    public bool HasPlans => Plans.Count > 0;

    public bool IsEditing => !string.IsNullOrWhiteSpace(EditingPlanId);

    public string EditorTitle =>
        LanguageManager.GetTranslatedText(IsEditing ? "编辑路由策略" : "新建路由策略");

    /// <summary>当前模式的角色与用途说明（design.md §3.4）。</summary>
    public string EditorModeHint => LanguageManager.GetTranslatedText(
        "模式：" + EditorMode + "。");

    /// <summary>
    /// 创建/编辑弹窗最终生成的渠道链预览（design.md §3.4）：
    /// 保存入参里的表单状态（渠道与模式），不反读服务端；
    /// 模式切换经 OnEditorModeChanged 刷新，打开弹窗也会刷新一次。
    /// </summary>
    public string EditorPreview
    {
        // Recomputed on every read and never cached, so callers must raise PropertyChanged for it
        // after changes. Example: Failover mode, selected channels A then B, and 3 selected
        // targets give the mode label, "A → B" and 3.
        get
        {
            var names = EditorChannels
                .Where(c => c.IsSelected)
                .Select(c => c.Name)
                .ToList();
            var targetCount = EditorTargets.Count(t => t.IsSelected);
            return string.Format(
                CultureInfo.CurrentCulture,
                LanguageManager.GetTranslatedText("{0}；保存后将生成渠道链：{1}；已选择 {2} 个目标 Token。"),
                LanguageManager.GetTranslatedText("模式：" + EditorMode),
                string.Join(" → ", names),
                targetCount);
        }
    }

    /// <summary>
    /// 阈值必须为空或有限的 [0, 1) 小数；Fixed 恰好选 1 个渠道，
    /// 其余模式至少 2 个，且至少选 1 个目标。
    /// </summary>
    public bool CanSaveEditor
    {
        // Mirrors the checks in BuildSaveRequest. Example: Balanced with one channel gives false,
        // and Fixed with two channels also gives false.
        get
        {
            if (string.IsNullOrWhiteSpace(EditorName) || IsSaving)
            {
                return false;
            }
            // The threshold is checked in every mode, so an invalid threshold blocks saving even
            // in Fixed mode, where it is never sent.
            if (!TryParseEditorThreshold(EditorThreshold, out _))
            {
                return false;
            }
            var selectedCount = EditorChannels.Count(c => c.IsSelected);
            var countOk = EditorMode == AiGatewayRoutePlanModes.Fixed ? selectedCount == 1 : selectedCount >= 2;
            return countOk && EditorTargets.Any(t => t.IsSelected);
        }
    }

    /// <summary>
    /// 解析阈值输入：空白=未填；否则须能解析为有限的 [0, 1) 小数。
    /// 无法解析或为空白时 value 为 null。
    /// </summary>
    internal static bool TryParseEditorThreshold(string? text, out double? value)
    {
        // Both failure and blank input leave value null; only the return value tells them apart.
        value = null;
        // 空白表示未填阈值（服务端缺省规则）。
        if (string.IsNullOrWhiteSpace(text))
        {
            return true;
        }
        // Uses InvariantCulture with NumberStyles.Float. "0.25" gives 0.25 and "1e-3" gives 0.001.
        // "1" fails because the upper bound is exclusive, "0,2" fails because thousands separators
        // aren't allowed, and "NaN" parses but fails IsFinite.
        if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
            || !double.IsFinite(parsed) || parsed < 0 || parsed >= 1)
        {
            return false;
        }
        value = parsed;
        return true;
    }

    /// <summary>模式单选绑定：可观察属性化，切换模式刷新角色标签与预览（design.md §3.4 固定/故障转移/均衡）。</summary>
    public bool ModeFixed
    {
        // The setter ignores false, so clearing one radio button never clears the mode. Only the
        // newly checked button assigns EditorMode.
        get => EditorMode == AiGatewayRoutePlanModes.Fixed;
        set
        {
            if (value) EditorMode = AiGatewayRoutePlanModes.Fixed;
        }
    }

    public bool ModeFailover
    {
        get => EditorMode == AiGatewayRoutePlanModes.Failover;
        set
        {
            if (value) EditorMode = AiGatewayRoutePlanModes.Failover;
        }
    }

    public bool ModeBalanced
    {
        get => EditorMode == AiGatewayRoutePlanModes.Balanced;
        set
        {
            if (value) EditorMode = AiGatewayRoutePlanModes.Balanced;
        }
    }

    /// <summary>
    /// Starts the refresh without awaiting it. RefreshAsync catches its own exceptions.
    /// </summary>
    public override void OnPageActivated()
    {
        base.OnPageActivated();
        _ = RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        if (IsLoading)
        {
            return;
        }
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // 一并取渠道、Token 与额度快照；额度拉取失败按无额度快照
            // 处理，不阻塞计划列表与增删改。
            var plansTask = AiGatewayAdminClient.GetRoutePlansAsync();
            var channelsTask = AiGatewayAdminClient.GetChannelsAsync();
            var keysTask = AiGatewayAdminClient.GetKeysAsync();
            var allowancesTask = GetAllowancesSafelyAsync();
            // If the plans, channels or keys request fails, WhenAll throws before any assignment,
            // so the snapshot fields and Plans keep their previous contents. The allowances task
            // never faults because its wrapper catches errors.
            await Task.WhenAll(plansTask, channelsTask, keysTask, allowancesTask);
            _channels = channelsTask.Result;
            _keys = keysTask.Result;
            _allowances = allowancesTask.Result;
            // Must run after the snapshots are assigned, because ApplyPlans reads _channels and
            // _keys for name lookups.
            ApplyPlans(plansTask.Result, SelectedPlan?.Id);
        }
        catch (Exception ex)
        {
            ErrorMessage = AiGatewayAdminException.ResolveSubPageMessage(
                ex, LanguageManager.GetTranslatedText("加载路由策略失败。"));
            DebugLog.Log("[AiGatewayPlans] refresh failed: " + ex.GetType().Name);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Turns any failure into an empty list, so later allowance lookups simply find nothing.
    /// </summary>
    private static async Task<List<AiAllowance>> GetAllowancesSafelyAsync()
    {
        try
        {
            return await AiGatewayAdminClient.GetAllowancesAsync();
        }
        catch (Exception ex)
        {
            // 额度快照拉取失败不阻塞计划列表与增删改。
            DebugLog.Log("[AiGatewayPlans] allowances load failed: " + ex.GetType().Name);
            return new List<AiAllowance>();
        }
    }

    /// <summary>
    /// 把一批计划刷成列表并重锚选中项（刷新/解绑后的重建入口）。
    /// 服务端返回的是“数据副本”，所以列表刷新后必须按 Id 找回对应项，
    /// 找不到时选中第一项。
    /// </summary>
    private void ApplyPlans(IEnumerable<AiGatewayRoutePlan> plans, string? selectedId)
    {
        // ToDictionary throws on a duplicate channel or token Id. From RefreshAsync, that reaches
        // the catch block as a load failure.
        var channels = _channels.ToDictionary(
            c => c.Id,
            c => c.Name);
        var keys = _keys.ToDictionary(
            k => k.Id,
            k => k.Name);
        Plans.Clear();
        foreach (var plan in plans)
        {
            Plans.Add(new AiGatewayRoutePlanItemViewModel(plan, channels, keys));
        }
        // A null or unknown selectedId selects the first plan. An empty list leaves SelectedPlan
        // null.
        SelectedPlan = Plans.FirstOrDefault(p => p.Id == selectedId) ?? Plans.FirstOrDefault();
        OnPropertyChanged(nameof(HasPlans));
    }

    [RelayCommand]
    private void OpenNewPlan()
    {
        if (!CanOpenEditor())
        {
            return;
        }
        EditingPlanId = null;
        EditorName = string.Empty;
        EditorDescription = string.Empty;
        // Setting the mode fires OnEditorModeChanged against the old EditorChannels.
        // LoadEditorChannels then rebuilds the options and refreshes again, so the final state is
        // consistent.
        EditorMode = AiGatewayRoutePlanModes.Fixed;
        EditorThreshold = AiGatewayRoutePlanModes.DefaultLowAllowanceThreshold;
        // Null plan means no channel or target starts preselected.
        LoadEditorChannels(null);
        ErrorMessage = null;
        IsEditorOpen = true;
    }

    [RelayCommand]
    private void OpenEditPlan(AiGatewayRoutePlanItemViewModel? item)
    {
        // A null command parameter falls back to the current selection. With neither, nothing
        // happens.
        item ??= SelectedPlan;
        if (item == null)
        {
            return;
        }
        if (!CanOpenEditor())
        {
            return;
        }
        EditingPlanId = item.Id;
        EditorName = item.Model.Name;
        EditorDescription = item.Model.Description;
        EditorMode = item.Model.Mode;
        // A missing threshold shows as "0.1". The format keeps up to 8 decimals and drops trailing
        // zeros, so 0.25 shows as "0.25".
        EditorThreshold = item.Model.LowAllowanceThreshold
            .GetValueOrDefault(0.1)
            .ToString("0.########", CultureInfo.InvariantCulture);
        LoadEditorChannels(item.Model);
        ErrorMessage = null;
        IsEditorOpen = true;
    }

    /// <summary>
    /// 建一份全量渠道选项：已选渠道在前（沿保存的顺序），未选渠道沿渠道快照
    /// 的顺序排在后面（design.md §3.4）；目标侧是按名称排序的 Token 选项，
    /// 已挂载的预选（design.md §3.5）。
    /// </summary>
    private void LoadEditorChannels(AiGatewayRoutePlan? plan)
    {
        // Saved ids come first, then the remaining snapshot ids. Example: saved [c3, c1] and
        // snapshot [c1, c2, c3] give [c3, c1, c2].
        var selectedOrder = plan?.ChannelIds ?? new List<string>();
        var orderedIds = selectedOrder
            .Concat(_channels.Select(c => c.Id)
                .Where(id => !selectedOrder.Contains(id, StringComparer.Ordinal)))
            .ToList();
        var channelById = _channels.ToDictionary(c => c.Id);
        // Keeps allowances that have any value and a channel resource type, then picks one per
        // ResourceId: the lowest Priority. Priorities 2 and 1 yield the one with 1; ties keep the
        // first in list order.
        var allowanceByResource = _allowances
            .Where(a => a.HasAnyValue
                && AiGatewayLedger.ChannelResourceTypes.Contains(a.ResourceType))
            .GroupBy(a => a.ResourceId)
            .ToDictionary(g => g.Key,
                g => g.OrderBy(a => a.Priority).First());

        EditorChannels.Clear();
        foreach (var channelId in orderedIds)
        {
            // Saved ids absent from the channel snapshot get no option. Saving from this editor
            // therefore omits them from ChannelIds.
            if (!channelById.TryGetValue(channelId, out var channel))
            {
                continue;
            }
            // The option receives RefreshEditorOrder and MoveChannel as callbacks, so its
            // selection changes and reorder requests come back through this view model.
            EditorChannels.Add(new AiGatewayRoutePlanChannelOption(
                channel,
                allowanceByResource.GetValueOrDefault(channelId),
                selectedOrder.Contains(channelId, StringComparer.Ordinal),
                RefreshEditorOrder,
                MoveChannel));
        }

        var selectedTargets = plan?.TargetIds ?? new List<string>();
        EditorTargets.Clear();
        // Target options are sorted by name, ignoring case, in the current culture; ids match
        // ordinally.
        foreach (var token in _keys
                     .OrderBy(k => k.Name, StringComparer.CurrentCultureIgnoreCase))
        {
            EditorTargets.Add(new AiGatewayRoutePlanTargetOption(
                token,
                selectedTargets.Contains(token.Id, StringComparer.Ordinal),
                RefreshEditorOrder));
        }

        RefreshEditorOrder();
    }

    /// <summary>
    /// Single refresh point after any selection or order change: it raises the preview, rebuilds
    /// the preview rows and role labels, and re-evaluates CanSaveEditor.
    /// </summary>
    private void RefreshEditorOrder()
    {
        OnPropertyChanged(nameof(EditorPreview));
        RefreshEditorPreview();
        OnPropertyChanged(nameof(CanSaveEditor));
    }

    private void RefreshEditorPreview()
    {
        var modeLabel = LanguageManager.GetTranslatedText("模式：" + EditorMode);
        var names = string.Join(
            " → ",
            EditorChannels.Where(c => c.IsSelected).Select(c => c.Name));
        EditorPreviewRows.Clear();
        foreach (var target in EditorTargets.Where(t => t.IsSelected))
        {
            // One row per selected target, holding the target name, the mode label and the
            // selected channel names joined with arrows.
            EditorPreviewRows.Add($"{target.Name}： {modeLabel}， layers: {names}");
        }
        RefreshChannelRoleText();
    }

    private void RefreshChannelRoleText()
    {
        // Counts selected channels only, so labels skip unselected ones. In Failover with A
        // selected, B unselected and C selected, A gets the primary label and C gets backup 1.
        var ordinal = 0;
        foreach (var channel in EditorChannels)
        {
            if (!channel.IsSelected)
            {
                channel.CanReorder = false;
                channel.RoleText = null;
                continue;
            }
            channel.RoleText = EditorMode switch
            {
                AiGatewayRoutePlanModes.Fixed => null,
                AiGatewayRoutePlanModes.Balanced => null,
                _ => ordinal == 0
                    ? LanguageManager.GetTranslatedText("主渠道")
                    : string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("备选 {0}"), ordinal)
            };
            // 仅 Failover 暴露上下调序控件（分层语义由顺序编码）；
            // 禁用的渠道也不提供调序。
            channel.CanReorder = EditorMode == AiGatewayRoutePlanModes.Failover && channel.Enabled;
            ordinal++;
        }
    }

    [RelayCommand]
    private void MoveChannelUp(AiGatewayRoutePlanChannelOption? option) =>
        MoveChannel(option, -1);

    [RelayCommand]
    private void MoveChannelDown(AiGatewayRoutePlanChannelOption? option) =>
        MoveChannel(option, 1);

    /// <summary>
    /// Finds the neighbour among selected options only, so a move skips unselected channels in
    /// between. Example: [A, B, C] with B unselected; moving C up targets A. It returns false at
    /// either end of the selected list.
    /// </summary>
    private bool MoveChannel(AiGatewayRoutePlanChannelOption? option, int direction)
    {
        if (option == null || !option.IsSelected
            || EditorMode != AiGatewayRoutePlanModes.Failover)
        {
            return false;
        }
        var selected = EditorChannels.Where(c => c.IsSelected).ToList();
        var from = selected.IndexOf(option);
        var to = from + direction;
        if (from < 0 || to < 0 || to >= selected.Count)
        {
            return false;
        }
        return MoveChannel(option, selected[to]);
    }

    /// <summary>
    /// 把一个选中渠道移到另一个选中渠道的位置（Failover 上下箭头与渠道选项复用，design.md §3.4）。
    /// 只在两者都已选中且 Failover 模式下生效，顺带刷新排序/预览。
    /// </summary>
    private bool MoveChannel(AiGatewayRoutePlanChannelOption dragged, AiGatewayRoutePlanChannelOption target)
    {
        if (EditorMode != AiGatewayRoutePlanModes.Failover || ReferenceEquals(dragged, target)
            || !dragged.IsSelected || !target.IsSelected)
        {
            return false;
        }
        // Indexes are taken in the full collection, unselected options included.
        var from = EditorChannels.IndexOf(dragged);
        var to = EditorChannels.IndexOf(target);
        if (from < 0 || to < 0 || from == to)
        {
            return false;
        }
        // Move removes the item and inserts it at the target's index. Moving A onto C in [A, B, C]
        // gives [B, C, A], so a downward move lands after the target and an upward move lands
        // before it.
        EditorChannels.Move(from, to);
        RefreshEditorOrder();
        return true;
    }

    /// <summary>
    /// Only closes the dialog. Fields persist until the next open resets them.
    /// </summary>
    [RelayCommand]
    private void CancelEditor() => IsEditorOpen = false;

    /// <summary>
    /// 组装保存入参：按 design.md §3.4 的渠道数量约束拆成固定入参，
    /// 保存前本地校验，不把必然失败丢给服务端拿 400。
    /// </summary>
    internal SaveAiGatewayRoutePlanRequest? BuildSaveRequest()
    {
        // Taken in EditorChannels order, which is the Failover layer order.
        var channelIds = EditorChannels.Where(c => c.IsSelected).Select(c => c.Id).ToList();
        if ((EditorMode == AiGatewayRoutePlanModes.Fixed && channelIds.Count != 1)
            || (EditorMode != AiGatewayRoutePlanModes.Fixed && channelIds.Count < 2))
        {
            ErrorMessage = LanguageManager.GetTranslatedText("固定模式仅可选择 1 个渠道；故障转移或均衡模式至少需要选择 2 个渠道。");
            return null;
        }
        var targetIds = EditorTargets.Where(t => t.IsSelected).Select(t => t.Id).ToList();
        if (targetIds.Count == 0)
        {
            ErrorMessage = LanguageManager.GetTranslatedText("至少要选择 1 个目标 Token。");
            return null;
        }
        // Returns null without setting ErrorMessage. CanSaveEditor already blocks this case first.
        if (!TryParseEditorThreshold(EditorThreshold, out var threshold))
        {
            return null;
        }
        return new SaveAiGatewayRoutePlanRequest
        {
            Name = EditorName.Trim(),
            Description = EditorDescription.Trim(),
            Mode = EditorMode,
            ChannelIds = channelIds,
            // Fixed 不把阈值发到服务端；
            // Failover/Balanced 的阈值作为 lowAllowanceThreshold 入参保留。
            LowAllowanceThreshold = EditorMode != AiGatewayRoutePlanModes.Fixed
                ? threshold : null,
            TargetIds = targetIds
        };
    }

    [RelayCommand]
    private async Task SaveEditorAsync()
    {
        if (!CanSaveEditor)
        {
            return;
        }
        // 保存前本地校验数量等约束（design.md §3.4），不丢服务端。
        var request = BuildSaveRequest();
        if (request == null)
        {
            return;
        }
        // 先刷新写闸门的运行时事实，再捕获写入租约；租约失效时不发请求。
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        var lease = AiGatewayWriteGate.CaptureLease();
        if (!IsEditorWriteLeaseCurrent(lease))
        {
            return;
        }
        IsSaving = true;
        ErrorMessage = null;
        try
        {
            // Re-evaluated after IsSaving is set. A block here returns through finally, which
            // clears IsSaving again.
            if (!IsEditorWriteLeaseCurrent(lease))
            {
                return;
            }
            AiGatewayRoutePlan saved;
            if (IsEditing)
            {
                // The client call receives the captured lease; the override delegates do not.
                var update = UpdateRoutePlanOverride
                    ?? ((id, body) => AiGatewayAdminClient.UpdateRoutePlanAsync(id, body, lease));
                // IsEditing has just confirmed that EditingPlanId is non-blank.
                saved = await update(EditingPlanId!, request);
            }
            else
            {
                var create = CreateRoutePlanOverride
                    ?? (body => AiGatewayAdminClient.CreateRoutePlanAsync(body, lease));
                saved = await create(request);
            }
            // The editor closes only after a successful call. On an exception it stays open with
            // the message.
            IsEditorOpen = false;
            await RefreshAsync();
            // Reselects the saved plan by Id, or keeps the current selection if the reload skipped
            // it or did not return it.
            SelectedPlan = Plans.FirstOrDefault(p => p.Id == saved.Id) ?? SelectedPlan;
        }
        catch (Exception ex)
        {
            ErrorMessage = AiGatewayAdminException.ResolveSubPageMessage(
                ex, LanguageManager.GetTranslatedText("加载路由策略失败。"));
            DebugLog.Log("[AiGatewayPlans] save failed: " + ex.GetType().Name);
        }
        finally
        {
            IsSaving = false;
        }
    }

    [RelayCommand]
    private async Task DeletePlanAsync(AiGatewayRoutePlanItemViewModel? item)
    {
        item ??= SelectedPlan;
        if (item == null)
        {
            return;
        }
        // Only an explicit true proceeds; false and null both cancel.
        var confirmed = await _dialogService.ShowConfirmation(
            item.Name,
            LanguageManager.GetTranslatedText("确定删除此路由策略？已挂载的目标 Token 路由会落回服务端的缺省规则。"),
            LanguageManager.GetTranslatedText("删除策略"),
            true,
            null,
            null);
        if (confirmed != true)
        {
            return;
        }
        try
        {
            await AiGatewayAdminClient.DeleteRoutePlanAsync(item.Id);
            // Reloads the whole list, so the deleted plan and the selection are resolved against
            // server data.
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = AiGatewayAdminException.ResolveSubPageMessage(
                ex, LanguageManager.GetTranslatedText("加载路由策略失败。"));
            DebugLog.Log("[AiGatewayPlans] delete failed: " + ex.GetType().Name);
        }
    }

    [RelayCommand]
    private async Task DetachTargetAsync(AiGatewayRoutePlanTargetLink? target)
    {
        if (target == null)
        {
            return;
        }
        // 确认逻辑可由替换入口提供，缺省走本页弹窗（design.md §3.3）。
        var confirm = DetachConfirmOverride;
        var confirmed = confirm != null
            ? await confirm(target)
            : await _dialogService.ShowConfirmation(
                target.Name,
                LanguageManager.GetTranslatedText("确定解除此目标 Token 的路由绑定？若该 Token 仍存在，将落回 Sequential 缺省规则。"),
                LanguageManager.GetTranslatedText("解除绑定"),
                false,
                null,
                null);
        if (confirmed != true)
        {
            return;
        }
        try
        {
            Func<string, string, Task<AiGatewayRoutePlan>> detach =
                DetachTargetOverride ?? AiGatewayAdminClient.DetachRoutePlanTargetAsync;
            var updated = await detach(target.PlanId, target.TargetId);
            // Avoids a full reload: it swaps the returned plan into the current models by Id and
            // rebuilds the list, using the cached channel and token snapshots for names.
            var planId = SelectedPlan?.Id;
            var plans = Plans.Select(p => p.Id == updated.Id ? updated : p.Model).ToList();
            ApplyPlans(plans, planId);
        }
        catch (Exception ex)
        {
            ErrorMessage = AiGatewayAdminException.ResolveSubPageMessage(
                ex, LanguageManager.GetTranslatedText("加载路由策略失败。"));
            DebugLog.Log("[AiGatewayPlans] detach failed: " + ex.GetType().Name);
        }
    }

    /// <summary>
    /// IsEditing and EditorTitle derive from EditingPlanId and have no change events of their own.
    /// </summary>
    partial void OnEditingPlanIdChanged(string? value)
    {
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(EditorTitle));
    }

    /// <summary>
    /// Name emptiness is one of the save conditions, so the command state is re-evaluated here.
    /// </summary>
    partial void OnEditorNameChanged(string value)
    {
        OnPropertyChanged(nameof(CanSaveEditor));
    }

    /// <summary>
    /// Raises every property derived from the mode, then rebuilds the rows and role labels, because
    /// Failover ordering and labels depend on it.
    /// </summary>
    partial void OnEditorModeChanged(string value)
    {
        OnPropertyChanged(nameof(ModeFixed));
        OnPropertyChanged(nameof(ModeFailover));
        OnPropertyChanged(nameof(ModeBalanced));
        OnPropertyChanged(nameof(EditorModeHint));
        OnPropertyChanged(nameof(EditorPreview));
        RefreshEditorPreview();
        OnPropertyChanged(nameof(CanSaveEditor));
    }

    /// <summary>
    /// Each edit to the threshold text re-runs the parse check through CanSaveEditor.
    /// </summary>
    partial void OnEditorThresholdChanged(string value)
    {
        OnPropertyChanged(nameof(CanSaveEditor));
    }

    /// <summary>
    /// Re-enables or disables saving as a save starts and ends.
    /// </summary>
    partial void OnIsSavingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanSaveEditor));
    }
}
