using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;

namespace VelraNo.Views;

// Memcached settings (DataContext: MemcachedConfigViewModel): Save → ValidAndSaveConfFile.
public partial class MemcachedConfigView : UserControl
{
    public MemcachedConfigView()
    {
        InitializeComponent();
    }

    private async void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MemcachedConfigViewModel vm)
        {
            await vm.ValidAndSaveConfFile();
        }
    }
}
