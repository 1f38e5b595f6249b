using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using LiveChartsCore.SkiaSharpView.Avalonia;

namespace VelraNo.Views.AiGatewayItems
{
    public class AiGatewayStatisticsView : UserControl
    {
        public AiGatewayStatisticsView()
        {
            this.InitializeComponent(true);
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            
            // Get UI controls after loading
            ProviderTrendChart = this.FindControl<CartesianChart>("ProviderTrendChart");
            SourceProviderFilter = this.FindControl<ComboBox>("SourceProviderFilter");
            StatisticsGroupByFilter = this.FindControl<ComboBox>("StatisticsGroupByFilter");
            TimeRangeFilter = this.FindControl<ComboBox>("TimeRangeFilter");
        }
        
        // Explicitly declare UI controls as fields
        internal CartesianChart? ProviderTrendChart;
        internal ComboBox? SourceProviderFilter;
        internal ComboBox? StatisticsGroupByFilter;
        internal ComboBox? TimeRangeFilter;
    }
}
