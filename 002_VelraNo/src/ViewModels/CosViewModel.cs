using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels;

/// <summary>
/// COS page (MinIO object storage): the MinIO service's state with Start/Stop (as the Dashboard's cards start them),
/// its console link and its buckets (the top-level folders of its data path, as MinIO keeps them on one drive).
/// </summary>
public partial class CosViewModel : ViewModelBase
{
    public MinioConfigModel Config { get; } = new();

    /// <summary>The MinIO row of the services (its State follows the service manager).</summary>
    public ServiceItemModel? Service { get; } = AppSettings.Instance.AllServices?.FirstOrDefault(s => s.ServiceName == Constants.MINIO);

    /// <summary>Start/Stop of the Dashboard's service cards, given <see cref="Row"/>.</summary>
    public ServiceMonitorCardViewModel ServiceCommands { get; } = new();

    public ServiceVersionInfo Row => new() { Name = Service?.DisplayName ?? "MinIO" };

    public string ConsoleUrl => $"http://127.0.0.1:{Config.ConsolePort}";

    public ObservableCollection<string> Buckets { get; } = [];

    public CosViewModel()
    {
        Refresh();
    }

    [RelayCommand]
    private void Refresh()
    {
        Buckets.Clear();
        if (!Directory.Exists(Config.DataPath)) return;
        foreach (var bucket in Directory.GetDirectories(Config.DataPath).Select(Path.GetFileName).Where(n => !n!.StartsWith('.')).Order())
            Buckets.Add(bucket!);
    }

    [RelayCommand]
    private void OpenConsole() => UriHelper.OpenUriByUrl(ConsoleUrl);
}
