using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using VelraNo.Data;
using VelraNo.Dialog;
using VelraNo.ApiClient;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Services.Bridge;
using VelraNo.Utils;
using VelraNo.ReferenceMessages;
using VelraNo.ViewModels.Wizard;
using VelraNo.Views.Wizard;
using CommunityToolkit.Mvvm.Messaging;

namespace VelraNo;

/// <summary>
/// The start and the end of the app: single instance, app database, language, shutdown through
/// <see cref="StopAllServicesAndShutdownAsync"/>.
/// </summary>
public partial class App
{
    private readonly DialogService dialogService = new();

    private SingleInstanceManager? _singleInstanceManager;

    private bool _isShuttingDown;

    /// <summary>True for the first instance; a later one has handed its arguments over.</summary>
    private bool StartSingleInstance()
    {
        _singleInstanceManager = new SingleInstanceManager(url => Avalonia.Threading.Dispatcher.UIThread.Post(() => HandleVelraNoProtocolUrl(url)));
        return _singleInstanceManager.Initialize();
    }

    /// <summary>
    /// AppInitializer.InitializeApplication(): folders, the app database on a fresh folder (schema, seed, default
    /// settings, keys) or an existing one brought up to date (migrations), services, rewrite rules; then the language and theme.
    /// </summary>
    internal bool StartAppDatabase()
    {
        try
        {
            AppInitializer.InitializeApplication();

            // the language chosen on the Settings page (global_configs), else the system's
            LanguageManager.LoadLanguage(DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentLanguageKey) is { Length: > 0 } language
                ? language : LanguageManager.GetSystemPreferredSupportedLanguageCode());
            // and its theme
            ViewModels.SettingViewModel.ApplyTheme(DatabaseHelper.GetSettingValueByName(GlobalConfig.CurrentAppTheme));
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log("Initialization failed: " + ex, "App");
            _ = ShowInitializationFailureAndExit(ex);
            return false;
        }
    }

    /// <summary>
    /// The setup wizard of a fresh folder. Its completion step opens the main window and sends CloseWizardWindowMessage:
    /// that window becomes the app's main window, the wizard closes and the session starts.
    /// </summary>
    internal Window StartWizard(IClassicDesktopStyleApplicationLifetime desktop)
    {
        var wizard = new InitializationWizardWindow { DataContext = new InitializationWizardViewModel() };
        WeakReferenceMessenger.Default.Register<CloseWizardWindowMessage>(this, (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            WeakReferenceMessenger.Default.Unregister<CloseWizardWindowMessage>(this);
            desktop.MainWindow = ServiceLocator.MainWindowView;
            HandleShutdownOf(desktop);
            wizard.Close();
            _ = StartSessionAsync(desktop.Args);
        }));
        return wizard;
    }

    /// <summary>Closing the window, the session's end and the tray's Exit all stop the services first.</summary>
    private void HandleShutdownOf(IClassicDesktopStyleApplicationLifetime desktop)
    {
        desktop.MainWindow!.Closing += (_, e) =>
        {
            if (_isShuttingDown) return;
            e.Cancel = true;
            RequestShutdown(desktop);
        };
        desktop.ShutdownRequested += (_, e) =>
        {
            if (_isShuttingDown) return;
            e.Cancel = true;
            RequestShutdown(desktop);
        };
    }

    private void RequestShutdown(IClassicDesktopStyleApplicationLifetime desktop)
    {
        if (_isShuttingDown) return;
        _isShuttingDown = true;
        _ = StopAllServicesAndShutdownAsync(desktop);
    }

    private void TrayExit_Click(object? sender, EventArgs e)
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop) RequestShutdown(desktop);
    }

    /// <summary>
    /// The client keys (they decrypt the sign-in callback), the session stored by the last run (LoginController),
    /// then a velrano:// link the app was started with, then the stored session is checked with the account server.
    /// Without keys sign-in is unavailable; the rest starts.
    /// </summary>
    internal async Task StartSessionAsync(string[]? args)
    {
        StartBridge();
        AppSettings.Instance.Uid = DatabaseHelper.GetUid();
        try
        {
            (AppSettings.Instance.PublicKey, AppSettings.Instance.PrivateKey) = await Task.Run(KeyManager.KeyManager.GetKeys);
        }
        catch (Exception ex)
        {
            DebugLog.Log("No client keys, sign-in is unavailable: " + ex.Message, "App");
        }

        await LoginController.SetTokenFromDbAsync();
        LoginController.SetUserInfoFromDb();
        LoginController.SetSubscriptionInfoFromDb();
        HandleStartupArguments(args);
        await LoginController.ValidateLoginAndSubscription();
    }

    private BridgeServer? _bridge;

    /// <summary>The bridge for the velrano-mcp binary: JSON-RPC on the pipe its status check probes, guarded by a token file.</summary>
    private void StartBridge()
    {
        if (_bridge != null) return;
        _bridge = new BridgeServer(BridgeServer.McpPipeName, BridgeServer.DefaultTokenFilePath, new BridgeDataGateway());
        _bridge.Start();
    }

    /// <summary>A velrano:// link the app was started with (e.g. from the browser's sign-in).</summary>
    private void HandleStartupArguments(string[]? args)
    {
        var url = args?.FirstOrDefault(a => a.StartsWith("velrano://", StringComparison.OrdinalIgnoreCase));
        if (url != null) HandleVelraNoProtocolUrl(url);
    }

    /// <summary>Reads state and token of a "velrano://action?token=value&amp;state=value" link.</summary>
    private static bool TryParseLoginProtocolUrl(string url, out string state, out string token)
    {
        state = token = string.Empty;
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !uri.Scheme.Equals("velrano", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
        state = query["state"] ?? string.Empty;
        token = query["token"] ?? string.Empty;
        return state.Length > 0;
    }

    private static Control BuildButtonTemplate(Button button, INameScope scope) => BuildPresenter(scope);

    private static Control BuildToggleButtonTemplate(ToggleButton button, INameScope scope) => BuildPresenter(scope);

    private static ContentPresenter BuildPresenter(INameScope scope)
    {
        var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
        presenter.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        presenter.Bind(ContentPresenter.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        presenter.Bind(ContentPresenter.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        presenter.Bind(ContentPresenter.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        presenter.RegisterInNameScope(scope);
        return presenter;
    }
}

/// <summary>Resource keys and style classes of the button fallback themes (see App.axaml's ButtonThemeA).</summary>
internal static class ThemeResourceKeys
{
    public const string ButtonFallbackTheme = "ButtonFallbackTheme";
    public const string ButtonBackground = "ButtonThemeABackground";
    public const string ButtonBorderBrush = "ButtonThemeABorderBrush";
    public const string ButtonForeground = "ButtonThemeAForeground";
    public const string ButtonPadding = "ButtonThemeAPadding";
    public const string ButtonBackgroundPointerOver = "ButtonThemeABackgroundStateA";
    public const string ButtonBorderBrushPointerOver = "ButtonThemeABorderBrushStateA";
    public const string ButtonForegroundPointerOver = "ButtonThemeAForegroundStateA";
    public const string ButtonBackgroundPressed = "ButtonThemeABackgroundStateB";
    public const string ButtonBorderBrushPressed = "ButtonThemeABorderBrushStateB";
    public const string ButtonForegroundPressed = "ButtonThemeAForegroundStateB";
    public const string PointerOverClass = ":pointerover";
    public const string PressedClass = ":pressed";
    public const string HiddenContentClass = "stateC";
    public const string ToggleActiveClass = "active";
    public const string ToggleCheckedClass = ":checked";
}
