/*
 * Sets up the AI page view model. The constructor takes the shared subscription instance, sets a
 * localized title and an icon, creates the refresh service, and then starts loading the
 * configuration and the version list. One command toggles the Ollama configuration panel. Another
 * refreshes the models and then reloads the version list. Neither command can start again while a
 * run is in progress.
 */
using System;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using Avalonia.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media.Imaging;
using VelraNo.Components;
using VelraNo.Extensions;

namespace VelraNo.ViewModels;

/// <summary>
/// AI 视图模型。
/// </summary>
public partial class AiViewModel : ViewModelBase
{
    [ObservableProperty]
    public bool _configActive;

    [ObservableProperty]
    public bool _isOllamaConfigActive;

    //  icon 名称。
    public string IconName { get; }

    //  页面标题。
    [ObservableProperty]
    public string _pageTitle;

    [ObservableProperty]
    private SubscriptionModel _subscription;

    //  配置数据
    [ObservableProperty]
    private OllamaConfigDataModel _ollamaConfig;

    //  模型刷新管理
    public OllamaModelRefreshService RefreshService { get; }

    /// <summary>
    /// 构造函数。
    /// </summary>
    public AiViewModel()
    {
        var item = SubscriptionModel.Instance;

        Subscription = item;

        PageTitle = "AI".Loc();

        IconName = "ic_fluent_sparkle_regular";

        RefreshService = new OllamaModelRefreshService();

        // 读取配置，确保配置始终存在
        this.LoadConfigOrRegister();

        this.LoadVersionList();
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ConfigToggle()
    {
        this.IsOllamaConfigActive = ! this.IsOllamaConfigActive;
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task RefreshOllamaModels()
    {
        // The version list is reloaded only after RefreshAsync completes. If RefreshAsync throws,
        // the reload is skipped.
        await this.RefreshService.RefreshAsync();

        this.LoadVersionList();
    }
}
