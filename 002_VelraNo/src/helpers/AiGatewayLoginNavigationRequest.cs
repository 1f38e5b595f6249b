using System;
using Avalonia.Controls;

namespace VelraNo.Helpers;

/// <summary>
/// Sent by an AI Gateway page whose feature is behind sign-in or the licence (the subscription accounts' gate):
/// the main window shows <see cref="Page"/> (login or upgrade prompt) as an overlay.
/// </summary>
public class AiGatewayLoginNavigationRequest
{
    public WeakReference? Source { get; private set; }
    public UserControl? Page { get; set; }

    public void SetSource(WeakReference source) => Source = source;
}
