/*
 * Holds the avatar card's state: nickname, plan name, plan and diamond colours as strings, and a
 * nullable avatar bitmap. Each is an observable property that raises PropertyChanged when set.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Media;
using VelraNo.Core.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media.Imaging;
using VelraNo.Core.ViewModels;
using VelraNo.Core.Abstractions.Services;

namespace VelraNo.ViewModels;

public partial class UserAvatarViewModel : ViewModelBase
{
    [ObservableProperty] private string _userNickname;
    [ObservableProperty] private string _userPlan;
    [ObservableProperty] private string _userPlanColor;
    [ObservableProperty] private string _userPlanDiamondColor;
    [ObservableProperty] private Bitmap? _userAvatar;
}
