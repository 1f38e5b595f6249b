/*
 * Holds the PHP config page's data and the fixed list of memory limit choices. Its Key is built
 * from _packageKey and ConfigModel.Key, the same way as on the Node.js page.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Core.Package;
using VelraNo.Messenger;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels.Internal;

namespace VelraNo.ViewModels;

public partial class PhpConfigViewModel : BasePageViewModel
{
    public override string Key =>
        ConfigModel == null ? string.Empty : $"{_packageKey}#{ConfigModel.Key}";

    [ObservableProperty]
    private PhpConfigDataModel _phpConfigData = new();
    /// <summary>
    /// Each entry pairs a display label with the value written to PHP's memory_limit. "-1" means no
    /// limit there, and the "M" suffix means megabytes.
    /// </summary>
    public ObservableCollection<ComboItemModel<string>> MemoryLimitList { get; } = new()
    {
        new("无限制", "-1"),
        new("128MB", "128M"),
        new("256MB", "256M"),
        new("512MB", "512M"),
        new("1024MB", "1024M"),
        new("2048MB", "2048M"),
        new("3072MB", "3072M"),
        new("4096MB", "4096M"),
        new("5120MB", "5120M"),
        new("6144MB", "6144M"),
        new("7168MB", "7168M"),
        new("8192MB", "8192M"),
        new("16384MB", "16384M"),
        new("32768MB", "32768M"),
    };
}
