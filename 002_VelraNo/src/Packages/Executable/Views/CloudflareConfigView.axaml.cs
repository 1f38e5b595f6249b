/*
 * User control code-behind whose constructor only loads the matching XAML layout through
 * InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class CloudflareConfigView : UserControl
    {
        public CloudflareConfigView()
        {
            InitializeComponent();
        }
	}
}
