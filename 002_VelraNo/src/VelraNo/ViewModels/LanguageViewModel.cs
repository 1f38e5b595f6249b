using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// Language runtime page: the PHP and Node.js versions of the service list (AppSettings.Instance.AllServices) as
/// sub-items; selecting one opens its settings page (PhpPageViewModel / NodejsConfigViewModel).
/// Written for this program: LanagueViewModel.cs holds a page of another code base (see the README).
/// </summary>
public partial class LanguageViewModel : ViewModelBase
{
    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _phpVersionMenus = new();

    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _nodejsVersionMenus = new();

    [ObservableProperty]
    private object? _currentPage;

    public LanguageViewModel()
    {
        LoadMenus();
    }

    public override void OnPageActivated()
    {
        base.OnPageActivated();
        if (PhpVersionMenus.Count == 0 && NodejsVersionMenus.Count == 0)
        {
            LoadMenus();
        }
    }

    private void LoadMenus()
    {
        var services = AppSettings.Instance.AllServices.Where(s => s.IsShowOnList).OrderBy(s => s.SortId).ToList();
        PhpVersionMenus = new(services.Where(s => s.ServiceName == "php")
            .Select(s => new SubNavItemModel("", s.DisplayName, s.Category) { IsInstalled = s.IsInstalled }));
        NodejsVersionMenus = new(services.Where(s => s.ServiceName == "nodejs")
            .Select(s => new SubNavItemModel("", s.DisplayName, s.Category) { IsInstalled = s.IsInstalled }));
    }

    [RelayCommand]
    private void MenuItemSelected(SubNavItemModel? item)
    {
        if (item == null)
            return;

        foreach (var menu in PhpVersionMenus.Concat(NodejsVersionMenus))
            menu.IsActive = menu == item;

        if (item.PageView == null)
        {
            if (PhpVersionMenus.Contains(item))
            {
                var page = new PhpPageViewModel(item.Title);
                page.InitPage();
                item.PageView = page;
            }
            else
            {
                var page = new NodejsConfigViewModel(item.Title);
                page.InitPage();
                item.PageView = page;
            }
        }

        CurrentPage = item.PageView;
    }
}
