using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

public partial class WelcomeStepView : UserControl
{
    public WelcomeStepView()
    {
        InitializeComponent();
    }
}
