/*
 * Window that hosts the highlight editing sheet and only loads its markup.
 */
using Avalonia.Controls;

namespace VelraNo.Views;

public partial class RewriteRuleHighlightSheetWindow : Window
{
    public RewriteRuleHighlightSheetWindow()
    {
        InitializeComponent();
    }
}
