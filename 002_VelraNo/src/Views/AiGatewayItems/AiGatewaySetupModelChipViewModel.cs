/*
 * A chip for one model name. SelectCommand passes the name to the owner's apply callback. The chip
 * never changes IsSelected itself; the owner sets it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewaySetupModelChipViewModel : ObservableObject
{
    private readonly string _model;
    [ObservableProperty]
    private bool _isSelected;
    private readonly Action<string> _apply;

    public string Model => _model;
    public string Label => Model;
    public AiGatewaySetupModelChipViewModel(string model, Action<string> apply)
    {
        this._model = model;
        this._apply = apply;
    }

    [RelayCommand]
    private void Select()
    {
        _apply(Model);
    }
}
