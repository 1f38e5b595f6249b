using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace VelraNo.Views;

/// <summary>
/// DNS 页面视图 / DNS Page View
/// 负责处理 DNS 页面的界面交互逻辑 / Responsible for handling the interface interaction logic of the DNS page
/// </summary>
[SuppressMessage("Performance", "CA1822:将成员标记为 static", Justification = "Method cannot be static when used as event handler")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public partial class DnsView : UserControl
{
    /// <summary>
    /// Only loads the paired XAML markup; the class has no other members.
    /// </summary>
    public DnsView()
    {
        InitializeComponent();
    }
}
