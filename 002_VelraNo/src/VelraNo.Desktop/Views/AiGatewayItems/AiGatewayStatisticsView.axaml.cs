using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace VelraNo.Views.AiGatewayItems
{
    // partial: the markup's generated InitializeComponent loads it and names its controls (ProviderTrendChart,
    // SourceProviderFilter, StatisticsGroupByFilter, TimeRangeFilter), as this file did by hand
    public partial class AiGatewayStatisticsView : UserControl
    {
        public AiGatewayStatisticsView()
        {
            // Passing true has the generated method load the markup first, so the named control
            // fields get filled.
            this.InitializeComponent(true);
        }
    }
}
