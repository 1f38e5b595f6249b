/*
 * Lazily builds one process-wide dependency injection container. GetService calls
 * ConfigureServices on first use, and ConfigureServices does nothing once Instance is set.
 * MainWindowView must be assigned before that first call, because the folder picker and clipboard
 * services receive its current value when they are built.
 */
using System;
using Avalonia.Input.Platform;
using VelraNo.Configuration.Services;
using VelraNo.Configuration.Template;
using VelraNo.Data;
using VelraNo.Views;
using Microsoft.Extensions.DependencyInjection;

namespace VelraNo.Services;

public static class ServiceLocator
{
    private static IServiceProvider? _instance;
    private static MainWindowView? _mainWindowView;

    public static IServiceProvider? Instance
    {
        get => _instance;
        set => _instance = value;
    }

    public static MainWindowView? MainWindowView
    {
        get => _mainWindowView;
        set => _mainWindowView = value;
    }

    public static T GetService<T>()
    {
        if (Instance == null)
        {
            ConfigureServices();
        }

        return Instance!.GetRequiredService<T>();
    }

    public static void ConfigureServices()
    {
        if (Instance != null)
        {
            return;
        }

        var serviceCollection = new ServiceCollection();
        // These two services are registered as ready-made instances, so every request returns that
        // same object.
        serviceCollection.AddSingleton<AvaloniaFolderPickerService>(new AvaloniaFolderPickerService(MainWindowView));

        serviceCollection.AddSingleton<ClipboardService>(new ClipboardService(MainWindowView));
        serviceCollection.AddTransient<MainNavMenuData>();

        serviceCollection.AddSingleton<ITemplateEngine, PhpIniTemplateEngine>();
        serviceCollection.AddSingleton<IPhpConfigurationService, PhpConfigurationService>();

        Instance = serviceCollection.BuildServiceProvider();
    }
}
