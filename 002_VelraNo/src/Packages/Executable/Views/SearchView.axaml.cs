/*
 * User control code-behind; the constructor only loads the XAML layout via InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using VelraNo.Services;

namespace VelraNo.Views
{
    public partial class SearchView : UserControl
    {
        public SearchView()
        {
            InitializeComponent();
        }
    }
}
