using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ViewModels;

namespace VelraNo.Views;

// PHP settings page (DataContext: PhpPageViewModel) inside the config frame: Save → ConfigSaved, Reset → ConfigReseted.
public partial class PhpPageView : UserControl
{
    public PhpPageView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is PhpPageViewModel vm)
            {
                Frame.ShowButton(vm);
                Frame.OnResetedCommand = new RelayCommand(vm.ConfigReseted);
            }
        };
    }

    private void Frame_OnConfigSaved(object? sender, RoutedEventArgs e)
    {
        (DataContext as PhpPageViewModel)?.ConfigSaved();
    }
}
