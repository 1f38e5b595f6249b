/*
 * Observable name and enabled flag for one Apache module.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class ApacheModul : ObservableObject
{
    [ObservableProperty] private string _name;
    [ObservableProperty] private bool _isEnabled;
}
