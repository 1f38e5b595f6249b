/*
 * Hosts the Frp, Cloudflare Tunnel, Ngrok and Pinggy configuration pages behind one sub-menu and
 * forwards toolbar commands to whichever page is current. The constructor restores the expanded
 * flag from UI settings, builds the menu and selects its first entry. MenuItemSelected sets
 * ServiceName, and SetActive then marks the item with that title active and makes its PageView the
 * CurrentPage. Reset and save reach all four page types, while start and stop reach only Frp and
 * Ngrok. A WebsiteChangedMessage makes every page reload its data, current or not.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using VelraNo.Models;
using VelraNo.ModelInterfaces;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

public partial class NatViewModel: ViewModelBase, IEditConfigViewModel
{
    public static readonly string CONFIG_KEY = "natmenus";

    private string _serviceName;
    public string ServiceName
    {
        get => _serviceName;
        set
        {
            _serviceName = value;
            OnPropertyChanged(nameof(ServiceName));
        }
    }

    public bool CanDelete => false;
    public bool CanAdd => _canAdd;
    public bool CanStart => _canStart;
    public bool CanStop => _canStop;
    public bool CanRefresh => _canRefresh;
    public bool CanReset => _canReset;
    public bool CanSave => _canSave;

    private readonly bool _canAdd;
    private readonly bool _canRefresh;

    /// <summary>
    /// Toolkit hook for IsNatGroupExpanded. The save runs on the thread pool and is not awaited, so
    /// the setter returns before the settings are written. The constructor's assignment also
    /// reaches this hook when the loaded value differs from the default true.
    /// </summary>
    partial void OnIsNatGroupExpandedChanged(bool value)
    {
        UISettingsService.Instance.Settings.Nat.IsNatGroupExpanded = value;
        Task.Run(async () => await UISettingsService.Instance.SaveAsync());
    }

    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _natMenus;

    [ObservableProperty]
    private object _currentPage;

    public NatViewModel()
    {
        // Load UI settings
        UISettingsService.Instance.LoadSync();
        var nat = UISettingsService.Instance.Settings.Nat;
        IsNatGroupExpanded = nat.IsNatGroupExpanded;

        // Each page view model is created once here and stays in its menu item. Switching entries
        // only changes CurrentPage.
        NatMenus = new ObservableCollection<SubNavItemModel>()
        {
            new (I18N.GetString("Frp"), I18N.GetString("Frp"), "frp", new FrpConfigViewModel(), false),
            new (I18N.GetString("Cloudflare Tunnel"), I18N.GetString("cloudflare"), I18N.GetString("cloudflare"), new CloudflareConfigViewModel(), false),
            new (I18N.GetString("Ngrok"), I18N.GetString("Ngrok"), "ngrok", new NgrokConfigViewModel(), false),
            new (I18N.GetString("Pinggy"), I18N.GetString("pinggy"), I18N.GetString("pinggy"), new PinggyConfigViewModel(), false)
        };

        // The list built above is never empty, so the error branch runs only if that initializer
        // changes.
        if (NatMenus.Any())
        {
            MenuItemSelected(NatMenus.First());
        }
        else
        {
            DebugLog.Log(ErrorLevel.Error, "NatMenus is empty", "NatMenus is empty");
        }

        // Listen to WebsiteChangedMessage
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, (r, m) =>
        {
            // Every menu item is visited, not just the current page. Frp and Ngrok get
            // WebSiteChanged, while Cloudflare and Pinggy re-run their init methods.
            foreach (var item in NatMenus)
            {
                if (item.PageView is FrpConfigViewModel frp)
                {
                    frp.WebSiteChanged();
                }
                else if (item.PageView is CloudflareConfigViewModel cloudflare)
                {
                    cloudflare.initData();
                }
                else if (item.PageView is NgrokConfigViewModel ngrok)
                {
                    ngrok.WebSiteChanged();
                }
                else if (item.PageView is PinggyConfigViewModel pinggy)
                {
                    pinggy.InitData();
                }
            }
        });
    }

    public void InitPage()
    {
    }

    private readonly bool _canStart = true;
    private readonly bool _canStop = true;
    private readonly bool _canReset = true;
    private readonly bool _canSave = true;
    [ObservableProperty]
    private bool _isNatGroupExpanded = true;

    [RelayCommand]
    private void Started(bool value)
    {
        // Pages other than Frp and Ngrok ignore start, and so does a null CurrentPage.
        switch (CurrentPage)
        {
            case FrpConfigViewModel frp:
                frp.Started(value);
                break;
            case NgrokConfigViewModel ngrok:
                ngrok.Started(value);
                break;
        }
    }

    [RelayCommand]
    private void Stoped(bool value)
    {
        switch (CurrentPage)
        {
            case FrpConfigViewModel frp:
                frp.Stoped(value);
                break;
            case NgrokConfigViewModel ngrok:
                ngrok.Stoped(value);
                break;
        }
    }

    [RelayCommand]
    private void MenuItemSelected(object item)
    {
        // Any argument that is not a SubNavItemModel leaves the selection unchanged.
        if (item is SubNavItemModel subNavItem)
        {
            ServiceName = subNavItem.Title;
            // Selection is matched by Title, not by reference. Two items sharing a title would
            // both become active, and the later one would become CurrentPage.
            SetActive(ServiceName);
        }
    }

    [RelayCommand]
    public void ConfigReseted()
    {
        switch (CurrentPage)
        {
            case FrpConfigViewModel frp:
                frp.ConfigReseted();
                break;
            case CloudflareConfigViewModel cloudflare:
                cloudflare.ConfigReseted();
                break;
            case NgrokConfigViewModel ngrok:
                ngrok.ConfigReseted();
                break;
            case PinggyConfigViewModel pinggy:
                pinggy.ConfigReseted();
                break;
        }
    }

    [RelayCommand]
    public void ConfigSaved()
    {
        // The command returns at once and the save runs on a background thread. An exception there
        // is not seen by the caller. Only the Ngrok save is awaited inside the task.
        Task.Run(async () =>
        {
            switch (CurrentPage)
            {
                case FrpConfigViewModel frp:
                    frp.ConfigSaved();
                    break;
                case CloudflareConfigViewModel cloudflare:
                    cloudflare.ConfigSaved();
                    break;
                case NgrokConfigViewModel ngrok:
                    await ngrok.ConfigSaved();
                    break;
                case PinggyConfigViewModel pinggy:
                    pinggy.ConfigSaved();
                    break;
            }
        });
    }

    private void SetActive(string title)
    {
        foreach (var item in NatMenus)
        {
            // Every item is reassigned. Selecting the Ngrok title sets it true and sets the other
            // three false, so at most one title stays active.
            item.IsActive = item.Title == title;
            if (item.IsActive)
            {
                CurrentPage = item.PageView;
            }
        }
    }
}
