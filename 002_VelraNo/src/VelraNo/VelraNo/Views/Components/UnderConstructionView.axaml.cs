using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace VelraNo.Views;

/// <summary>
/// 施工中视图组件
/// View component for displaying under construction status
/// </summary>
public partial class UnderConstructionView : UserControl
{
    /// <summary>
    /// 构造函数
    /// Constructor
    /// </summary>
    public UnderConstructionView()
    {
        // Only loads the XAML markup; this view has no behaviour of its own.
        InitializeComponent();
    }
}
