/*
 * User control that subscribes to its own Loaded event in the constructor and, once loaded, asks a
 * ServiceViewModel DataContext to load package data from an API.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Media;
using Avalonia.Threading;
using VelraNo.Models;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class ServiceView : UserControl
    {
        public ServiceView()
        {
            InitializeComponent();
            this.Loaded += ServiceView_Loaded;
        }

        private void ServiceView_Loaded(object? sender, RoutedEventArgs e)
        {
            // If DataContext is not a ServiceViewModel when Loaded fires, nothing is loaded;
            // Loaded can fire again if the control is re-added to the tree, which repeats the
            // load.
            if (this.DataContext is ServiceViewModel viewModel)
            {
                viewModel.LoadPackageDataFromApi();
            }
        }
    }
}
