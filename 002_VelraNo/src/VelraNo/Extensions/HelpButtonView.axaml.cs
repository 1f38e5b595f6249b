/*
 * Code-behind for a user control, whose constructor loads its markup through InitializeComponent.
 */
using Avalonia.Controls;

namespace VelraNo;

public partial class HelpButtonView : UserControl
{
    public HelpButtonView()
    {
        InitializeComponent();
    }
}
