/*
 * Two chart groups, Bars and Lines; Bars is zero, the default.
 */
namespace VelraNo.Views.AiGatewayItems
{
    public enum TimeseriesChartGroup
    {
        Bars,
        Lines,
    }
}
