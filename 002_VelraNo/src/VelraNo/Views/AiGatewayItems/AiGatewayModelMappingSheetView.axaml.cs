/*
 * Code-behind for a model-mapping sheet. Close and Cancel both raise CloseRequested and leave the
 * closing to the host. Starter buttons copy their string CommandParameter into the editor's source
 * pattern or target model. Each editor handler does nothing when the DataContext is not the sheet
 * view model, its Editor is null, or the parameter is not a string.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayModelMappingSheetView : UserControl
{
    public event EventHandler? CloseRequested;

    /// <summary>
    /// Read from DataContext on every access, so it is null when there is no DataContext or it is
    /// of another type.
    /// </summary>
    private AiGatewayModelMappingSheetViewModel? ViewModel =>
        DataContext as AiGatewayModelMappingSheetViewModel;

    public AiGatewayModelMappingSheetView()
    {
        InitializeComponent();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
        => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void OnCancelClick(object? sender, RoutedEventArgs e)
        => CloseRequested?.Invoke(this, EventArgs.Empty);

    private void OnStarterPatternClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string pattern && ViewModel?.Editor is { } editor)
        {
            editor.SourceModelPattern = pattern;
        }
    }

    private void OnStarterTargetClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.CommandParameter is string target && ViewModel?.Editor is { } editor)
        {
            editor.TargetModel = target;
        }
    }

    /// <summary>
    /// Only sets ChannelId to null on the editor; the other editor fields are left as they are.
    /// </summary>
    private void OnExactChannelScopeClick(object? sender, RoutedEventArgs e)
    {
        if (ViewModel?.Editor is { } editor)
        {
            editor.ChannelId = null;
        }
    }
}
