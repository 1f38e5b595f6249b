/*
 * Expanded key view that exposes two static converters, which XAML can bind to pick the background
 * and foreground brushes of time buttons from a boolean.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using VelraNo.Converters;

namespace VelraNo.Views.AiGatewayItems;

public partial class AiGatewayKeyExpandView : UserControl
{
    public AiGatewayKeyExpandView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The true brush is a low-alpha tint and the false brush a faint black, so the two states
    /// differ only subtly.
    /// </summary>
    public static IValueConverter TimeButtonBackgroundConverter { get; } =
        new BooleanToBrushConverter
        {
            TrueBrush = new ImmutableSolidColorBrush(Color.FromArgb(0x1A, 0x00, 0x3B, 0x89)),
            FalseBrush = new ImmutableSolidColorBrush(Color.FromArgb(0x11, 0x00, 0x00, 0x00))
        };

    /// <summary>
    /// The true brush uses the same RGB as the background's true brush at full alpha, while the
    /// false brush has zero alpha.
    /// </summary>
    public static IValueConverter TimeButtonForegroundConverter { get; } =
        new BooleanToBrushConverter
        {
            TrueBrush = new ImmutableSolidColorBrush(Color.FromArgb(0xFF, 0x00, 0x3B, 0x89)),
            FalseBrush = new ImmutableSolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF))
        };
}
