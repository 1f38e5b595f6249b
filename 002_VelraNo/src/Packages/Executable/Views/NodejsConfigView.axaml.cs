using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ViewModels;

namespace VelraNo.Views;

// Node.js settings page (DataContext: NodejsConfigViewModel) inside the config frame: Save → ConfigSaved, Reset → ConfigReseted.
public partial class NodejsConfigView : UserControl
{
    public NodejsConfigView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is NodejsConfigViewModel vm)
            {
                Frame.ShowButton(vm);
                Frame.OnResetedCommand = new RelayCommand(vm.ConfigReseted);
            }
        };
    }

    private void Frame_OnConfigSaved(object? sender, RoutedEventArgs e)
    {
        (DataContext as NodejsConfigViewModel)?.ConfigSaved();
    }
}
