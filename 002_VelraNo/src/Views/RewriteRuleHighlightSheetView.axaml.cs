/*
 * Code-behind for the sheet that edits one section of a rewrite rule as highlighted configuration
 * text. The constructor loads an XSHD syntax definition from the app assets. When the DataContext
 * becomes a RewriteRuleEditViewModel, the editor is filled from HighlightEditorContent. Apply
 * writes the edited text back through ApplyHighlightEditorContent and then closes; Cancel closes
 * without writing anything.
 */
using System;
using System.IO;
using System.Xml;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using VelraNo.Utils;
using VelraNo.ViewModels;

namespace VelraNo.Views;

public partial class RewriteRuleHighlightSheetView : UserControl
{
    private const string HighlightDefinitionUri = "avares://VelraNo/Assets/Highlighting/NginxConf.xshd";

    public RewriteRuleHighlightSheetView()
    {
        InitializeComponent();
        LoadHighlighting();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is RewriteRuleEditViewModel viewModel)
        {
            // This runs on every DataContext change, so a new view model replaces any text already
            // in the editor.
            ConfigurationEditor.Text = viewModel.HighlightEditorContent;
        }
    }

    private void LoadHighlighting()
    {
        try
        {
            using var stream = AssetLoader.Open(new Uri(HighlightDefinitionUri));
            using var reader = XmlReader.Create(stream);
            ConfigurationEditor.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
        }
        catch (Exception ex)
        {
            // A load failure is only logged; the editor keeps working, only without syntax
            // colours.
            DebugLog.Log("[RewriteRuleHighlightSheetView] Failed to load highlight definition: " + ex.Message);
        }
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        (TopLevel.GetTopLevel(this) as Window)?.Close();
    }

    private void ApplyButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is RewriteRuleEditViewModel viewModel)
        {
            // A null editor text is passed on as an empty string.
            viewModel.ApplyHighlightEditorContent(ConfigurationEditor.Text ?? string.Empty);
        }

        (TopLevel.GetTopLevel(this) as Window)?.Close();
    }
}
