/*
 * User control for the web service view that only loads its markup.
 */
using Avalonia.Controls;

namespace VelraNo.Views;

public partial class WebServiceView : UserControl
{
    public WebServiceView()
    {
        InitializeComponent();
    }
}
