/*
 * Lets the user fill path fields of the bound Apache configuration by choosing a location in the
 * app's file picker, and supplies the Apache log level names. SelectFolder is exposed as
 * SelectFolderCommand, and its string parameter picks which ConfigModel path property receives the
 * chosen path.
 */
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Data.Converters;
using Avalonia.Media;
using VelraNo.Core;
using VelraNo.Core.Abstractions.Helpers;
using VelraNo.Core.Abstractions.Messaging;
using VelraNo.Core.Abstractions.Services;
using VelraNo.Core.FFI.Managers.Runtime;
using VelraNo.Core.FFI.Native;
using VelraNo.Core.ViewModels;
using VelraNo.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels;

public partial class ApacheConfigViewModel : ViewModelBase
{
    /// <summary>
    /// Sixteen names, ordered from least verbose (emerg) to most verbose (trace8).
    /// </summary>
    public string[] LogLevels { get; } = new string[]
    {
        "emerg", "alert", "crit", "error", "warn", "notice", "info", "debug", "trace1", "trace2", "trace3", "trace4", "trace5", "trace6", "trace7", "trace8",
    };

    [ObservableProperty] private ApacheConfigModel _configModel;

    [RelayCommand]
    public async Task SelectFolder(string? param = null)
    {
        var app = (App)Avalonia.Application.Current;
        var path = await app.OpenFilePicker(true);
        // A null result from the picker leaves every property unchanged.
        if (path != null)
        {
            if (param == "aliasPath")
            {
                ConfigModel.AliasPath = path;
            }
            else if (param == "accessLogPath")
            {
                ConfigModel.AccessLogPath = path;
            }
            else if (param == "sslKeyFile")
            {
                ConfigModel.SslKeyFile = path;
            }
            else if (param == "sslCertificateFile")
            {
                ConfigModel.SslCertificateFile = path;
            }
            else if (param == "errorLogPath")
            {
                ConfigModel.ErrorLogPath = path;
            }
            else
            {
                // Reached for a null or unrecognised parameter, so SelectFolder() with no argument
                // sets DocumentRoot.
                ConfigModel.DocumentRoot = path;
            }
        }
    }
}
