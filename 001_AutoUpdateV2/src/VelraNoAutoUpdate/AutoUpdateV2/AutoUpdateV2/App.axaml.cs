/*
 * Builds the dependency-injection container, creates the main window and installs process-wide
 * exception handlers once Avalonia has finished starting. The static ServiceProvider is assigned
 * before MainWindow is constructed, which matters because the window later resolves its view model
 * from it. Exceptions from the UI dispatcher and from unobserved tasks are logged and swallowed so
 * the updater keeps running. AppDomain-level failures are only logged.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using AutoUpdate.ViewModels;
using AutoUpdate.Views;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Common.AutoUpdate.Helpers;
using Common.AutoUpdate.Services;

namespace AutoUpdate;

public class App : Application
{
    /// <summary>
    /// 服务提供者
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; } = null!;
    
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var collection = new ServiceCollection();
        // One download service is shared for the app's lifetime. Each resolution of
        // MainViewViewModel gets a new instance, and that instance subscribes to the shared
        // service's events.
        collection.AddSingleton<IDownloadService, DownloadService>();
        collection.AddTransient<MainViewViewModel>();
        ServiceProvider = new DefaultServiceProviderFactory().CreateServiceProvider(collection);
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            DisableAvaloniaDataAnnotationValidation();

            desktop.MainWindow = new MainWindow();
        }

        AppDomain.CurrentDomain.UnhandledException += OnTaskSchedulerOnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        Dispatcher.UIThread.UnhandledException += OnUnhandledException;

        base.OnFrameworkInitializationCompleted();
    }

    private void DisableAvaloniaDataAnnotationValidation()
    {
        // 获取并移除所有 DataAnnotationsValidationPlugin 实例
        var dataValidationPluginsToRemove = BindingPlugins.DataValidators
            .OfType<DataAnnotationsValidationPlugin>()
            .ToArray();

        // The matches are copied with ToArray first because removing items from DataValidators
        // while enumerating it would break the enumeration.
        foreach (var plugin in dataValidationPluginsToRemove)
        {
            BindingPlugins.DataValidators.Remove(plugin);
        }
    }
    
    private void OnUnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        LogHelper.Info("OnUnhandledException:" + e.Exception.Message);
        // Marking the exception handled stops the dispatcher from rethrowing it and ending the
        // app.
        e.Handled = true;
    }

    /// <summary>
    /// 任务异常事件
    /// </summary>
    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        LogHelper.Info("OnUnobservedTaskException:" + e.Exception.Message);
        e.SetObserved();
    }

    /// <summary>
    /// 未处理异常事件
    /// </summary>
    private void OnTaskSchedulerOnUnhandledException(object obj, UnhandledExceptionEventArgs args)
    {
        var exception = args.ExceptionObject as Exception;
        LogHelper.Info("OnUnhandlerd:" + (exception?.ToString() ?? args.ExceptionObject?.ToString()));
    }
}
