/*
 * Hosts a service's settings page inside a shared frame. The frame has a toolbar whose buttons
 * follow the hosted page's IEditConfigViewModel flags, a computed title, not-installed and
 * disabled hints, and start, stop, restart and save actions. Setting PageTitle drives most of the
 * state: it looks the service up in AppSettings.Instance.AllServices, derives the internal name
 * and category that form the stored config key, and refreshes button visibility. Plain CLR
 * properties notify through this class's own PropertyChanged, while styled properties trigger
 * class handlers registered in the constructor. Service actions run on a worker task and post
 * their UI changes back to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using VelraNo.Utils;
using VelraNo.ViewModels;
using VelraNo.ModelInterfaces;
using VelraNo.Helpers;
using VelraNo.ReferenceMessages;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;

using static VelraNo.Services.AppSettings;

namespace VelraNo.Views;

public partial class EditConfigView : UserControl, INotifyPropertyChanged
{

    /// <summary>
    /// Toolbar button flags, all hidden until ShowButton copies them from the hosted page's view
    /// model. Each of these setters raises PropertyChanged even when the value is unchanged.
    /// </summary>
    private bool _deleteBtnIsVisible = false;
    private bool _addBtnIsVisible = false;
    private bool _startBtnIsVisible = false;
    private bool _stopBtnIsVisible = false;
    private bool _refreshBtnIsVisible = false;
    private bool _resetBtnIsVisible = false;
    private bool _saveBtnIsVisible = false;
    /// <summary>
    /// Starts true, so the start/stop area shows before any service lookup has run.
    /// </summary>
    private bool _isShowStartStop = true;

    private bool _showToolbarWithoutService = false;
    private bool _isStartServiceButtonVisible = false;
    /// <summary>
    /// These text fields start as "about:blank" and keep that value until a title, hint or document
    /// lookup assigns them.
    /// </summary>
    private string _documentUrl = "about:blank";
    private string _showPageTitle = "about:blank";
    private string _notInstalledHint = "about:blank";
    private bool _isShowDisabled = false;
    private string _disabledHint = "about:blank";

    /// <summary>
    /// Set in PageTitleProperty_Changed from the first space-separated word of the title and the
    /// second word (or "default"). Together they form the settings key
    /// "{name}_{category}_config_json".
    /// </summary>
    private string? _InternalServiceName;
    private string? _InternalServiceCategory;
    /// <summary>
    /// The ContentControl currently hosted as BusinessPage. It is kept so its PropertyChanged
    /// subscription can be removed when BusinessPage is replaced.
    /// </summary>
    private ContentControl? _businessPageContentControlCache;

    /// <summary>
    /// Hides AvaloniaObject's own PropertyChanged with the INotifyPropertyChanged event, so
    /// bindings to the plain CLR properties below are notified through it.
    /// </summary>
    public new event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the name only when no argument is given; every caller here passes
    /// the property name explicitly.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public bool DeleteBtnIsVisible
    {
        get { return _deleteBtnIsVisible; }
        set
        {
            _deleteBtnIsVisible = value;
            OnPropertyChanged("DeleteBtnIsVisible");
        }
    }

    public bool AddBtnIsVisible
    {
        get { return _addBtnIsVisible; }
        set
        {
            _addBtnIsVisible = value;
            OnPropertyChanged("AddBtnIsVisible");
        }
    }

    public bool StartBtnIsVisible
    {
        get { return _startBtnIsVisible; }
        set
        {
            _startBtnIsVisible = value;
            OnPropertyChanged("StartBtnIsVisible");
        }
    }

    public bool StopBtnIsVisible
    {
        get { return _stopBtnIsVisible; }
        set
        {
            _stopBtnIsVisible = value;
            OnPropertyChanged("StopBtnIsVisible");
        }
    }

    public bool RefreshBtnIsVisible
    {
        get { return _refreshBtnIsVisible; }
        set
        {
            _refreshBtnIsVisible = value;
            OnPropertyChanged("RefreshBtnIsVisible");
        }
    }

    public bool ResetBtnIsVisible
    {
        get { return _resetBtnIsVisible; }
        set
        {
            _resetBtnIsVisible = value;
            OnPropertyChanged("ResetBtnIsVisible");
        }
    }

    public bool SaveBtnIsVisible
    {
        get { return _saveBtnIsVisible; }
        set
        {
            _saveBtnIsVisible = value;
            OnPropertyChanged("SaveBtnIsVisible");
        }
    }

    /// <summary>
    /// Raw service title, e.g. "foo 8.0". Each change runs PageTitleProperty_Changed, which drives
    /// the lookup, the hints and the internal name and category.
    /// </summary>
    public static readonly StyledProperty<string> PageTitleProperty =
        AvaloniaProperty.Register<EditConfigView, string>(nameof(PageTitle));
    public string PageTitle
    {
        get => GetValue(PageTitleProperty);
        set => SetValue(PageTitleProperty, value);
    }

    /// <summary>
    /// When non-empty, RefreshPageTitle shows this text verbatim instead of deriving a title from
    /// PageTitle.
    /// </summary>
    public static readonly StyledProperty<string> DisplayTitleProperty =
        AvaloniaProperty.Register<EditConfigView, string>(nameof(DisplayTitle));
    public string DisplayTitle
    {
        get => GetValue(DisplayTitleProperty);
        set => SetValue(DisplayTitleProperty, value);
    }

    /// <summary>
    /// The hosted settings content. Its type decides where UpdateButtonVisibilityFromBusinessPage
    /// looks for an IEditConfigViewModel.
    /// </summary>
    public static readonly StyledProperty<object> BusinessPageProperty =
        AvaloniaProperty.Register<EditConfigView, object>(nameof(BusinessPage));
    public object BusinessPage
    {
        get => GetValue(BusinessPageProperty);
        set => SetValue(BusinessPageProperty, value);
    }

    /// <summary>
    /// Object serialized by SaveConfigButton_Click. System.Text.Json serializes an object-typed
    /// value by its runtime type, so the stored JSON carries that model's properties.
    /// </summary>
    public static readonly StyledProperty<object> ConfigModelProperty =
        AvaloniaProperty.Register<EditConfigView, object>(nameof(ConfigModel));
    public object ConfigModel
    {
        get => GetValue(ConfigModelProperty);
        set => SetValue(ConfigModelProperty, value);
    }

    /// <summary>
    /// Registered with default true and not inherited. When false, RefreshPageTitle shows the bare
    /// title, and start/stop is hidden at the next PageTitle change or refresh message.
    /// </summary>
    public static readonly StyledProperty<bool> IsServiceProperty =
        AvaloniaProperty.Register<EditConfigView, bool>(nameof(IsService), true, false);
    public bool IsService
    {
        get => GetValue(IsServiceProperty);
        set => SetValue(IsServiceProperty, value);
    }

    public static readonly StyledProperty<bool> IsNeedVipProperty =
        AvaloniaProperty.Register<EditConfigView, bool>(nameof(IsNeedVip), true, false);
    public bool IsNeedVip
    {
        get => GetValue(IsNeedVipProperty);
        set => SetValue(IsNeedVipProperty, value);
    }

    public static readonly StyledProperty<bool> AllowSaveProperty =
        AvaloniaProperty.Register<EditConfigView, bool>(nameof(AllowSave), true, false);
    public bool AllowSave
    {
        get => GetValue(AllowSaveProperty);
        set => SetValue(AllowSaveProperty, value);
    }

    /// <summary>
    /// Also raises IsShowToolbar, because that property is computed from this value and has no
    /// notification of its own.
    /// </summary>
    public bool IsShowStartStop
    {
        get { return _isShowStartStop; }
        set
        {
            if (_isShowStartStop != value)
            {
                _isShowStartStop = value;
                OnPropertyChanged("IsShowStartStop");
                OnPropertyChanged("IsShowToolbar");
            }
        }
    }

    /// <summary>
    /// Also raises IsShowToolbar, so the toolbar can show even while IsShowStartStop is false.
    /// </summary>
    public bool ShowToolbarWithoutService
    {
        get { return _showToolbarWithoutService; }
        set
        {
            if (_showToolbarWithoutService != value)
            {
                _showToolbarWithoutService = value;
                OnPropertyChanged("ShowToolbarWithoutService");
                OnPropertyChanged("IsShowToolbar");
            }
        }
    }

    /// <summary>
    /// True when either flag is set. It is notified only through the two setters above.
    /// </summary>
    public bool IsShowToolbar => IsShowStartStop || ShowToolbarWithoutService;

    /// <summary>
    /// Copied from the matched service entry on lookup. A successful start or restart hides it, and
    /// a successful stop shows it again.
    /// </summary>
    public bool IsStartServiceButtonVisible
    {
        get { return _isStartServiceButtonVisible; }
        set
        {
            if (_isStartServiceButtonVisible != value)
            {
                _isStartServiceButtonVisible = value;
                OnPropertyChanged("IsStartServiceButtonVisible");
            }
        }
    }

    /// <summary>
    /// Help document address. A PageTitle change replaces it only when GetDocumentUrlFromPageTitle
    /// returns non-null; otherwise the current value is kept.
    /// </summary>
    public string DocumentUrl
    {
        get { return _documentUrl; }
        set
        {
            if (_documentUrl != value)
            {
                _documentUrl = value;
                OnPropertyChanged("DocumentUrl");
            }
        }
    }

    public string ShowPageTitle
    {
        get { return _showPageTitle; }
        set
        {
            if (_showPageTitle != value)
            {
                _showPageTitle = value;
                OnPropertyChanged("ShowPageTitle");
            }
        }
    }

    /// <summary>
    /// Filled only when the matched service is not installed, formatted with PageTitle.
    /// </summary>
    public string NotInstalledHint
    {
        get { return _notInstalledHint; }
        set
        {
            if (_notInstalledHint != value)
            {
                _notInstalledHint = value;
                OnPropertyChanged("NotInstalledHint");
            }
        }
    }

    /// <summary>
    /// True only when a matched service is installed but not enabled.
    /// </summary>
    public bool IsShowDisabled
    {
        get { return _isShowDisabled; }
        set
        {
            if (_isShowDisabled != value)
            {
                _isShowDisabled = value;
                OnPropertyChanged("IsShowDisabled");
            }
        }
    }

    public string DisabledHint
    {
        get { return _disabledHint; }
        set
        {
            if (_disabledHint != value)
            {
                _disabledHint = value;
                OnPropertyChanged("DisabledHint");
            }
        }
    }

    /// <summary>
    /// Bubbling routed event raised after every save click, whether or not the write succeeded, so
    /// ancestors can react without a command binding.
    /// </summary>
    public event EventHandler<RoutedEventArgs> OnConfigSaved
    {
        add => AddHandler(OnConfigSavedEvent, value);
        remove => RemoveHandler(OnConfigSavedEvent, value);
    }

    public static readonly RoutedEvent<RoutedEventArgs> OnConfigSavedEvent =
        RoutedEvent.Register<EditConfigView, RoutedEventArgs>(nameof(OnConfigSaved), RoutingStrategies.Bubble);

    /// <summary>
    /// Host-supplied commands. OnAddCommand, OnSavedCommand, OnStartedCommand and OnStopedCommand
    /// are executed from this code-behind; the bool passed to the last two is whether the action
    /// succeeded.
    /// </summary>
    public static readonly StyledProperty<RelayCommand?> OnDeleteCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand?>(nameof(OnDeleteCommand));

    public RelayCommand? OnDeleteCommand
    {
        get => GetValue(OnDeleteCommandProperty);
        set => SetValue(OnDeleteCommandProperty, value);
    }

    /// <summary>
    /// 启动服务
    /// </summary>
    public static readonly StyledProperty<RelayCommand<bool>?> OnStartedCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand<bool>?>(nameof(OnStartedCommand));

    public RelayCommand<bool>? OnStartedCommand
    {
        get => GetValue(OnStartedCommandProperty);
        set => SetValue(OnStartedCommandProperty, value);
    }

    /// <summary>
    /// 停止服务
    /// </summary>
    public static readonly StyledProperty<RelayCommand<bool>?> OnStopedCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand<bool>?>(nameof(OnStopedCommand));

    public RelayCommand<bool>? OnStopedCommand
    {
        get => GetValue(OnStopedCommandProperty);
        set => SetValue(OnStopedCommandProperty, value);
    }

    /// <summary>
    /// 添加配置项
    /// </summary>
    public static readonly StyledProperty<RelayCommand?> OnAddCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand?>(nameof(OnAddCommand));

    public RelayCommand? OnAddCommand
    {
        get => GetValue(OnAddCommandProperty);
        set => SetValue(OnAddCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand?> OnResetedCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand?>(nameof(OnResetedCommand));

    public RelayCommand? OnResetedCommand
    {
        get => GetValue(OnResetedCommandProperty);
        set => SetValue(OnResetedCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand?> OnSavedCommandProperty =
        AvaloniaProperty.Register<EditConfigView, RelayCommand?>(nameof(OnSavedCommand));

    public RelayCommand? OnSavedCommand
    {
        get => GetValue(OnSavedCommandProperty);
        set => SetValue(OnSavedCommandProperty, value);
    }

    public bool IsInstalled
    {
        get => GetValue(IsInstalledProperty);
        set => SetValue(IsInstalledProperty, value);
    }

    public static readonly StyledProperty<bool> IsInstalledProperty =
        AvaloniaProperty.Register<EditConfigView, bool>(nameof(IsInstalled), true); // Default to true so normal buttons work unless specified

    // 登录引导：控制工具栏是否替换为“请登录（带按钮）”
    public bool ShowLoginGate
    {
        get => GetValue(ShowLoginGateProperty);
        set => SetValue(ShowLoginGateProperty, value);
    }

    /// <summary>
    /// True only while the gate is on and no user is logged in. It is refreshed by the
    /// ShowLoginGate class handler and by UserInfoChangedMessage, since the login state itself
    /// raises nothing on this view.
    /// </summary>
    public bool ShowSignInPrompt => ShowLoginGate && !UserDetailsModel.Instance.IsUserLogin;

    public static readonly StyledProperty<bool> ShowLoginGateProperty =
        AvaloniaProperty.Register<EditConfigView, bool>(nameof(ShowLoginGate), false);

    /// <summary>
    /// Broadcasts an OpenOverlayMessage carrying a new LoginView. The sender is wrapped in a
    /// WeakReference.
    /// </summary>
    private void Button_Login_Click(object? sender, RoutedEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new OpenOverlayMessage
        {
            Sender = new WeakReference(this),
            Content = new LoginView()
        });
    }

    /// <summary>
    /// Wires styled-property changes to the refresh logic and subscribes to two messages.
    /// WeakReferenceMessenger holds this view weakly, so the view can be collected without
    /// unregistering.
    /// </summary>
    public EditConfigView()
    {
        InitializeComponent();

        // Class handlers receive the changed instance as their first argument, so the lambdas act
        // on x rather than on the constructing instance.
        PageTitleProperty.Changed.AddClassHandler<EditConfigView>(PageTitleProperty_Changed);

        DisplayTitleProperty.Changed.AddClassHandler<EditConfigView>((x, e) =>
        {
            x.RefreshPageTitle();
        });

        BusinessPageProperty.Changed.AddClassHandler<EditConfigView>(BusinessPageProperty_Changed);

        // Changing IsService re-derives the title format and button flags. The start/stop and
        // installed flags are left alone until the next lookup.
        IsServiceProperty.Changed.AddClassHandler<EditConfigView>((x, e) =>
        {
            x.RefreshPageTitleAndButtons();
        });

        ShowLoginGateProperty.Changed.AddClassHandler<EditConfigView>((x, e) =>
        {
            x.OnPropertyChanged("ShowSignInPrompt");
        });

        // The recipient r is this view; the type check guards the cast before the refresh is
        // handled.
        WeakReferenceMessenger.Default.Register<VelraNo.ReferenceMessages.ServiceRefreshChangedMessage>(this, (r, m) =>
        {
            if (r is EditConfigView view)
            {
                view.OnServiceRefreshChanged(r, m);
            }
        });

        WeakReferenceMessenger.Default.Register<UserInfoChangedMessage>(this, (r, m) =>
        {
            if (r is EditConfigView view)
            {
                view.OnPropertyChanged("ShowSignInPrompt");
            }
        });
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Requires OnAddCommand to be set: the null-forgiving operator means a missing command throws
    /// here.
    /// </summary>
    void ActionServiceView_PointerPressed(object? sender, RoutedEventArgs e)
    {
        OnAddCommand!.Execute(null);
    }

    /// <summary>
    /// Resolves the service label and navigates to it; JumpToDocumentButton_PointerPressed does the
    /// same.
    /// </summary>
    private void DocumentBtnPanel_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        string serviceVersion = GetServiceVersion(PageTitle, _InternalServiceName, _InternalServiceCategory);
        string serviceNameCh = ServiceNameTranslation(serviceVersion);
        // Sends menu "Compilers|Packages" with the translated label as the submenu. For example,
        // PageTitle "npm 10.2" gives the name "npm", which maps to the translation of its group
        // key.
        WeakReferenceMessenger.Default.Send(new MainMenuSelectedMessage
        {
            Sender = new WeakReference(this),
            MenuItemName = "Compilers|Packages",
            SubMenuItemName = serviceNameCh
        });
    }

    /// <summary>
    /// Same behaviour as DocumentBtnPanel_PointerPressed, attached to a different control.
    /// </summary>
    private void JumpToDocumentButton_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        string serviceVersion = GetServiceVersion(PageTitle, _InternalServiceName, _InternalServiceCategory);
        string serviceNameCh = ServiceNameTranslation(serviceVersion);
        WeakReferenceMessenger.Default.Send(new MainMenuSelectedMessage
        {
            Sender = new WeakReference(this),
            MenuItemName = "Compilers|Packages",
            SubMenuItemName = serviceNameCh
        });
    }

    /// <summary>
    /// Returns the internal name only when it is non-empty and the category parses as a
    /// System.Version; otherwise it returns the full title. E.g. "foo 8.0" gives "foo", while "foo
    /// 8" (Version.TryParse needs at least major.minor) or "foo" (category "default") gives the
    /// whole title.
    /// </summary>
    private static string GetServiceVersion(string pageTitle, string? _PageTitle, string? _ServiceVersion)
    {
        if (string.IsNullOrEmpty(_PageTitle) || !Version.TryParse(_ServiceVersion, out var _))
        {
            return pageTitle;
        }

        return _PageTitle;
    }

    /// <summary>
    /// Maps a few runtime and package-tool names, compared case-insensitively, to translation keys;
    /// several share the packages key. Any other name, and null or empty input, is returned
    /// unchanged and untranslated.
    /// </summary>
    private string ServiceNameTranslation(string serviceName)
    {
        if (string.IsNullOrEmpty(serviceName))
        {
            return serviceName;
        }

        string serviceNameLower = serviceName.ToLowerInvariant();

        if (serviceNameLower == "node" || serviceNameLower == "nodejs" || serviceNameLower == "npm")
        {
            return LanguageManager.GetTranslatedText("Node.js");
        }
        else if (serviceNameLower == "java")
        {
            return LanguageManager.GetTranslatedText("Java");
        }
        else if (serviceNameLower == "deno" || serviceNameLower == "bun" || serviceNameLower == "ruby" || serviceNameLower == "bundler")
        {
            return LanguageManager.GetTranslatedText("Packages");
        }
        else if (serviceNameLower == "gem")
        {
            return LanguageManager.GetTranslatedText("Packages");
        }
        else if (serviceNameLower == "dart")
        {
            return LanguageManager.GetTranslatedText("Dart");
        }

        return serviceName;
    }

    /// <summary>
    /// Writes ConfigModel as JSON under "{name}_{category}_config_json", e.g.
    /// "foo_8.0_config_json", then shows a success toast. A null model skips both the write and the
    /// toast, and any exception is only logged.
    /// </summary>
    private void SaveConfigButton_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (ConfigModel != null)
            {
                string jsonString = JsonSerializer.Serialize(ConfigModel);
                DatabaseHelper.UpsertSetting(_InternalServiceName + "_" + _InternalServiceCategory + "_config_json", jsonString);

                string message = LanguageManager.GetTranslatedText("提示") + "： " + PageTitle + " " + LanguageManager.GetTranslatedText("成功保存设置");
                _ = GlobalMessageService.ShowAsync(message);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("保存配置失败: " + ex.Message, "Save Config Failed", "Error");
        }

        // Raised and executed after the try block, so listeners hear about the click even when
        // nothing was saved.
        RaiseEvent(new RoutedEventArgs(OnConfigSavedEvent));
        OnSavedCommand?.Execute(null);
    }

    /// <summary>
    /// Runs as a class handler for each PageTitle change. Only string values proceed, so a null
    /// title changes nothing.
    /// </summary>
    private void PageTitleProperty_Changed(AvaloniaObject av, AvaloniaPropertyChangedEventArgs e)
    {
        if (av is EditConfigView _this && e.NewValue is string)
        {
            _this.RefreshPageTitle();

            // Matches either the display name exactly or the service name against the lowercased
            // title, and takes the first hit.
            var serviceItem = AppSettings.Instance.AllServices.Where((i) => i.DisplayName == _this.PageTitle || i.ServiceName == _this.PageTitle.ToLower()).FirstOrDefault();
            if (serviceItem != null)
            {
                _this.IsInstalled = serviceItem.IsInstalled;
                _this.IsStartServiceButtonVisible = serviceItem.IsStartServiceButtonVisible;
                // Start/stop needs all three conditions: a service page, installed and enabled.
                _this.IsShowStartStop = _this.IsService && _this.IsInstalled && serviceItem.IsEnabled;
            }
            else
            {
                // Unknown titles are treated as installed, so the normal buttons keep working and
                // start/stop follows IsService alone.
                _this.IsInstalled = true;
                _this.IsShowStartStop = _this.IsService == true;
            }

            // A not-installed service overrides the start/stop decision above and sets the hint
            // text.
            if (!_this.IsInstalled)
            {
                string notInstalledHintFormatted = LanguageManager.GetTranslatedText("{0} 未安装") ?? "{0} 未安装";
                _this.NotInstalledHint = string.Format(notInstalledHintFormatted, _this.PageTitle);
                _this.IsShowStartStop = false;
            }

            // The disabled hint applies only to a known, installed service; every other case
            // clears it.
            if (_this.IsInstalled && serviceItem != null)
            {
                _this.IsShowDisabled = !serviceItem.IsEnabled;
                if (_this.IsShowDisabled)
                {
                    string disabledHintFormatted = LanguageManager.GetTranslatedText("{0} 已禁用") ?? "{0} 已禁用";
                    _this.DisabledHint = string.Format(disabledHintFormatted, _this.PageTitle);
                }

                if (!serviceItem.IsEnabled)
                {
                    _this.IsShowStartStop = false;
                }
            }
            else
            {
                _this.IsShowDisabled = false;
            }

            // 对内变量
            try
            {
                // A one-word title throws on index 1, and the empty catch leaves the category at
                // "default", which is why that value is assigned first. E.g. "foo" gives name
                // "foo" and category "default"; "foo 8.0" gives "foo" and "8.0".
                _this._InternalServiceName = _this.PageTitle.Split(' ')[0];
                _this._InternalServiceCategory = "default";
                _this._InternalServiceCategory = _this.PageTitle.Split(' ')[1];
            }
            catch
            {
            }

            // Runs after the internal names are set and re-reads the hosted page's flags.
            _this.UpdateButtonVisibilityFromBusinessPage();

            // 更新帮助文档
            _this.DocumentUrl = this.GetDocumentUrlFromPageTitle(_this._InternalServiceName) ?? _this.DocumentUrl;
        }
    }

    /// <summary>
    /// Moves the ContentControl subscription from the old page to the new one, then recomputes the
    /// button flags at once. Pages that are not a ContentControl get no subscription and are
    /// evaluated only on explicit refreshes.
    /// </summary>
    private static void BusinessPageProperty_Changed(AvaloniaObject av, AvaloniaPropertyChangedEventArgs e)
    {
        if (av is not EditConfigView _this)
        {
            return;
        }

        // Unsubscribe before dropping the cache; otherwise Content changes on the old page would
        // keep updating this view's buttons.
        if (_this._businessPageContentControlCache != null)
        {
            ((AvaloniaObject)_this._businessPageContentControlCache).PropertyChanged -= _this.BusinessPageContentControlOnPropertyChanged;
            _this._businessPageContentControlCache = null;
        }

        if (e.NewValue is ContentControl newCC)
        {
            _this._businessPageContentControlCache = newCC;
            ((AvaloniaObject)newCC).PropertyChanged += _this.BusinessPageContentControlOnPropertyChanged;
        }

        // 立即尝试一次，如果绑定已经完成则会立即生效
        _this.UpdateButtonVisibilityFromBusinessPage();
    }

    /// <summary>
    /// Only Content changes trigger a recompute; a later DataContext change on the hosted page is
    /// not watched.
    /// </summary>
    private void BusinessPageContentControlOnPropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == ContentControl.ContentProperty)
        {
            UpdateButtonVisibilityFromBusinessPage();
        }
    }

    /// <summary>
    /// Used when IsService changes, since both the title format and the button flags can depend on
    /// it.
    /// </summary>
    private void RefreshPageTitleAndButtons()
    {
        RefreshPageTitle();
        UpdateButtonVisibilityFromBusinessPage();
    }

    /// <summary>
    /// Picks the title in this order: DisplayTitle; then an empty string when there is no title;
    /// then the translated "{0} ..." format for services; otherwise the raw title. The ?? keeps the
    /// untranslated format if the lookup returns null.
    /// </summary>
    private void RefreshPageTitle()
    {
        // 显示标题，当设置了 DisplayTitle 属性的时候
        if (!string.IsNullOrEmpty(DisplayTitle))
        {
            ShowPageTitle = DisplayTitle;
            return;
        }

        if (string.IsNullOrEmpty(PageTitle))
        {
            ShowPageTitle = string.Empty;
            return;
        }

        if (IsService)
        {
            string formatted = LanguageManager.GetTranslatedText("{0} 设置") ?? "{0} 设置";
            ShowPageTitle = string.Format(formatted, PageTitle);
            return;
        }

        ShowPageTitle = PageTitle;
    }

    /// <summary>
    /// Looks up the service named in the message, or this page's title when the message carries
    /// none, matching DisplayName only. It then applies the installed and enabled rules used by
    /// PageTitleProperty_Changed.
    /// </summary>
    private void OnServiceRefreshChanged(object? r, ServiceRefreshChangedMessage m)
    {
        try
        {
            string serviceNameToMatch = PageTitle ?? string.Empty;
            if (string.IsNullOrEmpty(m.ServiceName))
            {
                serviceNameToMatch = PageTitle;
            }
            else
            {
                serviceNameToMatch = m.ServiceName;
            }

            var serviceItem = VelraNo.Services.AppSettings.Instance.AllServices
                .Where((i) => i.DisplayName == serviceNameToMatch)
                .FirstOrDefault();

            // The lookup runs on the sending thread and the property changes run on the UI thread.
            // Exceptions thrown inside the posted lambda therefore do not reach the catch below.
            Dispatcher.UIThread.Post(() =>
            {
                if (serviceItem != null)
                {
                    IsInstalled = serviceItem.IsInstalled;
                    IsStartServiceButtonVisible = serviceItem.IsStartServiceButtonVisible;
                    IsShowStartStop = IsService && IsInstalled && serviceItem.IsEnabled;

                    if (IsInstalled)
                    {
                        IsShowDisabled = !serviceItem.IsEnabled;
                        if (IsShowDisabled)
                        {
                            string disabledHintFormatted = LanguageManager.GetTranslatedText("{0} 已禁用") ?? "{0} 已禁用";
                            DisabledHint = string.Format(disabledHintFormatted, PageTitle);
                            IsShowStartStop = false;
                        }
                    }
                    else
                    {
                        IsShowDisabled = false;
                        IsShowStartStop = false;
                    }
                }
                else
                {
                    // With no matching entry, the service is treated as installed and enabled, and
                    // start/stop is left to IsService.
                    IsInstalled = true;
                    IsShowDisabled = false;
                    IsShowStartStop = IsService == true;
                }
            });
        }
        catch (Exception ex)
        {
            DebugLog.Log("更新 UI 失败: " + ex.Message, "Update UI Failed", "Error");
        }
    }

    /// <summary>
    /// Needs PageTitle to have been set, since _InternalServiceName is dereferenced with !. The
    /// name sent to the service manager starts as PageTitle and is replaced for the two node-style
    /// internal names.
    /// </summary>
    private async void StartServiceButton_Click(object? sender, RoutedEventArgs e)
    {
        var _name = PageTitle;
        if (this._InternalServiceName!.ToLowerInvariant() == "nodejs")
        {
            _name = this._InternalServiceName;

            // 如果是 Nodejs 服务，完成服务程序启动参数的更新
            string? editJson = VelraNo.Helpers.DatabaseHelper.GetSettingByKeyName($"{this._InternalServiceName!.ToLowerInvariant()}_{this._InternalServiceCategory}_config_json");
            // Without stored settings the handler returns here, and the service is not started.
            if (string.IsNullOrEmpty(editJson))
            {
                return;
            }

            // The stored registry and cache values are spliced into the argument string, which
            // reaches EditServiceArguments before the start request.
            var service = System.Text.Json.JsonSerializer.Deserialize<VelraNo.Models.NodejsConfigModel>(editJson);
            string jsonArgs = "{\"npm_cli.js\": {\"registry\": \"" + service.NpmRegistryUrl + "\" ,\"cache\" : \"" + service.NpmCachesPath;
            VelraNo.ServiceProcessManager.ServiceManager.EditServiceArguments(_name, jsonArgs);
        }
        else if (this._InternalServiceName!.ToLowerInvariant() == "node")
        {
            _name = "Node.js";
        }

        // Case-sensitive comparison against the resolved name; matching processes are killed by
        // name before the start.
        if (_name == "deno")
        {
            ProcessManager.KillProcessesByName("deno", false);
        }

        // Task.Run keeps the awaited service call off the UI thread; the results come back through
        // Dispatcher.UIThread.Post.
        await Task.Run(() => StartServiceAsync(_name));
    }

    /// <summary>
    /// Asks ServiceManager to start the named service. It reports the outcome by log, toast and
    /// OnStartedCommand with true or false.
    /// </summary>
    private async Task StartServiceAsync(string _name)
    {
        var result = await ServiceManager.ManageServiceAsync(_name, "start", true);
        if (result.Success)
        {
            Dispatcher.UIThread.Post(() =>
            {
                IsStartServiceButtonVisible = false;
            });
            DebugLog.Log("服务 " + _name + " 启动成功", "Service Start", "Error");
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("提示") + "： " + _name + " " + LanguageManager.GetTranslatedText("成功启动服务"));

            // Only the exact name "gateway" awaits this hook, and it completes before the started
            // command is posted.
            if (string.Equals(_name, "gateway", StringComparison.Ordinal))
            {
                await VelraNo.Services.AiGatewayLicensePusher.OnGatewayServiceStartedAsync();
            }

            Dispatcher.UIThread.Post(() =>
            {
                if (this.OnStartedCommand != null)
                {
                    this.OnStartedCommand.Execute(true);
                }
            });
        }
        else
        {
            DebugLog.Log("服务 " + _name + " 启动失败，" + result.ErrorMessage, "Service Start", "Error");
            // Failure toasts stay for 10 seconds and include the manager's error message.
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("错误") + "： " + _name + " " + LanguageManager.GetTranslatedText("服务启动失败") + "，" + result.ErrorMessage, TimeSpan.FromSeconds(10));
            Dispatcher.UIThread.Post(() =>
            {
                if (this.OnStartedCommand != null)
                {
                    this.OnStartedCommand.Execute(false);
                }
            });
        }
    }

    /// <summary>
    /// 停止服务
    /// </summary>
    private async void StopServiceButton_Click(object? sender, RoutedEventArgs e)
    {
        // Uses the same name mapping as start, but without the stored-argument update or the
        // process kill.
        var _name = PageTitle;
        if (this._InternalServiceName!.ToLowerInvariant() == "nodejs")
        {
            _name = this._InternalServiceName;
        }
        else if (this._InternalServiceName!.ToLowerInvariant() == "node")
        {
            _name = "Node.js";
        }

        await Task.Run(() => StopServiceAsync(_name));
    }

    /// <summary>
    /// Mirrors StartServiceAsync with the "stop" action: success shows the start button again, and
    /// both outcomes reach OnStopedCommand.
    /// </summary>
    private async Task StopServiceAsync(string _name)
    {
        var result = await ServiceManager.ManageServiceAsync(_name, "stop", true);
        if (result.Success)
        {
            Dispatcher.UIThread.Post(() =>
            {
                IsStartServiceButtonVisible = true;
            });
            DebugLog.Log("服务 " + _name + " 停止成功", "Service Stop", "Error");
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("提示") + "： " + _name + " " + LanguageManager.GetTranslatedText("成功停止服务"));

            Dispatcher.UIThread.Post(() =>
            {
                if (this.OnStopedCommand != null)
                {
                    this.OnStopedCommand.Execute(true);
                }
            });
        }
        else
        {
            DebugLog.Log("服务 " + _name + " 停止失败，" + result.ErrorMessage, "Service Stop", "Error");
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("错误") + "： " + _name + " " + LanguageManager.GetTranslatedText("服务停止失败") + "，" + result.ErrorMessage, TimeSpan.FromSeconds(10));
            Dispatcher.UIThread.Post(() =>
            {
                if (this.OnStopedCommand != null)
                {
                    this.OnStopedCommand.Execute(false);
                }
            });
        }
    }

    private async void RestartServiceButton_Click(object? sender, RoutedEventArgs e)
    {
        // Refreshes the stored arguments the same way as start; unlike start and stop, a "node"
        // name is not remapped here.
        var _name = PageTitle;
        if (this._InternalServiceName!.ToLowerInvariant() == "nodejs")
        {
            _name = this._InternalServiceName;

            // 如果是 Nodejs 服务，完成服务程序启动参数的更新
            string? editJson = VelraNo.Helpers.DatabaseHelper.GetSettingByKeyName($"{this._InternalServiceName!.ToLowerInvariant()}_{this._InternalServiceCategory}_config_json");
            if (string.IsNullOrEmpty(editJson))
            {
                return;
            }

            var service = System.Text.Json.JsonSerializer.Deserialize<VelraNo.Models.NodejsConfigModel>(editJson);
            string jsonArgs = "{\"npm_cli.js\": {\"registry\": \"" + service.NpmRegistryUrl + "\" ,\"cache\" : \"" + service.NpmCachesPath;
            VelraNo.ServiceProcessManager.ServiceManager.EditServiceArguments(_name, jsonArgs);
        }

        await Task.Run(() => RestartServiceAsync(_name));
    }

    /// <summary>
    /// On success, hides the start button and runs the same gateway hook as start. Neither outcome
    /// executes a host command.
    /// </summary>
    private async Task RestartServiceAsync(string _name)
    {
        var result = await ServiceManager.ManageServiceAsync(_name, "restart", true);
        if (result.Success)
        {
            Dispatcher.UIThread.Post(() =>
            {
                IsStartServiceButtonVisible = false;
            });
            DebugLog.Log("服务 " + _name + " 重启成功", "Service Restart", "Error");
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("提示") + "： " + _name + " " + LanguageManager.GetTranslatedText("成功重启服务"));

            if (string.Equals(_name, "gateway", StringComparison.Ordinal))
            {
                await VelraNo.Services.AiGatewayLicensePusher.OnGatewayServiceStartedAsync();
            }
        }
        else
        {
            DebugLog.Log("服务 " + _name + " 重启失败，" + result.ErrorMessage, "Service Restart", "Error");
            _ = GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("错误") + "： " + _name + " " + LanguageManager.GetTranslatedText("服务重启失败") + "，" + result.ErrorMessage, TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// Copies the seven Can* flags onto the toolbar properties. It is public, so code outside this
    /// class can also apply a view model.
    /// </summary>
    public void ShowButton(IEditConfigViewModel ivm)
    {
        DeleteBtnIsVisible = ivm.CanDelete;
        AddBtnIsVisible = ivm.CanAdd;
        StartBtnIsVisible = ivm.CanStart;
        StopBtnIsVisible = ivm.CanStop;
        RefreshBtnIsVisible = ivm.CanRefresh;
        ResetBtnIsVisible = ivm.CanReset;
        SaveBtnIsVisible = ivm.CanSave;
    }

    /// <summary>
    /// Looks for an IEditConfigViewModel in this order: the page itself, a ContentControl's
    /// Content, that control's DataContext, then any Control's DataContext. The first hit wins;
    /// with no hit, the flags stay as they were.
    /// </summary>
    private void UpdateButtonVisibilityFromBusinessPage()
    {
        if (BusinessPage is IEditConfigViewModel content)
        {
            ShowButton(content);
            return;
        }

        // Content is checked before DataContext, so a view model placed as content wins over one
        // inherited as the data context.
        if (BusinessPage is ContentControl cc)
        {
            if (cc.Content is IEditConfigViewModel ccContent)
            {
                ShowButton(ccContent);
                return;
            }

            if (cc.DataContext is IEditConfigViewModel ccDataContent)
            {
                ShowButton(ccDataContent);
                return;
            }
        }

        if (BusinessPage is Control control)
        {
            if (control.DataContext is IEditConfigViewModel controlContent)
            {
                ShowButton(controlContent);
                return;
            }
        }

        if (BusinessPage is Panel panel)
        {
            if (panel.DataContext is IEditConfigViewModel panelContent)
            {
                ShowButton(panelContent);
                return;
            }
        }
    }
}
