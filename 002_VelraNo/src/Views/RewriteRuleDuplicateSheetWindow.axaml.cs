/*
 * Window that hosts the duplicate-rule sheet and only loads its markup.
 */
using Avalonia.Controls;

namespace VelraNo.Views;

public partial class RewriteRuleDuplicateSheetWindow : Window
{
    public RewriteRuleDuplicateSheetWindow()
    {
        InitializeComponent();
    }
}
