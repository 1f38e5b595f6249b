/*
 * Loads the saved Ollama configuration on a thread-pool task and uses it if one exists, otherwise
 * a new default configuration, then asks the refresh service to refresh the models.
 */
using System;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using System.Threading.Tasks;
using VelraNo.Components;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.Platform;
using Avalonia;
using Avalonia.Media.Imaging;
using System.Diagnostics;

namespace VelraNo.ViewModels;

public partial class AiViewModel : ViewModelBase
{
    private async Task LoadConfigOrRegister()
    {
        await Task.Run(() =>
        {
            try
            {
                var defaultConfig = OllamaConfigDataModel.ReadSettings();

                //  已经保存过数据
                if (defaultConfig != null)
                {
                    this.OllamaConfig = defaultConfig;
                }
                else
                {
                    //  fallback
                    this.OllamaConfig = new OllamaConfigDataModel();
                }

                //  刷新模型
                this.RefreshService.RefreshModels();
            }
            catch (Exception ex)
            {
                // Exceptions from both ReadSettings and RefreshModels land here, so a saved config
                // that was already assigned is replaced by a default one when the refresh throws.
                Components.Debug.Debug.WriteLine($"Failed to read default configuration: {ex.Message}");

                //  Fallback
                this.OllamaConfig = new OllamaConfigDataModel();
            }
        });
    }
}
