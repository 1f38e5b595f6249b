/*
 * Holds the user details screen's state: the UserDetailsModel, a storage-unwritable flag, plan
 * text, member-since text and a nullable avatar bitmap. Each is generated as an observable
 * property.
 */
using System.Text.Json;
using System.Timers;
using Avalonia;
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelraNo.Models;

namespace VelraNo.ViewModels;

public partial class UserDetailsViewModel : ViewModelBase
{
    [ObservableProperty] private UserDetailsModel _data;
    [ObservableProperty] private bool _isStorageUnwritable;
    [ObservableProperty] private string _userPlan;
    [ObservableProperty] private string _memberSinceText;
    [ObservableProperty] private Bitmap? _avatarImageBitmap;
}
