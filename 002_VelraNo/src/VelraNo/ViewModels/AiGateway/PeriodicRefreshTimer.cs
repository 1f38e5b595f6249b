using System;
using Avalonia.Threading;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>A page's auto-refresh: calls the tick on the UI thread every interval until stopped.</summary>
internal interface IPeriodicRefreshTimer
{
    void Start(TimeSpan interval, Action tick);
    void Stop();
}

internal sealed class DispatcherPeriodicRefreshTimer : IPeriodicRefreshTimer
{
    private DispatcherTimer? _timer;

    public void Start(TimeSpan interval, Action tick)
    {
        Stop();
        _timer = new DispatcherTimer { Interval = interval };
        _timer.Tick += (_, _) => tick();
        _timer.Start();
    }

    public void Stop()
    {
        _timer?.Stop();
        _timer = null;
    }
}
