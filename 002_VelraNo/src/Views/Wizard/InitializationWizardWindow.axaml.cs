using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

/// <summary>The setup wizard of the first start (InitializationWizardViewModel); App closes it on CloseWizardWindowMessage.</summary>
public partial class InitializationWizardWindow : Window
{
    public InitializationWizardWindow()
    {
        InitializeComponent();
    }
}
