using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;

namespace VelraNo.Views;

// PostgreSQL settings (DataContext: PostgreSQLConfigViewModel): Save → ValidAndSaveConfFile.
public partial class PostgreSQLConfigView : UserControl
{
    public PostgreSQLConfigView()
    {
        InitializeComponent();
    }

    private async void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is PostgreSQLConfigViewModel vm)
        {
            await vm.ValidAndSaveConfFile();
        }
    }
}
