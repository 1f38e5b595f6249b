using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace VelraNo.Views;

/// <summary>
/// 设备监控视图
/// Equipment Monitor View
/// </summary>
public partial class EquipmentMonitorView : UserControl
{
    /// <summary>
    /// 初始化设备监控视图
    /// Initialize Equipment Monitor View
    /// </summary>
    public EquipmentMonitorView()
    {
        // Only loads the XAML markup; the view has no logic of its own.
        InitializeComponent();
    }
}
