/*
 * Provides a navigation button for one website whose indicator color also serves as its running
 * state: green means started and grey means paused. Styled properties carry the website's id,
 * name, domain, folder and icons from bindings, and four commands start or pause the site, open it
 * in a browser, open its folder and open its log. Every change to IndicatorColor, whether it comes
 * from a binding or from the toggle, runs a handler that keeps PauseIconPath in step with the
 * color. The toggle updates the database, shows a notice, sends messages through the
 * weak-reference messenger and reloads the web server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.ReferenceMessages;
using VelraNo.Utils;
using Color = Avalonia.Media.Color;
using VelraNo.Helpers;

namespace VelraNo.Controls;

public class WebsiteNavButton : Button
{
    private const string _defaultPauseIconPath = "pause-icon.png";
    private const string _httpProtocol = "https://";
    private const string _indexPhp = "index.php";
    private const string _apache = "Apache";
    private const string _logExtension = "log";

    private readonly ICommand _excuteWebsiteCommand;
    private readonly ICommand _openWebsiteCommand;
    private readonly ICommand _openWebsiteFolderCommand;
    private readonly ICommand _openLogFileCommand;
    /// <summary>
    /// These two colors are the only states that the toggle and the icon logic recognise; with any
    /// other indicator color PauseIconPath stays unchanged and the toggle does nothing except
    /// reload and notify.
    /// </summary>
    private readonly string _normalColor = "#4CAF50";
    private readonly string _disableColor = "#9E9E9E";
    private string _startIconPath = "start-icon.png";
    private string _pauseIconPath = _defaultPauseIconPath;

    public WebsiteNavButton()
    {
        _excuteWebsiteCommand = new AsyncRelayCommand(ExcuteWebsiteMethodAsync);
        _openWebsiteCommand = new RelayCommand(OpenWebsiteMethod);
        _openWebsiteFolderCommand = new RelayCommand(OpenWebsiteFolderMethod);
        _openLogFileCommand = new RelayCommand(OpenWebsiteLogFileMethod);
        
        this.PropertyChanged += OnPropertyChanged;
    }
    
    public static readonly StyledProperty<long> WebsiteIdProperty =
        AvaloniaProperty.Register<WebsiteNavButton, long>(nameof(WebsiteId));
    
    public long WebsiteId
    {
        get => GetValue(WebsiteIdProperty);
        set => SetValue(WebsiteIdProperty, value);
    }
    
    public static readonly StyledProperty<string> WebsiteTypeIconNameProperty =
        AvaloniaProperty.Register<WebsiteNavButton, string>(nameof(WebsiteTypeIconName));

    public string WebsiteTypeIconName
    {
        get => GetValue(WebsiteTypeIconNameProperty);
        set => SetValue(WebsiteTypeIconNameProperty, value);
    }

    public static readonly StyledProperty<string> NameProperty =
        AvaloniaProperty.Register<WebsiteNavButton, string>(nameof(Name));

    public string Name
    {
        get => GetValue(NameProperty);
        set => SetValue(NameProperty, value);
    }

    public static readonly StyledProperty<string> DomainProperty =
        AvaloniaProperty.Register<WebsiteNavButton, string>(nameof(Domain));

    public string Domain
    {
        get => GetValue(DomainProperty);
        set => SetValue(DomainProperty, value);
    }
    
    /// <summary>
    /// A null brush is coerced to an empty SolidColorBrush, so IndicatorColor is never null when
    /// read; the default brush is empty too, and its color matches neither state color.
    /// </summary>
    public static readonly StyledProperty<SolidColorBrush> IndicatorColorProperty =
        AvaloniaProperty.Register<WebsiteNavButton, SolidColorBrush>(
            nameof(IndicatorColor), new SolidColorBrush(),
            coerce: (_, value) => value ?? new SolidColorBrush());

    public SolidColorBrush IndicatorColor
    {
        get => GetValue(IndicatorColorProperty);
        set => SetValue(IndicatorColorProperty, value);
    }

    public static readonly StyledProperty<SolidColorBrush> NameColorProperty =
        AvaloniaProperty.Register<WebsiteNavButton, SolidColorBrush>(
            nameof(NameColor));

    public SolidColorBrush NameColor
    {
        get => GetValue(NameColorProperty);
        set => SetValue(NameColorProperty, value);
    }

    public static readonly StyledProperty<string> WebSiteFolderProperty =
        AvaloniaProperty.Register<WebsiteNavButton, string>(nameof(WebSiteFolder));

    public string WebSiteFolder
    {
        get => GetValue(WebSiteFolderProperty);
        set => SetValue(WebSiteFolderProperty, value);
    }

    // pause-icon.png or start-icon.png
    public static readonly StyledProperty<string> PauseIconPathProperty =
        AvaloniaProperty.Register<WebsiteNavButton, string>(nameof(PauseIconPath), _defaultPauseIconPath);

    public string PauseIconPath
    {
        get => GetValue(PauseIconPathProperty);
        set => SetValue(PauseIconPathProperty, value);
    }

    public ICommand WebsiteActionCommand => _excuteWebsiteCommand;
    
    public ICommand OpenWebsiteCommand => _openWebsiteCommand;
    
    public ICommand OpenWebsiteFolderCommand => _openWebsiteFolderCommand;
    
    public ICommand OpenLogFileCommand => _openLogFileCommand;

    /// <summary>
    /// Only IndicatorColor changes are acted on; every other property change is ignored here.
    /// </summary>
    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs d)
    {
        if (d.Property == IndicatorColorProperty)
        {
            OnPropertyChanged();
        }
    }

    private void OnPropertyChanged()
    {
        if (IndicatorColor is null) return;

        var color = IndicatorColor.Color;

        // Colors are compared by value, so a brush built from Color.Parse(_normalColor) selects
        // the pause icon and one built from the grey value selects the start icon, whatever the
        // brush opacity.
        if (color == Color.Parse(_normalColor))
        {
            PauseIconPath = _pauseIconPath;
        }
        else if (color == Color.Parse(_disableColor))
        {
            PauseIconPath = _startIconPath;
        }
    }
    
    /// <summary>
    /// Toggles the website between running and paused according to the current indicator color,
    /// then reloads the web server and sends a change message, even when the color matched neither
    /// state.
    /// </summary>
    private async Task ExcuteWebsiteMethodAsync()
    {
        var website = DatabaseHelper.GetWebsiteById(WebsiteId);
        // An unknown id or a website that is not marked editable ends the method before any
        // database write, message or reload.
        if (website is not { IsEditable: true }) return;

        // Grey means paused, so this branch starts the site: the status is saved as true, the
        // notice is shown without awaiting it, and setting the green brush also fires the icon
        // handler.
        if (this.IndicatorColor.Color == Color.Parse(_disableColor))
        {
            DatabaseHelper.UpdateWebsiteStatus(WebsiteId, true);
            
            _ = GlobalMessageService.ShowAsync(
                LanguageManager.GetTranslatedText("VelraNoApp.messages.actionStartSuccessfully") ?? "Starting");

            this.IndicatorColor = new SolidColorBrush(Color.Parse(_normalColor), 1);
            this.PauseIconPath = _pauseIconPath;
            
            // Trigger changes
            WeakReferenceMessenger.Default.Send(new WebsiteActionMessage
            {
                Action = WebsiteAction.Start,
                Domain = this.Domain,
                WebsiteId = this.WebsiteId,
                Sender = new WeakReference(this)
            });
        }
        else if (this.IndicatorColor.Color == Color.Parse(_normalColor))
        {
            // This branch mirrors the start branch: it saves false, switches to grey and the start
            // icon, and sends a Pause message carrying the same domain and id.
            DatabaseHelper.UpdateWebsiteStatus(WebsiteId, false);
            
            _ = GlobalMessageService.ShowAsync(
                LanguageManager.GetTranslatedText("VelraNoApp.messages.actionPauseSuccessfully") ?? "Stopped");

            this.IndicatorColor = new SolidColorBrush(Color.Parse(_disableColor), 1);
            this.PauseIconPath = _startIconPath;
            
            // Trigger changes
            WeakReferenceMessenger.Default.Send(new WebsiteActionMessage
            {
                Action = WebsiteAction.Pause,
                Domain = this.Domain,
                WebsiteId = this.WebsiteId,
                Sender = new WeakReference(this)
            });
        }
        
        // Reload the web server
        await ServiceManager.ManageWebServer(ActionConst.RELOAD);

        // Notify change
        WeakReferenceMessenger.Default.Send(new WebsiteChangedMessage
        {
            Sender = new WeakReference(this)
        });
    }
    
    private void OpenWebsiteMethod()
    {
        var domain = Domain?.Split(',').FirstOrDefault()?.Trim();

        if (String.IsNullOrEmpty(domain))
        {
            return;
        }
        
        ProcessManager.OpenUrlInBrowser(_httpProtocol + domain);
    }

    private void OpenWebsiteFolderMethod()
    {
        ProcessManager.OpenFolder(WebSiteFolder);
    }

    private void OpenWebsiteLogFileMethod()
    {
        // The log location depends on the configured server type: Apache variants use the apache
        // folder and Domain plus .log, FrankenPHP and Caddy use Domain plus .access.log under
        // their lower-cased type folder, and any other type falls back to index.php.
        var servWebServerType = DatabaseHelper.GetSettingValueByName(SettingNames.ServWebServerType);

        var executableFileName = _indexPhp;

        // The case-insensitive prefix check lets every type beginning with Apache share one
        // folder; for example, apache24 with Domain site.test opens logs/apache/site.test.log.
        if (servWebServerType.StartsWith(_apache, StringComparison.OrdinalIgnoreCase))
        {
            executableFileName = Domain + "." + _logExtension;
            servWebServerType = _apache;
        }
        else if (servWebServerType == TypeConst.FRANKENPHP || servWebServerType == TypeConst.CADDY)
        {
            executableFileName = Domain + ".access.log";
        }
        else
        {
            executableFileName = _indexPhp;
        }

        if (String.IsNullOrEmpty(executableFileName))
        {
            return;
        }
        
        // The full path is built from the logs folder, the lower-cased server type and the chosen
        // file name, in that order.
        ProcessManager.OpenFile(
            PathConvertor.GetFullPath(new[] { 
                "logs", 
                servWebServerType.ToLower(),
                executableFileName
            }));
    }
}
