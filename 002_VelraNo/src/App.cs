/*
 * Sets up the Avalonia application: loads its XAML, adds shared fonts and value converters to the
 * application resources, then builds a dependency-injection container of singleton services and
 * view models and publishes it through the static Services property. Once the container exists,
 * the startup path wires the MainWindowViewModel into two other view models, logs startup details,
 * and resolves the UI language from the saved preference, the system language or a fallback. Any
 * startup failure is logged and then rethrown.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using VelraNo.Converters;
using VelraNo.Services;
using VelraNo.Models;
using VelraNo.ViewModels;
using VelraNo.Controls;
using VelraNo.Properties;
using VelraNo.Views;

namespace VelraNo;

public partial class App : Application
{
    /// <summary>
    /// Base URI passed to each FontFamily built in AddSharedResources.
    /// </summary>
    private static readonly Uri ResourceBaseUri = new Uri("avares://VelraNo/App.axaml");

    /// <summary>
    /// Stays null until OnFrameworkInitializationCompleted assigns it, so reading it earlier gives
    /// null despite the non-nullable type.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    /// <summary>
    /// Second name for Services that returns the same provider.
    /// </summary>
    public static IServiceProvider ServiceProvider => Services;
    public override void Initialize()
    {
        // XAML loads first, so the resource keys assigned below replace any entries with the same
        // keys defined in App.axaml.
        AvaloniaXamlLoader.Load(this);
        AddSharedResources();
    }

    private void AddSharedResources()
    {
        // Each font is stored under a key so views can refer to it as a resource instead of
        // repeating the asset URI.
        Resources["PrimaryFont"] = new FontFamily(ResourceBaseUri, "avares://VelraNo/Assets/Fonts#Primary");
        Resources["SecondaryFont"] = new FontFamily(ResourceBaseUri, "avares://VelraNo/Assets/Fonts#Secondary");
        Resources["TertiaryFont"] = new FontFamily(ResourceBaseUri, "avares://VelraNo/Assets/Fonts#Tertiary");

        // One instance of each converter is stored here and shared by every binding that looks it
        // up by key.
        Resources["BoolToIconTextConverter"] = new BoolToIconTextConverter();
        Resources["IconNameToSvgConverter"] = new IconNameToSvgConverter();
        Resources["StatusToColorConverter"] = new StatusToColorConverter();
        Resources["WebsiteTypeToIconConverter"] = new WebsiteTypeToIconConverter();
        Resources["WebsiteStatusToColorConverter"] = new WebsiteStatusToColorConverter();
        Resources["WebsiteStatusToTitleColorConverter"] = new WebsiteStatusToTitleColorConverter();
        Resources["EnumToIntConverter"] = new EnumToIntConverter();
        Resources["LocalizationConverter"] = new LocalizationConverter();
        Resources["YesNoToBooleanConverter"] = new YesNoToBooleanConverter();
        Resources["OnOffToBooleanConverter"] = new OnOffToBooleanConverter();
        Resources["TrueFalseToBooleanConverter"] = new TrueFalseToBooleanConverter();
        Resources["BooleanToBrushConverter"] = new BooleanToBrushConverter();
        Resources["BooleanNegationConverter"] = new BooleanNegationConverter();
        Resources["BooleanPasswordCharConverter"] = new BooleanPasswordCharConverter();
        Resources["IntToBooleanConverter"] = new IntToBooleanConverter();
        Resources["AiClientStatusToBrushConverter"] = new AiClientStatusToBrushConverter();
        Resources["AiClientStatusToTextConverter"] = new AiClientStatusToTextConverter();
        Resources["McpStateToBrushConverter"] = new McpStateToBrushConverter();
        Resources["IntEqualsConverter"] = new IntEqualsConverter();
        Resources["IntGreaterThanConverter"] = new IntGreaterThanConverter();
        Resources["IntToZeroBoolConverter"] = new IntToZeroBoolConverter();
        Resources["EventTypeToColorConverter"] = new EventTypeToColorConverter();
        Resources["BoolToColorConverter"] = new BoolToColorConverter();
        Resources["DiagnosticLevelToBrushConverter"] = new DiagnosticLevelToBrushConverter();
        Resources["BoolToTextConverter"] = new BoolToTextConverter();
        Resources["MultimodalCountConverter"] = new MultimodalCountConverter();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        try
        {
            // Factories run lazily the first time a type is resolved, not when it is registered.
            // The entries that return an existing static Instance make the container and direct
            // static access share one object.
            var services = new ServiceCollection();
            _ = services.AddSingleton(provider => new ConfigurationService());
            _ = services.AddSingleton(provider => new LogService());
            _ = services.AddSingleton(provider => new DiagnosticService());
            _ = services.AddSingleton(provider => new ServiceManagerService());
            _ = services.AddSingleton(provider => LanguageService.Instance);
            _ = services.AddSingleton(provider => new VersionUpdateService());
            _ = services.AddSingleton(provider => new RpcService());
            _ = services.AddSingleton(provider => new AiToolsService());
            _ = services.AddSingleton(provider => new TrayService());
            _ = services.AddSingleton(provider => new McpService());
            _ = services.AddSingleton(provider => new IntegrationService());
            _ = services.AddSingleton(provider => MultimodalService.Instance);
            _ = services.AddSingleton<ProgressToastService>(provider => UI.ProgressToastService.Instance);
            _ = services.AddSingleton(provider => new MainWindowViewModel());
            _ = services.AddSingleton(provider => new ServiceManagerViewModel());
            _ = services.AddSingleton(provider => new VersionUpdateViewModel());
            _ = services.AddSingleton(provider => new OpenClawViewModel());
            // Registers IHttpClientFactory so services can resolve it from the same container.
            services.AddHttpClient();
            // Services must be assigned before anything below, because LoadLanguagePreference
            // reads the static property rather than a local.
            Services = services.BuildServiceProvider();

            VelraNoStyleManager.Initialize();
            VelraNoStyleManager.ApplyThemeToMainWindow();

            // Both view models receive the same MainWindowViewModel instance, because it is
            // registered as a singleton.
            var versionViewModel = Services.GetRequiredService<VersionUpdateViewModel>();
            versionViewModel.SetMainWindowViewModel(Services.GetRequiredService<MainWindowViewModel>());
            var serviceViewModel = Services.GetRequiredService<ServiceManagerViewModel>();
            serviceViewModel.SetMainWindowViewModel(Services.GetRequiredService<MainWindowViewModel>());

            var languageService = Services.GetRequiredService<LanguageService>();
            var logService = Services.GetRequiredService<LogService>();
            _ = logService.LogInfo("Initializing VelraNo Application");

            LoadLanguagePreference();

            if (Shared.Shared.IsWindows)
            {
            }
            else if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The "as" cast yields null both when no window is set and when the window is of
                // another type, and either case logs the warning.
                var mainWindow = desktop.MainWindow as MainWindow;
                if (mainWindow == null)
                {
                    _ = logService.LogWarning("MainWindow is null, this should not happen in Desktop mode");
                }
            }
            else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView)
            {
                _ = logService.LogInfo("Running in SingleView mode");
            }

            // Reads CurrentLanguage after LoadLanguagePreference has applied a language, so the
            // log shows the language actually in use.
            _ = logService.LogInfo(string.Format(Strings.NewTranslationService, languageService.CurrentLanguage));
        }
        catch (Exception ex)
        {
            // The recovery code has its own try so that a second failure cannot hide the original
            // exception.
            try
            {
                // Replaces Services with an empty provider, so the registered singletons are no
                // longer reachable through it. The LogService created next is a fresh instance
                // outside the container.
                var services = new ServiceCollection();
                Services = services.BuildServiceProvider();
                
                var logService = new LogService();
                _ = logService.LogError(string.Format(Strings.FailedOnFrameworkInit, ex.Message), null);
            }
            catch
            {
                // If even logging fails, the error reaches debug output only on Windows; on other
                // platforms it is dropped before the rethrow.
                if (Shared.Shared.IsWindows)
                    System.Diagnostics.Debug.WriteLine($"Critical error during framework initialization: {ex.Message}");
            }
            
            // A bare throw keeps the original stack trace and lets the startup failure propagate
            // to the caller.
            throw; 
        }
    }

    /// <summary>
    /// Resolves the UI language in this order: the saved preference; the system language if nothing
    /// is saved; and the system language again if the chosen code is not in the available list.
    /// Each substitution is saved back. For example, a saved "xx" missing from the list is replaced
    /// by the system language "en_US", which is then saved and applied. A system language that is
    /// also missing from the list is still saved and used.
    /// </summary>
    private static void LoadLanguagePreference()
    {
        try
        {
            var languageService = Services.GetRequiredService<LanguageService>();
            var logService = Services.GetRequiredService<LogService>();

            var savedLanguage = languageService.LoadLanguagePreference();

            if(string.IsNullOrEmpty(savedLanguage))
            {
                string actualUserLanguage = languageService.GetActualUserSystemLanguage();
                _ = logService.LogInfo(string.Format(Strings.Hi, actualUserLanguage));
               
                savedLanguage = actualUserLanguage;
                languageService.SaveLanguagePreference(actualUserLanguage);
            }

            var availableLanguages = languageService.GetAvailableLanguages();
            // Matching is an exact string comparison on Code, so a code that differs only in case
            // counts as missing.
            var languageExists = availableLanguages.Exists(lang => lang.Code == savedLanguage);
            if (!languageExists)
            {
                string actualUserLanguage = languageService.GetActualUserSystemLanguage();
                _ = logService.LogInfo(string.Format(Strings.Hisss, savedLanguage, actualUserLanguage));

                savedLanguage = actualUserLanguage;
                languageService.SaveLanguagePreference(actualUserLanguage);
            }

            _ = logService.LogInfo(string.Format(Strings.UsingLanguageForUI, savedLanguage));
            languageService.SetLanguage(savedLanguage);

            // The callback lets the language dropdown reflect the chosen language. The
            // null-conditional call skips this when no callback has been registered.
            LanguageDropdownControl.SetLanguageCallback?.Invoke(savedLanguage);
        }
        catch (Exception ex)
        {
            // If Services itself cannot resolve LogService, this throws out of the method into the
            // caller's catch block.
            var logService = Services.GetRequiredService<LogService>();
            _ = logService.LogError(string.Format(Strings.FailedToLoadOrSetLanguagePreference, ex.Message), null);

            try
            {
                // Fallback code that is both persisted and applied. The result of SetLanguage is
                // logged as resourceLoaded so the log shows whether the language's resources
                // loaded.
                var fallbackLanguage = "en_US";
                var languageService = Services.GetRequiredService<LanguageService>();
                languageService.SaveLanguagePreference(fallbackLanguage);
                var resourceLoaded = languageService.SetLanguage(fallbackLanguage);
                
                _ = logService.LogWarning(string.Format(Strings.FallbackToLanguageSetting, fallbackLanguage, resourceLoaded));

                LanguageDropdownControl.SetLanguageCallback?.Invoke(fallbackLanguage);
            }
            catch (Exception fallbackEx)
            {
                // A failed fallback is only logged, and the method then returns normally with no
                // language guaranteed to be set.
                _ = logService.LogError(string.Format(Strings.FailedToSetFallbackLanguage, fallbackEx.Message));
            }
        }
    }
}
