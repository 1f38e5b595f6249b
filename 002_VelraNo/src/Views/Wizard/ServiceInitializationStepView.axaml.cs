using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

public partial class ServiceInitializationStepView : UserControl
{
    public ServiceInitializationStepView()
    {
        InitializeComponent();
    }
}
