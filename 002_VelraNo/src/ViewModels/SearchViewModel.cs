using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// Search page (Meilisearch): the Meilisearch service's state with Start/Stop (as the Dashboard's cards start them),
/// its address and its config file.
/// </summary>
public partial class SearchViewModel : ViewModelBase
{
    public MeilisearchConfigModel Config { get; } = new();

    /// <summary>The Meilisearch row of the services (its State follows the service manager).</summary>
    public ServiceItemModel? Service { get; } = AppSettings.Instance.AllServices?.FirstOrDefault(s => s.ServiceName == Constants.MEILISEARCH);

    /// <summary>Start/Stop of the Dashboard's service cards, given <see cref="Row"/>.</summary>
    public ServiceMonitorCardViewModel ServiceCommands { get; } = new();

    public ServiceVersionInfo Row => new() { Name = Service?.DisplayName ?? "Meilisearch" };

    // the address the config template writes (http_addr; port 7700 when none is set)
    public string Url => $"http://{Config.ListenAddress}:{(string.IsNullOrEmpty(Config.Port) ? "7700" : Config.Port)}";

    public string ConfigFile => PathConvertor.CreateAndGetFullFilePathForConfig("etc/meilisearch/meilisearch.conf");

    [RelayCommand]
    private void OpenUrl() => UriHelper.OpenUriByUrl(Url);
}
