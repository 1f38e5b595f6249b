/*
 * User control code-behind; the constructor loads the XAML layout through InitializeComponent and
 * registers no handlers of its own.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Models;
using VelraNo.Helpers;
using Avalonia.Input;
using SkiaSharp;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Messaging;

namespace VelraNo.Views
{
    public partial class McpView : UserControl
    {
        public McpView()
        {
            InitializeComponent();
        }
    }
}
