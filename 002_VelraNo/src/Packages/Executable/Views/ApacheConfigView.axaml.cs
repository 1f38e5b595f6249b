/*
 * Code-behind for a user control; its constructor only loads the XAML layout through
 * InitializeComponent and attaches no handlers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using VelraNo.Services;
using VelraNo.ViewModels;
using System.Net.Http;

namespace VelraNo.Views
{
    public partial class ApacheConfigView : UserControl
    {
        public ApacheConfigView()
        {
            InitializeComponent();
        }
	}
}
