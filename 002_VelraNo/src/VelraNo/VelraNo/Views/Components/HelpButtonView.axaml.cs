using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using VelraNo.Utils;

namespace VelraNo.Views;

/// <summary>
/// 帮助按钮组件
/// Help button component for displaying help documentation links
/// </summary>
public partial class HelpButtonView : UserControl
{
    /// <summary>
    /// 文档URL属性
    /// Document URL property for help link
    /// </summary>
    public static readonly StyledProperty<string?> DocumentUrlProperty =
        AvaloniaProperty.Register<HelpButtonView, string?>(nameof(DocumentUrl));

    /// <summary>
    /// 构造函数
    /// Constructor
    /// </summary>
    public HelpButtonView()
    {
        // Loads the paired XAML markup for this control.
        InitializeComponent();
    }

    /// <summary>
    /// 获取或设置文档URL
    /// Gets or sets the document URL
    /// </summary>
    public string? DocumentUrl
    {
        get => GetValue(DocumentUrlProperty);
        set => SetValue(DocumentUrlProperty, value);
    }

    /// <summary>
    /// 处理帮助按钮点击事件
    /// Handles help button click events
    /// </summary>
    private void OnHelpButtonClick(object sender, RoutedEventArgs e)
    {
        // A null or empty URL makes the click do nothing rather than calling the browser launcher.
        if (!string.IsNullOrEmpty(DocumentUrl))
        {
            ProcessManager.OpenUrlInBrowser(DocumentUrl);
        }
    }
}
