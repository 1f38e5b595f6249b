using Avalonia.Controls;

namespace VelraNo.Views.Wizard;

public partial class CompletionStepView : UserControl
{
    public CompletionStepView()
    {
        InitializeComponent();
    }
}
