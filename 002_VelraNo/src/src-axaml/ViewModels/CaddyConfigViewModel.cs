/*
 * Exposes a CaddyConfigModel as the observable ConfigModel property, so replacing the whole model
 * raises PropertyChanged for views bound to it.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Core;
using VelraNo.Core.Abstractions.Services;
using VelraNo.Core.ViewModels;
using VelraNo.Models;

namespace VelraNo.ViewModels;

public partial class CaddyConfigViewModel : ViewModelBase
{
    [ObservableProperty] private CaddyConfigModel _configModel;
}
