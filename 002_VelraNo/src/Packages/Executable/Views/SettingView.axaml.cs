/*
 * Settings screen code-behind that does two things. Each time the control joins the visual tree,
 * it queues a LoadData call on its SettingViewModel at background priority. It also guards the
 * version combo boxes: picking a version that is not installed snaps the selection back to the
 * view model's current choice for that service. The combo handler matches the item's ServiceName
 * case-insensitively against a fixed set of names, and the three web servers share one selection
 * property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using Avalonia.Threading;
using Avalonia.VisualTree;
using VelraNo.ViewModels;
using VelraNo.Services;
using Avalonia.Animation;
using Avalonia.Media;
using Avalonia.Animation.Easings;
using Avalonia.Styling;
using Avalonia.Controls.Shapes;
using System.IO;
using Avalonia.Controls.Primitives;
using Avalonia.Platform.Storage;
using IOPath = System.IO.Path;
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.Media.Imaging;
using VelraNo.Helpers;
using Avalonia.Markup.Xaml;
using System.Timers;

namespace VelraNo.Views
{
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs on every attach to the visual tree, so LoadData runs again each time the view
        /// is reattached.
        /// </summary>
        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            
            // Forcefully execute LoadData() once the UI is constructed.
            Dispatcher.UIThread.Post(() => 
            {
                // Posting at Background priority lets queued higher-priority UI work such as
                // layout and rendering run first. If DataContext is still not a SettingViewModel
                // when the callback runs, nothing is loaded.
                if (this.DataContext is SettingViewModel viewModel)
                {
                    viewModel.LoadData();
                }
            }, DispatcherPriority.Background);
        }

        // Disable the "Available Version" option.
        private void ComboBox_SelectionChanged(object? sender, RoutedEventArgs e)
        {
            // The handler acts only when the new item is a VersionItem whose IsInstalled is false;
            // installed picks, a cleared selection and other item types pass through untouched.
            if (sender is ComboBox comboBox && comboBox.SelectedItem is VersionItem item && !item.IsInstalled)
            {
                if (this.DataContext is SettingViewModel viewModel)
                {
                    // ToLower makes the match case-insensitive, so "PHP" and "php" both reach the
                    // php case. A name outside this list falls out of the switch, and the
                    // uninstalled item stays selected.
                    switch (item.ServiceName.ToLower())
                    {
                        case "php":
                            // Assigning SelectedItem raises SelectionChanged again with the
                            // restored item, and the guard above lets it through when that item is
                            // installed.
                            comboBox.SelectedItem = viewModel.SelectedPHPVersion;
                            break;
                        case "nodejs":
                            comboBox.SelectedItem = viewModel.SelectedNodeJsVersion;
                            break;
                        case "python":
                            comboBox.SelectedItem = viewModel.SelectedPythonVersion;
                            break;
                        case "go":
                            comboBox.SelectedItem = viewModel.SelectedGoVersion;
                            break;
                        case "openjdk":
                            comboBox.SelectedItem = viewModel.SelectedOpenJDKVersion;
                            break;
                        case "netsdk":
                            comboBox.SelectedItem = viewModel.SelectedNetSDKVersion;
                            break;
                        case "ruby":
                            comboBox.SelectedItem = viewModel.SelectedRubyVersion;
                            break;
                        case "rust":
                            comboBox.SelectedItem = viewModel.SelectedRustVersion;
                            break;
                        case "mysql":
                            comboBox.SelectedItem = viewModel.SelectedMySQLVersion;
                            break;
                        case "mariadb":
                            comboBox.SelectedItem = viewModel.SelectedMariaDBVersion;
                            break;
                        case "postgresql":
                            comboBox.SelectedItem = viewModel.SelectedPostgreSQLVersion;
                            break;
                        case "mongodb":
                            comboBox.SelectedItem = viewModel.SelectedMongoDBVersion;
                            break;
                        case "sqlserver":
                            comboBox.SelectedItem = viewModel.SelectedDefaultSQLServerVersion;
                            break;
                        // Nginx, Apache and Caddy all revert to SelectedWebServer, so rejecting
                        // any of them restores the single active web server choice.
                        case "nginx":  
                        case "apache":
                        case "caddy":
                            comboBox.SelectedItem = viewModel.SelectedWebServer;
                            break;
                    }
                }
            }
        }
    }
}
