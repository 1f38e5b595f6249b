using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// View model of the Projects (websites) page: the site list (sites table), the editor of one site
/// (<see cref="Website"/>: a new one or a copy of the selected row) and the site commands, all through HostManager
/// (row, hosts entry, vhost, certificate) followed by a web server restart. MainNavMenuData creates it for the menu,
/// DatabaseHelper hands it to the rows it reads for the page, and PackageManager's Post calls <see cref="UpdateHosts"/>.
/// </summary>
public partial class WebsiteViewModel : ViewModelBase
{
    public ObservableCollection<WebsiteNavItemModel> Websites { get; } = new();

    /// <summary>The sites as the list shows them: by their group (website_groups), then the sites of no group.</summary>
    public ObservableCollection<WebsiteGroup> WebsiteGroups { get; } = new();

    /// <summary>The site being edited (a copy of the selected row read again from the database, or a new site).</summary>
    [ObservableProperty] private WebsiteNavItemModel _website = NewSite();

    [ObservableProperty] private WebsiteNavItemModel? _selectedWebsite;

    /// <summary>Result of the last command (errors: domain exists, reload failed, VIP only, …).</summary>
    [ObservableProperty] private string _statusMessage = string.Empty;

    public WebsiteType[] WebsiteTypes { get; } = Enum.GetValues<WebsiteType>().Distinct().ToArray();
    public WebServerType[] WebServerTypes { get; } = Enum.GetValues<WebServerType>().Distinct().ToArray();
    public HostProtocolType[] ProtocolTypes { get; } = Enum.GetValues<HostProtocolType>().Distinct().ToArray();
    public SSLMode[] SslModes { get; } = Enum.GetValues<SSLMode>().Distinct().ToArray();
    public PhpRewriteRule[] RewriteRules { get; } = Enum.GetValues<PhpRewriteRule>();

    /// <summary>Choices of the rewrite-rule control: the built-in rules, then the custom rules of the web server.</summary>
    [ObservableProperty] private List<RewriteRuleOption> _rewriteRuleOptions = new();

    [ObservableProperty] private RewriteRuleOption? _selectedRewriteRule;
    // static: the view reads it before the site's binding, so a page shown again keeps the site's code (no null written back)
    public static string[] RedirectCodes { get; } = { Lang.WebsiteDetail_RedirectCodePermanent, Lang.Common_302 };

    public WebsiteViewModel()
    {
        WeakReferenceMessenger.Default.Register<RequestRefreshWebsiteMessage>(this, (r, m) => Dispatcher.UIThread.Post(Refresh));
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, (r, m) => Refresh());
        WeakReferenceMessenger.Default.Register<WebsiteActionMessage>(this, (r, m) => Dispatcher.UIThread.Post(async () => await ApplyWebsiteAction(m)));
        WeakReferenceMessenger.Default.Register<EditWebsiteMessage>(this, (r, m) => Dispatcher.UIThread.Post(() => Select(m.Website?.Id)));
        WeakReferenceMessenger.Default.Register<SslViewMenuSelectedMessage>(this, (r, m) =>
            Dispatcher.UIThread.Post(() => Select(Websites.FirstOrDefault(w => w.Name == m.MenuItemName)?.Id)));
        WeakReferenceMessenger.Default.Register<WebsiteCustomConfMessage>(this, (r, m) => Website.CustomConfgFileConent = m.ConfigConent);
        WeakReferenceMessenger.Default.Register<WebsiteCustomSaveMessage>(this, (r, m) =>
        {
            Website.CustomConfgFileConent = m.ConfigConent;
            Dispatcher.UIThread.Post(async () => await SaveWebsite());
        });

