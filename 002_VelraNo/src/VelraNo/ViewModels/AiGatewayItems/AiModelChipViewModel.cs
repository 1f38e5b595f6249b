/*
 * A selectable model-name chip. Its Toggle command flips IsSelected and then calls the optional
 * SelectionChanged callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiModelChipViewModel : ObservableObject
{
    public AiModelChipViewModel(string name)
    {
        Name = name;
    }

    public string Name { get; }

    [ObservableProperty]
    private bool isSelected;

    public System.Action? SelectionChanged { get; set; }

    [RelayCommand]
    private void Toggle()
    {
        IsSelected = !IsSelected;
        // The callback runs after the flip, so the handler sees the new value.
        SelectionChanged?.Invoke();
    }
}
