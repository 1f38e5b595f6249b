/*
 * User control code-behind whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Net.NetworkInformation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class NatView : UserControl
    {
        public NatView()
        {
            InitializeComponent();
        }
    }
}
