/*
 * User control code-behind that loads its XAML layout; its visual-tree attach override does
 * nothing beyond calling the base implementation.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Platform.Storage;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using VelraNo.Helpers;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class SslView : UserControl
    {
        public SslView()
        {
            InitializeComponent();
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            // Calling base keeps Avalonia's own attach handling in place.
            base.OnAttachedToVisualTree(e);
        }
    }
}
