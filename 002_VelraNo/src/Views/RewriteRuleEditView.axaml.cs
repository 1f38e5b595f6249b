/*
 * Code-behind for the rewrite rule editor, which opens modal sheets that share the editor's own
 * view model. Each handler first checks for a RewriteRuleEditViewModel DataContext and a hosting
 * Window. It then calls a Prepare method on the view model and shows the sheet as a dialog owned
 * by that window, with the same view model as its DataContext. The sheet therefore reads and
 * writes the state the editor just prepared.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;

namespace VelraNo.Views;

public partial class RewriteRuleEditView : UserControl
{
    public RewriteRuleEditView()
    {
        InitializeComponent();
    }

    private async void HighlightLocationButton_Click(object? sender, RoutedEventArgs e)
    {
        await OpenHighlightEditorAsync(RewriteRuleEditViewModel.EditorSection.Location);
    }

    private async void HighlightServerButton_Click(object? sender, RoutedEventArgs e)
    {
        await OpenHighlightEditorAsync(RewriteRuleEditViewModel.EditorSection.Server);
    }

    private async void DuplicateRuleButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not RewriteRuleEditViewModel viewModel)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this) is not Window owner)
        {
            return;
        }

        viewModel.PrepareDuplicate();

        var dialog = new RewriteRuleDuplicateSheetWindow
        {
            DataContext = viewModel
        };

        await dialog.ShowDialog(owner);

        // DuplicatedRuleId is read only after the dialog closes. When it holds a value, the editor
        // asks to open the new rule under the same web server.
        if (viewModel.DuplicatedRuleId.HasValue)
        {
            viewModel.RequestOpenRule(viewModel.WebServer, viewModel.DuplicatedRuleId.Value);
        }
    }

    /// <summary>
    /// The two highlight buttons differ only in which EditorSection, Location or Server, they pass
    /// here.
    /// </summary>
    private async Task OpenHighlightEditorAsync(RewriteRuleEditViewModel.EditorSection section)
    {
        if (DataContext is not RewriteRuleEditViewModel viewModel)
        {
            return;
        }

        if (TopLevel.GetTopLevel(this) is not Window window)
        {
            return;
        }

        viewModel.PrepareHighlightEditor(section);

        var dialog = new RewriteRuleHighlightSheetWindow
        {
            DataContext = viewModel
        };

        await dialog.ShowDialog(window);
    }
}
