/*
 * Registers an Avalonia attached property named ServiceType that only a NativeMenuItem can host,
 * and exposes the static get and set accessors that Avalonia's attached-property pattern pairs
 * with it.
 */
using Avalonia;
using Avalonia.Controls;

namespace VelraNo {
    internal class NativeMenuItemHelper
    {
        /// <summary>
        /// The value is typed as object and defaults to null, so callers must cast what
        /// GetServiceType returns.
        /// </summary>
        public static readonly AttachedProperty<object?> ServiceTypeProperty =
            AvaloniaProperty.RegisterAttached<NativeMenuItemHelper, NativeMenuItem, object?>("ServiceType");

        public static void SetServiceType(NativeMenuItem obj, object? value)
        {
            obj.SetValue(ServiceTypeProperty, value);
        }

        public static object? GetServiceType(NativeMenuItem obj)
        {
            return obj.GetValue(ServiceTypeProperty);
        }
    }
}
