/*
 * Code-behind for the AI page. It builds the controls declared in XAML. The model group button
 * shows or hides the model list by flipping the named control's visibility directly, without going
 * through the view model.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Search;
using Avalonia.Controls.Documents;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.Platform;
using Avalonia;
using VelraNo.ViewModels;
using VelraNo.Services;
using Avalonia.Media.Imaging;
using VelraNo.Components;
using Avalonia.Svg.Skia;

namespace VelraNo.Views;

/// <summary>
/// AI 页面。
/// </summary>
public partial class AiView : UserControl
{
    /// <summary>
    /// 构造函数。
    /// </summary>
    public AiView()
    {
        InitializeComponent();
    }

    private void groupModelButtonClicked(object sender, RoutedEventArgs e)
    {
        OllamaModelList.IsVisible = ! OllamaModelList.IsVisible;
    }
}
