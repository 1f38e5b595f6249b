/*
 * Code-behind for a view whose constructor only loads its markup; the class declares no other
 * members or handlers.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Interactivity;

namespace VelraNo.Views;

[SuppressMessage("Performance", "CA1822:将成员标记为 static", Justification = "false positive")]
[SuppressMessage("ReSharper", "UnusedMember.Global")]
public partial class CosView : UserControl
{
    public CosView()
    {
        InitializeComponent();
    }
}
