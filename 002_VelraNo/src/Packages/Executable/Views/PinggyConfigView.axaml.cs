/*
 * User control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class PinggyConfigView : UserControl
    {
        public PinggyConfigView()
        {
            InitializeComponent();
        }

    }
}
