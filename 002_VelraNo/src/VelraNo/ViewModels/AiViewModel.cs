/*
 * Represents one Ollama model version (a name plus a parameter tag) in the UI and runs its
 * download, cancellation and removal. A download fetches the manifest through
 * OllamaRegistryClient, builds one layer download model for the config and one for each layer, and
 * runs them all at once under a shared cancellation token source. Only a run that finishes without
 * cancellation sets Installed and saves that status to the database row matching Id. Uninstall
 * reads the same manifest and removes each blob. The token source exists only while
 * StartDownloadModelAsync runs, so CancelDownload relies on a download being in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySqlConnector;
using Npgsql;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.Views;

using VelraNo.Controls;
using static System.Net.Mime.MediaTypeNames;
using Avalonia.Layout;
using System.Data.Common;
using System.ComponentModel;
using System.Text.Json;
using Avalonia.Platform;
using Microsoft.Data.Sqlite;

namespace VelraNo.Models;

public partial class OllamaModelVersionModel : ObservableObject
{
    public static string registryBlobUrl = ollamaRegistryBaseUrl + "/[MODEL]/blobs/";
    
    public static string ollamaModelsPath = AiViewModel.GetOllamaModesFolder();
    
    public string ModelName { get; }
    
    public string ModelParameter { get; }
    
    public long ModelSize { get; }
    
    public string ModelSizeStr { get; }
    
    public int Id { get; }
    
    /// <summary>
    /// Joins name and tag, e.g. "llama3" and "8b" give "llama3:8b", the same form used in every
    /// status message.
    /// </summary>
    public string DisplayName => $"{ModelName}:{ModelParameter}";
    
    [ObservableProperty] private string _source = string.Empty;
    
    [ObservableProperty] private bool _isActive;

    [ObservableProperty] private bool _installed;
    
    [ObservableProperty] private string _statusText = string.Empty;
    
    [ObservableProperty] private string _progress = string.Empty;
    
    [ObservableProperty] private bool _isDownloading;
    
    [ObservableProperty] private bool _isDownloadProgressChanged;
    
    [ObservableProperty] private ObservableCollection<OllamaModelLayerDownloadModel>? _downloadLayers;
    
    private CancellationTokenSource? _downloadCancellationTokenSource;
    
    public OllamaModelVersionModel(string modelName, string modelParameter, long modelSize, bool installed, int id)
    {
        ModelName = modelName;
        ModelParameter = modelParameter;
        ModelSize = modelSize;
        // The readable size is formatted once here, so it stays fixed for the object's lifetime.
        ModelSizeStr = FileHelper.FormatBytes(modelSize);
        Installed = installed;
        Id = id;
    }

    private bool _installButtonVisible = true;
    /// <summary>
    /// Recomputed from Installed on every read; the generated Installed notification does not
    /// mention this property, so code that changes Installed raises OnPropertyChanged for both
    /// button properties itself.
    /// </summary>
    public bool IsInstallButtonVisible => _installButtonVisible = !Installed;

    private bool _uninstallButtonVisible = false;
    public bool IsUninstallButtonVisible => _uninstallButtonVisible = Installed;
    
    [RelayCommand]
    public void CancelDownload()
    {
        GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.download.cancel.starting", "Starting to cancel the downloading of model {0}:{1}"), ModelName, ModelParameter));

        // DownloadLayers holds only the model layers, not the config blob, so this loop stops
        // layer downloads while the config download is stopped through the token below.
        foreach (var layer in DownloadLayers!)
        {
            layer.CancelDownload();
        }
        
        // The same token was passed to every StartDownload call, including the config's, so this
        // reaches all running tasks.
        _downloadCancellationTokenSource!.Cancel();

        IsDownloading = false;
        // Setting Installed false here works together with the IsCancellationRequested check after
        // WhenAll, which keeps a cancelled run from being marked installed.
        Installed = false;
            
        GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.download.cancel.done", "Model {0}:{1} downloaded canceled."), ModelName, ModelParameter));
    }
    
    [RelayCommand]
    public async Task UnInstallModelAsync()
    {
        DebugLog.Log("UnInstalling AI Model");
        GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.uninstall.starting", "Starting to uninstall model {0}:{1}"), ModelName, ModelParameter));

        try
        {
            var client = new OllamaRegistryClient();
            var manifest = await client.GetManifestAsync(ModelName, ModelParameter);
            var downloadTasks = new List<Task>();
            // The config is stored as a blob alongside the layers, so it is removed as well.
            var config = new OllamaModelLayerDownloadModel(ModelName, manifest.config);
            
            downloadTasks.Add(config.RemoveBlob());

            foreach (var layer in manifest.layers)
            {
                var downloadModel = new OllamaModelLayerDownloadModel(ModelName, layer);
                downloadTasks.Add(downloadModel.RemoveBlob());
            }

            // Removals run concurrently; if any one throws, WhenAll rethrows, the catch only logs,
            // and Installed and the database row stay unchanged.
            await Task.WhenAll(downloadTasks);

            Installed = false;
            OnPropertyChanged(nameof(IsInstallButtonVisible));
            OnPropertyChanged(nameof(IsUninstallButtonVisible));
            
            // Mark as Installed false AiModels table row which id is Id
            DatabaseHelper.UpdateAiModelStatus(Id, Installed);
            
            GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.uninstall.done", "Model {0}:{1} uninstalled."), ModelName, ModelParameter));
        }
        catch (Exception ex)
        {
            DebugLog.Log($"UnInstalling failed, {ex.Message}");
        }
    }

    [RelayCommand]
    public async Task StartDownloadModelAsync()
    {
        // A fresh source is created for each run because the finally block disposes it and sets it
        // to null.
        _downloadCancellationTokenSource = new CancellationTokenSource();

        GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.download.starting", "Starting to downloading model {0}:{1}"), ModelName, ModelParameter));
        DebugLog.Log("Downloading AI Model");
        
        try
        {
            var client = new OllamaRegistryClient();
            var manifest = await client.GetManifestAsync(ModelName, ModelParameter);

            // On this early return the finally block still runs, so IsDownloading and the token
            // source are reset.
            if (manifest == null)
            {
                GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.download.cannot_found", "Cannot found model {0}:{1}"), ModelName, ModelParameter));
                
                return;
            }

            // A new collection on each run means the UI lists only the current download's layers.
            DownloadLayers = new ObservableCollection<OllamaModelLayerDownloadModel>();
            
            var downloadTasks = new List<Task>();

            var config = new OllamaModelLayerDownloadModel(ModelName, manifest.config);
            downloadTasks.Add(config.StartDownload(_downloadCancellationTokenSource.Token));

            // Set only after the manifest was found, so a missing model never shows a downloading
            // state.
            IsDownloading = true;
            foreach (var layer in manifest.layers)
            {
                DebugLog.Log($"Layer structure {layer}");
                var downloadModel = new OllamaModelLayerDownloadModel(ModelName, layer);
                DownloadLayers.Add(downloadModel);
                downloadTasks.Add(downloadModel.StartDownload(_downloadCancellationTokenSource.Token));
            }

            // If any task faults, WhenAll rethrows and the catch reports failure instead of
            // marking the model installed.
            await Task.WhenAll(downloadTasks);
            
            // Tasks may finish normally after cancellation, so this check rather than the absence
            // of an exception decides whether the model counts as installed.
            if (!_downloadCancellationTokenSource.IsCancellationRequested)
            {
                IsDownloading = false;
                Installed = true;
                OnPropertyChanged(nameof(IsInstallButtonVisible));
                OnPropertyChanged(nameof(IsUninstallButtonVisible));
                
                // Mark as Installed true AiModels table row which id is Id
                DatabaseHelper.UpdateAiModelStatus(Id, Installed);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Unhandled error occurred:{ex.Message}");
            
            GlobalMessageService.ShowAsync(string.Format(T("ui.ai_model.download.error.failed", "Model {0}:{1} downloaded failed."), ModelName, ModelParameter));
        }
        finally
        {
            // Runs on every path (success, failure, cancellation, early return), so the download
            // state never stays set.
            IsDownloading = false;
            _downloadCancellationTokenSource?.Dispose();
            _downloadCancellationTokenSource = null;
        }
    }

    private static string T(string key, string fallback)
    {
        // A null translation falls back to the English template; for example, with the key
        // missing, a model "llama3" and tag "8b" produce "Starting to downloading model
        // llama3:8b".
        return LanguageManager.GetTranslatedText(key) ?? fallback;
    }
}
