/*
 * Observable user name and email; setting either raises PropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class UserDetailsModel : ObservableObject
{
    [ObservableProperty] private string _name;
    [ObservableProperty] private string _email;
}
