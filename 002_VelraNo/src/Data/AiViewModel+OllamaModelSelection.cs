/*
 * Handles model selection from the UI. Only an OllamaModelModel parameter is acted on. It becomes
 * the current model and the only one marked active, with the previous model's IsActive flag
 * cleared first.
 */
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using Avalonia.Controls;
using Avalonia.Threading;
using VelraNo.Components;

namespace VelraNo.ViewModels;

public partial class AiViewModel : ViewModelBase
{
    [RelayCommand]
    private void SelectAiModel(object parameter)
    {
        if (parameter is OllamaModelModel modelModel)
        {
            Components.Debug.Debug.WriteLine($"Selected model: {modelModel.ModelName}");

            //  去掉上一个激活状态
            if (this.CurrentAIModel is not null)
                this.CurrentAIModel.IsActive = false;

            this.CurrentAIModel = modelModel;
            this.CurrentAIModel.IsActive = true;

            this.AiModelActive = ! this.AiModelActive;
        }
    }
}
