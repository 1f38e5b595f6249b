using System.Text.Json;
using System.Timers;
using Avalonia;
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using VelraNo.Core;
using VelraNo.Core.Abstractions.Services;
using VelraNo.Core.ViewModels;
using VelraNo.Models;
using VelraNo.Core.Abstractions.Helpers;

namespace VelraNo.ViewModels;

public partial class UserDetailsViewModel : ViewModelBase
{
    [ObservableProperty] private UserDetailsModel _data;
    [ObservableProperty] private bool _isStorageUnwritable;
    [ObservableProperty] private string _userPlan;
    [ObservableProperty] private string _memberSinceText;
    [ObservableProperty] private Bitmap? _avatarImageBitmap;
}
