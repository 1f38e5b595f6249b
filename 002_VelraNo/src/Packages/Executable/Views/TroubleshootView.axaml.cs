/*
 * User control code-behind whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Services;
using VelraNo.ViewModels;
using System.IO.Compression;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class TroubleshootView : UserControl
    {
        public TroubleshootView()
        {
            InitializeComponent();
        }
	}
}
