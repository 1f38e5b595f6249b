/*
 * Window that loads its XAML layout and closes with a false result when its close button is
 * clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class UpdatePromptView : Window
    {
        public UpdatePromptView()
        {
            InitializeComponent();
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
			// Closing with false hands that value back to a caller awaiting ShowDialog on this
			// window.
			this.Close(false);
        }
    }
}
