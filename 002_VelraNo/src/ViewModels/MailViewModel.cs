using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// Email delivery page (Mailpit): the Mailpit service's state with Start/Stop (as the Dashboard's cards start them) and
/// its web UI link (Mailpit's own address: its config sets no MP_UI_BIND_ADDR).
/// </summary>
public partial class MailViewModel : ViewModelBase
{
    public const string WebUiUrl = "http://127.0.0.1:8025";

    public MailpitConfigModel Config { get; } = new();

    /// <summary>The Mailpit row of the services (its State follows the service manager).</summary>
    public ServiceItemModel? Service { get; } = AppSettings.Instance.AllServices?.FirstOrDefault(s => s.ServiceName == Constants.MAILPIT);

    /// <summary>Start/Stop of the Dashboard's service cards, given <see cref="Row"/>.</summary>
    public ServiceMonitorCardViewModel ServiceCommands { get; } = new();

    public ServiceVersionInfo Row => new() { Name = Service?.DisplayName ?? "Mailpit" };

    public string Url => WebUiUrl;

    [RelayCommand]
    private void OpenUrl() => UriHelper.OpenUriByUrl(Url);
}
