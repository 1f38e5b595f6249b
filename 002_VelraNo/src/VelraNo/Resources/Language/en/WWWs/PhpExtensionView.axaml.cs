using Avalonia.Controls;

namespace VelraNo.Views;

// PHP extensions, Xdebug and Opcache (DataContext: PhpExtensionViewModel).
public partial class PhpExtensionView : UserControl
{
    public PhpExtensionView()
    {
        InitializeComponent();
    }
}
