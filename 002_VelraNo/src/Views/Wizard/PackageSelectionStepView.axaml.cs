using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

public partial class PackageSelectionStepView : UserControl
{
    public PackageSelectionStepView()
    {
        InitializeComponent();
    }
}
