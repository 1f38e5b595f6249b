/*
 * Code-behind for a view whose constructor only loads its markup.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace VelraNo.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
