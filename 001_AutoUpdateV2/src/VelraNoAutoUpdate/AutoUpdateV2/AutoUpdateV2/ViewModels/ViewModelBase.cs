/*
 * Shared base for view models; ViewLocator matches only instances of this type.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace AutoUpdate.ViewModels;

public class ViewModelBase : ObservableObject
{
}
