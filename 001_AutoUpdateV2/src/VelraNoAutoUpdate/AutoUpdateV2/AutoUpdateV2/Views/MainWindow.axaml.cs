/*
 * Main window that resolves its data context from App.ServiceProvider once it has loaded. This
 * builds MainViewViewModel and so starts the update.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AutoUpdate.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace AutoUpdate.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        DataContext = App.ServiceProvider?.GetRequiredService<MainViewViewModel>();
    }
}
