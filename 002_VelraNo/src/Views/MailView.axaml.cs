using Avalonia.Controls;

namespace VelraNo.Views;

/// <summary>Email delivery page (Mailpit).</summary>
public partial class MailView : UserControl
{
    public MailView()
    {
        InitializeComponent();
    }
}
