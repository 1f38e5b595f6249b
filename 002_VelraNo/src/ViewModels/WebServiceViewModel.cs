using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// Web Server page: sub-nav of the Nginx, Apache and Caddy settings pages (the NatViewModel pattern); the selected
/// page sits in the config frame, whose Save/Reset run the page's ConfigSaved/ConfigReseted.
/// </summary>
public partial class WebServiceViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _serviceName;

    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _webMenus;

    [ObservableProperty]
    private object _currentPage;

    [ObservableProperty]
    private bool _isWebServiceGroupExpanded = true;

    partial void OnIsWebServiceGroupExpandedChanged(bool value)
    {
        UISettingsService.Instance.Settings.WebService.IsWebServiceGroupExpanded = value;
        Task.Run(async () => await UISettingsService.Instance.SaveAsync());
    }

    public WebServiceViewModel()
    {
        UISettingsService.Instance.LoadSync();
        IsWebServiceGroupExpanded = UISettingsService.Instance.Settings.WebService.IsWebServiceGroupExpanded;

        WebMenus = new ObservableCollection<SubNavItemModel>()
        {
            new("Nginx", VelraNoService.Nginx, Constants.NGINX, new NginxConfigViewModel(), false),
            new("Apache", Constants.ApacheServiceName, Constants.APACHE, new ApacheConfigViewModel(), false),
            new("Caddy", VelraNoService.Caddy, Constants.CADDY, new CaddyConfigViewModel(), false),
        };

        MenuItemSelected(WebMenus.First());
    }

    [RelayCommand]
    private void WebServiceGroupToggle()
    {
        IsWebServiceGroupExpanded = !IsWebServiceGroupExpanded;
    }

    [RelayCommand]
    private void MenuItemSelected(object item)
    {
        if (item is SubNavItemModel subNavItem)
        {
            ServiceName = subNavItem.Title;
            foreach (var menu in WebMenus)
            {
                menu.IsActive = menu.Title == ServiceName;
                if (menu.IsActive)
                {
                    CurrentPage = menu.PageView;
                }
            }
        }
    }

    [RelayCommand]
    public void ConfigReseted()
    {
        switch (CurrentPage)
        {
            case NginxConfigViewModel nginx:
                nginx.ConfigReseted();
                break;
            case ApacheConfigViewModel apache:
                apache.ConfigReseted();
                break;
            case CaddyConfigViewModel caddy:
                caddy.ConfigReseted();
                break;
        }
    }

    [RelayCommand]
    public void ConfigSaved()
    {
        var page = CurrentPage;
        Task.Run(() =>
        {
            switch (page)
            {
                case NginxConfigViewModel nginx:
                    nginx.ConfigSaved();
                    break;
                case ApacheConfigViewModel apache:
                    apache.ConfigSaved();
                    break;
                case CaddyConfigViewModel caddy:
                    caddy.ConfigSaved();
                    break;
            }
        });
    }
}
