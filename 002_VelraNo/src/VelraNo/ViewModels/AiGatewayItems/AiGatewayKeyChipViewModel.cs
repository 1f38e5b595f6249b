/*
 * Models a selectable key chip whose Toggle command, generated by the toolkit as ToggleCommand,
 * flips IsSelected and then tells the owner through the SelectionChanged callback.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayKeyChipViewModel : ObservableObject
{
    private readonly string _id;
    private readonly string _label;

    [ObservableProperty]
    private bool _isSelected;

    public string Id => _id;
    public string Label => _label;
    public Action? SelectionChanged { get; set; }

    public AiGatewayKeyChipViewModel(string id, string label)
    {
        _id = id;
        _label = label;
    }

    [RelayCommand]
    private void Toggle()
    {
        IsSelected = !IsSelected;
        // Only Toggle calls this, after the flip, so a handler sees the new state; setting
        // IsSelected directly raises PropertyChanged but not SelectionChanged.
        SelectionChanged?.Invoke();
    }
}
