/*
 * Edits the entries in the hosts-file block shown in HostsfileMenus. That menu is rebuilt from
 * HostsManager.GetHost() on construction, after a save, delete or reset, and whenever a
 * WebsiteChangedMessage arrives. Selecting an entry loads it into ConfigModel and remembers its
 * domain in _selectedDomain. ConfigSaved uses that remembered domain to drop the old line when the
 * domain has been renamed.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;

namespace VelraNo.ViewModels;

public partial class DnsViewModel : BasePageViewModel
{
    public override string Key => "DNS";

    [ObservableProperty]
    private string? _searchText;
    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _hostsfileMenus = new();
    [ObservableProperty]
    private bool _isHostsfileGroupExpanded = true;
    [ObservableProperty]
    private DnsModel _configModel = new();

    // domain of the entry being edited (its line is replaced when the domain changes)
    private string? _selectedDomain;

    /// <summary>
    /// The message handler posts LoadHosts to the UI thread, so the menu is rebuilt there whichever
    /// thread sends the message.
    /// </summary>
    public DnsViewModel()
    {
        LoadHosts();
        // a site's save rewrites the block (its domains)
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, (_, _) => Dispatcher.UIThread.Post(LoadHosts));
    }

    // one menu item per entry of VelraNo's block of the hosts file
    private void LoadHosts()
    {
        // Each menu item carries its DnsModel as the last argument, and MenuItemSelected receives
        // that model back.
        HostsfileMenus = new(HostsManager.GetHost().Select(d => new SubNavItemModel(d.Domain, d.Domain, d.IpAddress, d)));
    }

    [RelayCommand]
    private void MenuItemSelected(object? item)
    {
        if (item is not DnsModel dnsModel)
            return;

        // Entries with a blank ConfigName are ignored, so they can't be opened for editing.
        if (!string.IsNullOrWhiteSpace(dnsModel.ConfigName))
        {
            CurrentPage = this;
            ConfigModel = dnsModel;
            _selectedDomain = dnsModel.Domain;
            IsCurrentService = false;
        }
    }

    [RelayCommand]
    private async Task DeleteConfig()
    {
        await ConfigSaveResetService.Instance.DeleteDnsConfigAsync(ConfigModel);
        LoadHosts();
        ConfigModel = new DnsModel();
        _selectedDomain = null;
    }

    [RelayCommand]
    private void AddConfig()
    {
        CurrentPage = this;
        IsCurrentService = false;
        ConfigModel = new DnsModel();
        _selectedDomain = null;
        CanEdit = true;
    }

    [RelayCommand]
    private void ConfigReseted()
    {
        LoadHosts();
        // If the remembered domain is gone or nothing was selected, the form falls back to an
        // empty model.
        ConfigModel = HostsManager.GetHost().FirstOrDefault(d => d.Domain == _selectedDomain) ?? new DnsModel();
    }

    [RelayCommand]
    private async Task ConfigSaved()
    {
        // Nothing is saved unless both the domain and the IP are filled in.
        if (string.IsNullOrWhiteSpace(ConfigModel.Domain) || string.IsNullOrWhiteSpace(ConfigModel.IpAddress))
            return;

        // Example: editing "a.test" into "b.test" removes the a.test line before b.test is added.
        // Saving with the same trimmed domain only updates that entry.
        if (!string.IsNullOrEmpty(_selectedDomain) && _selectedDomain != ConfigModel.Domain.Trim())
            await HostsManager.RemoveHost(_selectedDomain);
        await HostsManager.AddOrUpdateHost(ConfigModel.IpAddress.Trim(), ConfigModel.Domain.Trim(), ConfigModel.Comment);
        _selectedDomain = ConfigModel.Domain.Trim();
        LoadHosts();
    }
}
