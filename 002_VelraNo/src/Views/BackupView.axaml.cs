/*
 * Code-behind that only loads the view's XAML-defined content.
 */
using Avalonia.Controls;

namespace VelraNo.Views;

public partial class BackupView : UserControl
{
    public BackupView()
    {
        InitializeComponent();
    }
}
