/*
 * Intro panel that hides itself when it is closed or explored, and after exploring calls the
 * constructor's callback, which is absent with the parameterless constructor.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayIntroView : UserControl
{
    private readonly Action? _onExplore;

    public AiGatewayIntroView()
    {
        InitializeComponent();
    }

    public AiGatewayIntroView(Action onExplore) : this()
    {
        _onExplore = onExplore;
    }

    private void CloseGuide_OnClick(object? sender, RoutedEventArgs e)
    {
        IsVisible = false;
    }

    private void ExploreButton_OnClick(object? sender, RoutedEventArgs e)
    {
        IsVisible = false;
        _onExplore?.Invoke();
    }
}
