using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

public partial class InstallationStepView : UserControl
{
    public InstallationStepView()
    {
        InitializeComponent();
    }
}
