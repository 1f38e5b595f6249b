/*
 * Code-behind for the duplicate-rule sheet. Cancel closes the hosting window. Duplicate asks the
 * RewriteRuleEditViewModel in DataContext to duplicate the rule, and closes the window only when
 * that call reports success.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;

namespace VelraNo.Views;

public partial class RewriteRuleDuplicateSheetView : UserControl
{
    public RewriteRuleDuplicateSheetView()
    {
        InitializeComponent();
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        (TopLevel.GetTopLevel(this) as Window)?.Close();
    }

    private void DuplicateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not RewriteRuleEditViewModel viewModel)
        {
            return;
        }

        // On a false result the sheet stays open and the view model is left to show why.
        if (viewModel.DuplicateRule())
        {
            (TopLevel.GetTopLevel(this) as Window)?.Close();
        }
    }
}
