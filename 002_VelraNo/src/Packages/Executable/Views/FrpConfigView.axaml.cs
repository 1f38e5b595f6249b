/*
 * Code-behind for a user control that loads its XAML layout and flips the IsExpandedExample flag
 * on its FrpConfigViewModel whenever a pointer presses the proxy protocol version element.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class FrpConfigView : UserControl
    {
		public FrpConfigView()
        {
            InitializeComponent();
        }

        private void ProxyProtocolVersion_Tapped(object sender, PointerPressedEventArgs e)
        {
			FrpConfigViewModel? vm = this.DataContext as FrpConfigViewModel;
			// If DataContext is not an FrpConfigViewModel, the press does nothing.
			if (vm != null) {
				// Each press toggles the flag, so two presses restore the starting state.
				vm.IsExpandedExample = !vm.IsExpandedExample;
			}
        }
	}
}
