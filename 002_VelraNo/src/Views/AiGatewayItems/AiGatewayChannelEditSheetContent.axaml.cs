/*
 * Code-behind that only loads XAML; the channel editor window creates it and assigns its
 * DataContext.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using VelraNo.Converters;
using VelraNo.ViewModels.AiGatewayItems;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace VelraNo.Views.AiGatewayItems
{
    public partial class AiGatewayChannelEditSheetContent : UserControl
    {
        public AiGatewayChannelEditSheetContent()
        {
            InitializeComponent();
        }
    }
}
