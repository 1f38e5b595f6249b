/*
 * Declares two timeseries metrics and five chart states, with Loading as zero.
 */
namespace VelraNo.ViewModels.AiGatewayItems
{
    public enum TimeseriesMetric
    {
        Cost,
        Tokens,
    }

    public enum TimeseriesState
    {
        Loading,
        Failed,
        EmptyRange,
        NoData,
        Ready,
    }
}
