using Avalonia.Controls;

namespace VelraNo.Views;

// Language runtime page (DataContext: LanguageViewModel).
public partial class LanguageView : UserControl
{
    public LanguageView()
    {
        InitializeComponent();
    }
}
