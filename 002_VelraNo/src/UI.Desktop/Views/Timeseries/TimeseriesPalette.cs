/*
 * Supplies series colours for the time-series charts. There are two fixed hex lists, one per
 * theme, each parsed once into Skia colours. A colour is picked by slot index and by whether the
 * theme is dark.
 */
using System.Linq;
using Avalonia;
using Avalonia.Styling;
using SkiaSharp;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// 时序图表 series 配色板。
/// </summary>
public static class TimeseriesPalette
{
    public static readonly string[] Light =
    [
        "#0A3CFF", "#009F40", "#EA217A", "#E70063", "#3F7418", "#7C59A4",
        "#BC4037", "#993F01", "#28459F",
    ];

    public static readonly string[] Dark =
    [
        "#0A3CFF", "#009F40", "#9A3FF3", "#93C5FC", "#3F7418", "#FF9DD7",
        "#BC4037", "#427EE6", "#428617",
    ];

    private static readonly SKColor[] LightColors = Light.Select(SKColor.Parse).ToArray();
    private static readonly SKColor[] DarkColors = Dark.Select(SKColor.Parse).ToArray();

    /// <summary>
    /// True only when an Application exists and its actual theme variant is Dark; otherwise it is
    /// false.
    /// </summary>
    public static bool IsDarkTheme => Application.Current?.ActualThemeVariant == ThemeVariant.Dark;

    // slot 越界回退 slot0
    public static SKColor Resolve(int slot, bool isDark)
    {
        // Both palettes have nine entries, so slots 0 to 8 map directly to a colour.
        var palette = isDark ? DarkColors : LightColors;
        return slot >= 0 && slot < palette.Length ? palette[slot] : palette[0];
    }
}
