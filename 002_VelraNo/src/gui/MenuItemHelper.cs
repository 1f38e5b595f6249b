using Avalonia;
using Avalonia.Controls;

namespace VelraNo
{
    /// <summary>
    /// Attached property that carries the tray command name of a <see cref="NativeMenuItem"/>
    /// (read by App.TrayMenu_NativeMenuItemClick / TrayMenuItem_Click).
    /// </summary>
    public class MenuItemHelper
    {
        public static readonly AttachedProperty<string?> CommandProperty =
            AvaloniaProperty.RegisterAttached<MenuItemHelper, NativeMenuItem, string?>("Command");

        public static void SetCommand(NativeMenuItem obj, string? value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static string? GetCommand(NativeMenuItem obj)
        {
            return obj.GetValue(CommandProperty);
        }
    }
}
