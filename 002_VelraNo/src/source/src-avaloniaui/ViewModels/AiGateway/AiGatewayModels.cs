/*
 * Builds the display models for the AI gateway routing editor and its plan list. Populate rebuilds
 * a row collection from a routing policy draft and sets each ranked row's role label and reorder
 * flags from the draft's mode. Plan items turn channel and target ids into display names, fall
 * back to a shortened id, and work out their summaries once when built. Channel options hold fixed
 * channel facts plus selection, reorder and role state. The owner supplies the toggle, move and
 * selection callbacks, so rows send user actions back to it instead of changing any list
 * themselves.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public static class AiGatewayRouteEditorProjection
{
    public static void Populate(
        AiGatewayRoutingPolicyDraft draft,
        ObservableCollection<AiGatewayRouteChannelRowViewModel> target,
        Action<AiGatewayRouteChannelRowViewModel> toggle,
        Action<AiGatewayRouteChannelRowViewModel, int> move)
    {
        // Clearing first means a repeated call replaces the rows instead of appending to them.
        target.Clear();
        foreach (var state in draft.ChannelStates)
        {
            var row = new AiGatewayRouteChannelRowViewModel(state, toggle, move);
            row.IsFixedMode = draft.Mode == "fixed";
            // Only states with a PolicyRank get an order rank, role text and order flags; unranked
            // rows keep their defaults apart from IsFixedMode.
            if (state.PolicyRank is { } rank)
            {
                row.OrderRank = rank;
                // Fixed and fallback modes show no role label; any other mode gives rank 0 the
                // primary label and formats the backup text with the rank, so rank 2 shows the
                // backup text with 2.
                row.RoleText = draft.Mode switch
                {
                    "fixed" => null,
                    "fallback" => null,
                    _ => rank == 0 ? Text("ai.routing.role.primary") : string.Format(CultureInfo.CurrentCulture, Text("ai.routing.role.backup"), rank)
                };
                row.ShowOrderControls = draft.Mode == "ordered";
                row.CanMoveUp = draft.Mode == "ordered" && rank > 0;
                // The last ordered position is OrderedChannelIds.Count - 1, so with three ordered
                // ids, rank 2 cannot move down.
                row.CanMoveDown = draft.Mode == "ordered" && rank < draft.OrderedChannelIds.Count - 1;
            }
            target.Add(row);
        }
    }

    private static string Text(string key) => LanguageManager.GetTranslatedText(key);
}

public sealed class AiGatewayRoutePlanItemViewModel
{
    public AiGatewayRoutePlanItemViewModel(
        AiGatewayRoutePlan model,
        IReadOnlyDictionary<string, string> channelNames,
        IReadOnlyDictionary<string, string> targetNames)
    {
        Model = model;
        // An id missing from the lookup still shows, as its shortened form.
        ChannelNames = model.ChannelIds.Select(id => channelNames.GetValueOrDefault(id, Short(id))).ToList();
        TargetRows = model.TargetIds.Select(id => new AiGatewayRoutePlanTargetLink(model.Id, id, targetNames.GetValueOrDefault(id, Short(id)))).ToList();
        ChannelSummary = string.Join(", ", ChannelNames);
        // The summary carries only the number of targets, not their names.
        TargetSummary = string.Format(CultureInfo.CurrentCulture, LanguageManager.GetTranslatedText("ai.routing.policy.targets_count"), TargetRows.Count);
    }

    public AiGatewayRoutePlan Model { get; }
    public string Id => Model.Id;
    public string Name => Model.Name;
    public string Description => Model.Description;
    /// <summary>
    /// The raw mode string is appended to the key, so each mode needs a matching translation entry.
    /// </summary>
    public string ModeDisplay => LanguageManager.GetTranslatedText("ai.routing.plan.mode." + Model.Mode);
    public string ChannelSummary { get; }
    public string TargetSummary { get; }
    public IReadOnlyList<string> ChannelNames { get; }
    public IReadOnlyList<AiGatewayRoutePlanTargetLink> TargetRows { get; }

    /// <summary>
    /// Ids longer than 12 characters become their first 8 characters plus an ellipsis; an id of
    /// exactly 12 characters stays whole.
    /// </summary>
    private static string Short(string id) => id.Length > 12 ? id[..8] + "…" : id;
}

public sealed record AiGatewayRoutePlanTargetLink(string PlanId, string TargetId, string Name);

public partial class AiGatewayRoutePlanChannelOption(
    string id,
    string name,
    string providerIconName,
    string statusText,
    IBrush statusTextBrush,
    bool isAvailable,
    bool hasAllowance,
    double allowancePercent,
    string? allowanceText,
    string? resetText,
    bool selected,
    Action notifySelectionChanged,
    Func<AiGatewayRoutePlanChannelOption, AiGatewayRoutePlanChannelOption, bool>? move) : ObservableObject, IAiGatewayReorderableRouteRow
{
    public string Id { get; } = id;
    public string Name { get; } = name;
    public string ProviderIconName { get; } = providerIconName;
    public string StatusText { get; } = statusText;
    public IBrush StatusTextBrush { get; } = statusTextBrush;
    public bool Enabled { get; } = isAvailable;
    public bool HasAllowance { get; } = hasAllowance;
    public double AllowancePercent { get; } = allowancePercent;
    public string? AllowanceText { get; } = allowanceText;
    public string? ResetText { get; } = resetText;

    [ObservableProperty]
    private bool isSelected = selected;

    [ObservableProperty]
    private bool canReorder;

    [ObservableProperty]
    private string? roleText;

    /// <summary>
    /// A drop succeeds only when both rows allow reordering, they are different rows, and the move
    /// callback returns true; a null callback gives false.
    /// </summary>
    public bool TryMoveTo(object? target) => CanReorder && target is AiGatewayRoutePlanChannelOption row && row.CanReorder && !ReferenceEquals(row, this) && move?.Invoke(this, row) == true;
    /// <summary>
    /// Every change to IsSelected, whether from the UI or from code, notifies the owner.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => notifySelectionChanged();
}
