using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;

namespace VelraNo.Views;

// MongoDB settings (DataContext: MongoDBConfigViewModel): Save → ValidAndSaveConfFile.
public partial class MongoDBConfigView : UserControl
{
    public MongoDBConfigView()
    {
        InitializeComponent();
    }

    private async void Save_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MongoDBConfigViewModel vm)
        {
            await vm.ValidAndSaveConfFile();
        }
    }
}
