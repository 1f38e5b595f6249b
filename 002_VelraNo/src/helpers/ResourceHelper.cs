using Avalonia;
using Avalonia.Media;
using Avalonia.Styling;

namespace VelraNo.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The colour resource <paramref name="key"/> of the application (for the current theme variant);
        /// a brush resource gives its colour. Transparent when there is no application or no such resource.
        /// </summary>
        public static Color GetColorResource(string key)
        {
            var app = Application.Current;
            if (app == null)
            {
                return Colors.Transparent;
            }

            ThemeVariant? theme = app.ActualThemeVariant;
            if (app.TryGetResource(key, theme, out var value) || app.TryGetResource(key, null, out value))
            {
                switch (value)
                {
                    case Color color:
                        return color;
                    case ISolidColorBrush brush:
                        return brush.Color;
                }
            }

            return Colors.Transparent;
        }
    }
}