        UISettingsService.Instance.LoadSync();
        Refresh();
    }

    private static WebsiteNavItemModel NewSite() => new()
    {
        IsEnabled = true,
        WebServerType = WebServerType.NGINX,
        RedirectCode = Lang.Common_302,
        Starred = Lang.Common_No,
    };

    /// <summary>Reads the sites again from the database.</summary>
    [RelayCommand]
    private void Refresh()
    {
        var id = Website.Id;
        Websites.Clear();
        try
        {
            foreach (var site in DatabaseHelper.GetAllWebsitesFowView(this))
            {
                Websites.Add(site);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Reading the sites failed: " + ex.Message;
            DebugLog.Log(StatusMessage, nameof(Refresh), "ViewModels/WebsiteViewModel.cs");
        }

        SelectedWebsite = Websites.FirstOrDefault(w => id.HasValue && w.Id == id);
        LoadRewriteRules();
        GroupWebsites();
    }

    private void GroupWebsites()
    {
        WebsiteGroups.Clear();
        try
        {
            using var connection = DatabaseHelper.CreateConnection();
            connection.Open();
            var cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT ID, name FROM website_groups ORDER BY ID;";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var group = new WebsiteGroup(reader.GetInt64(0).ToString(), reader.GetString(1));
                group.Websites.AddRange(Websites.Where(w => w.WebsiteGroupId == group.Id));
                WebsiteGroups.Add(group);
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("Reading the site groups failed: " + ex.Message, nameof(GroupWebsites), "ViewModels/WebsiteViewModel.cs");
        }

        var others = new WebsiteGroup(string.Empty, "Uncategorized");
        others.Websites.AddRange(Websites.Where(w => WebsiteGroups.All(g => g.Id != w.WebsiteGroupId)));
        WebsiteGroups.Add(others);
    }

    /// <summary>Selects a site of the list (its row is a WebsiteNavButton).</summary>
    [RelayCommand]
    private void SelectWebsite(WebsiteNavItemModel? website) => SelectedWebsite = website;

    // A site row stored the site's state and restarts the web server: its vhost and hosts entries follow.
    private async Task ApplyWebsiteAction(WebsiteActionMessage message)
    {
        var website = DatabaseHelper.GetWebsiteById(message.WebsiteId, this);
        if (website == null) return;

        var all = Websites.Where(w => w.Id != website.Id).Append(website).ToList();
        await HostManager.SetWebsiteEnabledAsync(website, message.Action == WebsiteAction.Start, all);
        StatusMessage = $"{website.Name} {(website.IsEnabled ? "enabled" : "disabled")}.";
    }

    partial void OnWebsiteChanged(WebsiteNavItemModel value) => LoadRewriteRules();

    /// <summary>Reads the rule choices (RewriteRuleManager) and selects the edited site's rule.</summary>
    private void LoadRewriteRules()
    {
        RewriteRuleOptions = new RewriteRuleManager().BuildOptions(Website.WebServerType, LanguageManager.GetTranslatedText);
        SelectedRewriteRule = RewriteRuleOptions.FirstOrDefault(o => o.SiteValue != null && string.Equals(o.SiteValue, Website.PhpRewriteRuleName, StringComparison.OrdinalIgnoreCase))
                              ?? RewriteRuleOptions.FirstOrDefault(o => o.BuiltinRule == Website.PhpRewriteRule);
    }

    /// <summary>The chosen rule goes on the site as HostManager resolves one: a built-in rule by its value, a custom rule by name.</summary>
    partial void OnSelectedRewriteRuleChanged(RewriteRuleOption? value)
    {
        if (value?.SiteValue == null) return;

        Website.PhpRewriteRule = value.BuiltinRule ?? PhpRewriteRule.PHP;
        Website.PhpRewriteRuleName = value.SiteValue;
    }

    /// <summary>Opens the rule editor (OpenRewriteRuleMessage) on the chosen rule; a built-in rule opens read-only.</summary>
    [RelayCommand]
    private void EditRewriteRule() => OpenRewriteRule(SelectedRewriteRule?.SiteValue);

    /// <summary>Opens the rule editor on a new rule of the site's web server.</summary>
    [RelayCommand]
    private void NewRewriteRule() => OpenRewriteRule(null);

    private void OpenRewriteRule(string? siteValue)
    {
        var server = RewriteRuleManager.ResolveWebServer(Website.WebServerType);
        var rule = siteValue == null ? null : DatabaseHelper.GetTemplateByName(RewriteRuleManager.ResolveTemplateName(siteValue, server));
        WeakReferenceMessenger.Default.Send(new OpenRewriteRuleMessage { Sender = new WeakReference(this), WebServer = server, RuleId = rule?.Id });
    }

    partial void OnSelectedWebsiteChanged(WebsiteNavItemModel? value)
    {
        if (value?.Id != null && value.Id != Website.Id)
        {
            Website = DatabaseHelper.GetWebsiteById(value.Id, this) ?? NewSite();
        }
    }

    private void Select(long? id)
    {
        if (Websites.All(w => w.Id != id))
        {
            Refresh();
        }

        SelectedWebsite = Websites.FirstOrDefault(w => w.Id == id);
    }

    [RelayCommand]
    private void NewWebsite()
    {
        SelectedWebsite = null;
        Website = NewSite();
        StatusMessage = string.Empty;
    }

    /// <summary>Creates or saves the edited site (HostManager.SaveWebsiteAsync) and restarts the web server.</summary>
    [RelayCommand]
    private async Task SaveWebsite()
    {
        var website = Website;
        website.Name = website.Name.Trim();
        website.Domains = string.Join(Lang.Separator_Comma,
            website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        if (string.IsNullOrEmpty(website.Name) || string.IsNullOrEmpty(website.Domains))
        {
            StatusMessage = "A site needs a name and a domain.";
            return;
        }

        var others = Websites.Where(w => !website.Id.HasValue || w.Id != website.Id).ToList();
        var otherDomains = others.SelectMany(w => w.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        var taken = others.Any(w => w.Name == website.Name) ? website.Name : website.Domains.Split(',').FirstOrDefault(otherDomains.Contains);
        if (taken != null)
        {
            StatusMessage = Describe(WebsiteSaveResult.Of(WebsiteSaveStatus.AlreadyExists, "Already used by another site: " + taken));
            return;
        }

        var origin = website.Id.HasValue ? DatabaseHelper.GetWebsiteById(website.Id, this) : null;
        var result = await HostManager.SaveWebsiteAsync(website, origin, others.Append(website));
        StatusMessage = result.Status == WebsiteSaveStatus.Ok ? await RestartWebServer($"Saved {website.Name}.") : Describe(result);
        Changed();
    }

    /// <summary>Turns the selected site on or off (hosts entry and vhost written or removed).</summary>
    [RelayCommand]
    private async Task ToggleEnabled(WebsiteNavItemModel? website)
    {
        website ??= Website;
        if (!website.Id.HasValue) return;

        var enabled = !DatabaseHelper.GetWebsiteById(website.Id, this)!.IsEnabled;
        var all = Websites.Where(w => w.Id != website.Id).Append(website).ToList();
        await HostManager.SetWebsiteEnabledAsync(website, enabled, all);
        StatusMessage = await RestartWebServer($"{website.Name} {(enabled ? "enabled" : "disabled")}.");
        Changed();
    }

    /// <summary>Deletes the selected site: row, hosts entry, vhost and certificate; the site folder is kept.</summary>
    [RelayCommand]
    private async Task DeleteWebsite(WebsiteNavItemModel? website)
    {
        website ??= Website;
        if (!website.Id.HasValue || !website.IsDeletable) return;

        await HostManager.DeleteWebsiteAsync(website, Websites.Where(w => w.Id != website.Id).ToList());
        StatusMessage = await RestartWebServer($"Deleted {website.Name}.");
        Website = NewSite();
        Changed();
    }

    /// <summary>Opens the site's first domain in the browser.</summary>
    [RelayCommand]
    private void OpenInBrowser(WebsiteNavItemModel? website)
    {
        website ??= Website;
        var domain = website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault();
        if (domain == null) return;

        var port = website.IsHttps ? website.HttpsPort : website.HttpPort;
        var defaultPort = website.IsHttps ? "443" : "80";
        OpenUrlInBrowser((website.IsHttps ? "https://" : "http://") + domain +
                         (string.IsNullOrEmpty(port) || port == defaultPort ? string.Empty : ":" + port));
    }

    /// <summary>Tells the page and the website monitor that the sites changed (both read them again).</summary>
    private void Changed() => WeakReferenceMessenger.Default.Send(new WebsiteChangedMessage { Sender = new WeakReference(this) });

    private static async Task<string> RestartWebServer(string done)
    {
        return await ServiceManager.ManageWebServer(Constants.Restart)
            ? done
            : done + " " + Describe(WebsiteSaveResult.Of(WebsiteSaveStatus.ReloadFailed));
    }

    private static string Describe(WebsiteSaveResult result) => result.Status switch
    {
        WebsiteSaveStatus.AlreadyExists => result.Detail ?? "The site already exists.",
        WebsiteSaveStatus.ReloadFailed => "The web server could not be restarted; see the Services page.",
        WebsiteSaveStatus.VipRequired => "ACME certificates are a VIP feature: sign in with a VIP plan.",
        WebsiteSaveStatus.AcmeCertNotSelected => "Choose an ACME certificate for the site.",
        WebsiteSaveStatus.CertGenFailed => "The site certificate could not be generated.",
        _ => result.Detail ?? result.Status.ToString(),
    };

    /// <summary>Opens a URL in the default browser (xdg-open on Linux).</summary>
    public static void OpenUrlInBrowser(string url)
    {
        try
        {
            if (OperatingSystem.IsLinux())
                Process.Start("xdg-open", url);
            else
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Opening {url} failed: {ex.Message}", nameof(OpenUrlInBrowser), "ViewModels/WebsiteViewModel.cs");
        }
    }

    /// <summary>Writes (enabled site) or removes (disabled site) the site's vhost file.</summary>
    public static Task ProcessWebsiteConfigFile(WebsiteNavItemModel website) => HostManager.ProcessWebsiteConfigFileAsync(website);

    /// <summary>
    /// Writes the hosts entries of the enabled sites ("127.0.0.1 domain" under a "# name" line per site)
    /// into VelraNo's block of the system hosts file, replacing the block's previous content.
    /// </summary>
    public static Task UpdateHosts(IEnumerable<WebsiteNavItemModel> websites)
    {
        var hosts = new StringBuilder();

        foreach (var website in websites)
        {
            if (!website.IsEnabled || string.IsNullOrWhiteSpace(website.Domains))
            {
                continue;
            }

            hosts.AppendLine($"# {website.Name}");
            foreach (var domain in website.Domains.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                hosts.AppendLine($"127.0.0.1 {domain}");
            }

            hosts.AppendLine();
        }

        return HostsFileService.UpdateAsync(hosts);
    }
}

/// <summary>A group of the Projects list; the group of no row (Id empty) keeps its expanded state in the UI settings.</summary>
public partial class WebsiteGroup : ObservableObject
{
    public WebsiteGroup(string id, string name)
    {
        Id = id;
        Name = name;
        _isExpanded = id.Length > 0 || UISettingsService.Instance.Settings.Website.IsUncategoryGroupExpanded;
    }

    public string Id { get; }
    public string Name { get; }
    public List<WebsiteNavItemModel> Websites { get; } = new();

    [ObservableProperty] private bool _isExpanded;

    partial void OnIsExpandedChanged(bool value)
    {
        if (Id.Length > 0) return;
        UISettingsService.Instance.Settings.Website.IsUncategoryGroupExpanded = value;
        Task.Run(async () => await UISettingsService.Instance.SaveAsync());
    }
}
