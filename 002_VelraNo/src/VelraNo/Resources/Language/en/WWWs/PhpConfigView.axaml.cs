using Avalonia.Controls;

namespace VelraNo.Views;

// PHP settings form (DataContext: PhpConfigViewModel). The original body looked its item up in another
// program's package tree (VelraNo.Core.WWW, PhpWWW, WWWs, PhpConfigViewModel.Key), none of which exists here.
public partial class PhpConfigView : UserControl
{
    public PhpConfigView()
    {
        // Loads the AXAML markup; the named controls exist only after this call.
        this.InitializeComponent();
    }
}
