using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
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

    [RelayCommand]
    private void MenuItemSelected(object? item)
    {
        if (item is not DnsModel dnsModel)
            return;

        if (!string.IsNullOrWhiteSpace(dnsModel.ConfigName))
        {
            CurrentPage = this;
            ConfigModel = dnsModel;
            IsCurrentService = false;
        }
    }

    [RelayCommand]
    private void DeleteConfig()
    {
        _ = ConfigSaveResetService.Instance.DeleteDnsConfigAsync(ConfigModel);
    }

    [RelayCommand]
    private void AddConfig()
    {
        CurrentPage = this;
        IsCurrentService = false;
        ConfigModel = new DnsModel();
        CanEdit = true;
    }

    [RelayCommand]
    private void ConfigReseted() { }

    [RelayCommand]
    private void ConfigSaved() { }
}
