/*
 * Attached behavior that lets rows be reordered by dragging when their DataContext implements
 * IAiGatewayReorderableRouteRow. Setting IsReorderable to true hooks pointer and drag-drop
 * handlers onto the control. A left press records its position, a move past the threshold starts a
 * drag, and a drop onto another reorderable row asks the dragged row to move to that row's
 * DataContext. The dragged row is kept in a static field rather than in the transfer data, so all
 * controls share one drag at a time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using VelraNo.ViewModels.AiGatewayItems;
using System;
using System.Threading.Tasks;

namespace VelraNo.Views.AiGatewayItems;

public static class AiGatewayRouteDragDrop
{
    /// <summary>
    /// The format only marks the transfer as a route drag: its presence is checked, but the string
    /// payload is never read back.
    /// </summary>
    private static readonly DataFormat<string> RouteFormat = DataFormat.CreateStringApplicationFormat("velrano-ai-gateway-route");
    /// <summary>
    /// Set when a drag starts here and cleared in BeginDragAsync's finally block; the drop handlers
    /// read the source row from this field.
    /// </summary>
    private static IAiGatewayReorderableRouteRow? draggedRoute;
    /// <summary>
    /// Set when a drag starts, so the next pointer release is marked handled and does not reach the
    /// row's own handlers as a click.
    /// </summary>
    private static bool suppressNextClick;
    /// <summary>
    /// Distance along either axis that the pointer must move after a press before it becomes a
    /// drag.
    /// </summary>
    private const double DragThreshold = 4.0;

    public static readonly AttachedProperty<bool> IsReorderableProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("IsReorderable", typeof(AiGatewayRouteDragDrop));

    /// <summary>
    /// Press origin stored per control; null means no drag candidate, either because there was no
    /// left press or because the row could not be reordered.
    /// </summary>
    private static readonly AttachedProperty<Point?> PressedPositionProperty =
        AvaloniaProperty.RegisterAttached<Control, Point?>("PressedPosition", typeof(AiGatewayRouteDragDrop));

    public static void SetIsReorderable(Control control, bool value)
    {
        control.SetValue(IsReorderableProperty, value);
    }

    public static bool GetIsReorderable(Control control)
    {
        return control.GetValue(IsReorderableProperty);
    }

    static AiGatewayRouteDragDrop()
    {
        // A true value adds the handlers and any other value removes them. Pressed and released
        // use tunnel routing, so they run before child elements such as buttons can mark those
        // events handled.
        IsReorderableProperty.Changed.AddClassHandler<Control>((control, args) =>
        {
            if (args.GetNewValue<bool>() is true)
            {
                control.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
                control.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);
                control.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Bubble);
                control.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Bubble);
                control.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Bubble);
                control.AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Bubble);
                return;
            }

            control.RemoveHandler(InputElement.PointerPressedEvent, OnPointerPressed);
            control.RemoveHandler(InputElement.PointerReleasedEvent, OnPointerReleased);
            control.RemoveHandler(InputElement.PointerMovedEvent, OnPointerMoved);
            control.RemoveHandler(DragDrop.DragOverEvent, OnDragOver);
            control.RemoveHandler(DragDrop.DragLeaveEvent, OnDragLeave);
            control.RemoveHandler(DragDrop.DropEvent, OnDrop);
        });
    }

    private static void OnPointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs args)
    {
        if (sender is not Control control || !args.GetCurrentPoint(control).Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Only rows that currently allow reordering store an origin; for any other row the origin
        // is cleared, so a later move cannot start a drag.
        control.SetValue(PressedPositionProperty, GetRoute(control)?.CanReorder == true
            ? args.GetPosition(control)
            : null);
    }

    private static void OnPointerReleased(object? sender, Avalonia.Input.PointerReleasedEventArgs args)
    {
        if (sender is not Control control)
        {
            return;
        }

        control.SetValue(PressedPositionProperty, null);
        if (!suppressNextClick)
        {
            return;
        }

        suppressNextClick = false;
        args.Handled = true;
    }

    private static void OnPointerMoved(object? sender, Avalonia.Input.PointerEventArgs args)
    {
        if (sender is not Control control)
        {
            return;
        }

        if (control.GetValue(PressedPositionProperty) is not Point origin)
        {
            return;
        }

        // If the left button is no longer down, the stored press is stale, so it is cleared and no
        // drag starts.
        if (!args.GetCurrentPoint(control).Properties.IsLeftButtonPressed)
        {
            control.SetValue(PressedPositionProperty, null);
            return;
        }

        var position = args.GetPosition(control);
        // Example: with origin (10,10), a move to (13,12) differs by 3 and 2, both under 4, so
        // nothing happens; at (14,10) the X difference reaches 4 and the drag begins.
        if (Math.Abs(position.X - origin.X) < DragThreshold && Math.Abs(position.Y - origin.Y) < DragThreshold)
        {
            return;
        }

        // The origin is cleared before the reorder check, so one press can start at most one drag.
        control.SetValue(PressedPositionProperty, null);
        if (GetRoute(control) is not { CanReorder: true } route)
        {
            return;
        }

        suppressNextClick = true;
        // The drag is started without awaiting it, so this handler returns while the drag is still
        // running.
        _ = BeginDragAsync(control, route, args);
    }

    private static async Task BeginDragAsync(Control? control, IAiGatewayReorderableRouteRow route, Avalonia.Input.PointerEventArgs args)
    {
        draggedRoute = route;
        SetPseudoClass(control, ":dragging", true);
        // Pointer capture is released before the drag operation starts.
        args.Pointer.Capture(null);

        var dataTransfer = new DataTransfer();
        // The payload is only the row's type name; the real source row comes from draggedRoute.
        dataTransfer.Add(DataTransferItem.Create(RouteFormat, route.GetType().Name));

        try
        {
            // Awaits the whole drag; the finally block removes the dragging class and clears the
            // static source even if the drag throws.
            await DragDrop.DoDragDropAsync(args, dataTransfer, DragDropEffects.Move);
        }
        finally
        {
            SetPseudoClass(control, ":dragging", false);
            draggedRoute = null;
        }
    }

    private static void OnDragOver(object? sender, Avalonia.Input.DragEventArgs args)
    {
        if (sender is not Control control)
        {
            return;
        }

        var canDrop = CanDrop(control, args);
        // Marking the event handled stops it from bubbling on to reorderable ancestor rows, which
        // would otherwise recompute the effect.
        args.DragEffects = canDrop ? DragDropEffects.Move : DragDropEffects.None;
        SetPseudoClass(control, ":dragover", canDrop);
        args.Handled = true;
    }

    private static void OnDragLeave(object? sender, RoutedEventArgs args)
    {
        if (sender is Control control)
        {
            SetPseudoClass(control, ":dragover", false);
        }
    }

    private static void OnDrop(object? sender, Avalonia.Input.DragEventArgs args)
    {
        if (sender is not Control control)
        {
            return;
        }

        // The highlight is removed first, so it disappears whether or not the drop is accepted.
        SetPseudoClass(control, ":dragover", false);
        if (!CanDrop(control, args))
        {
            return;
        }

        args.DragEffects = DragDropEffects.Move;
        args.Handled = true;

        var sourceRoute = GetRoute(args);
        // The target is passed as the control's DataContext; TryMoveTo decides how the move is
        // applied, and its result is ignored.
        sourceRoute?.TryMoveTo(control.DataContext);
    }

    private static bool CanDrop(Control control, Avalonia.Input.DragEventArgs args)
    {
        var sourceRoute = GetRoute(args);
        // Source and target must both allow reordering, and a row dropped onto itself is rejected.
        if (sourceRoute is not { CanReorder: true })
        {
            return false;
        }

        if (GetRoute(control) is not { CanReorder: true } targetRoute)
        {
            return false;
        }

        return !ReferenceEquals(sourceRoute, targetRoute);
    }

    private static IAiGatewayReorderableRouteRow? GetRoute(Avalonia.Input.DragEventArgs args)
    {
        // A drag that did not start from this behavior lacks the format and yields null; otherwise
        // the row is taken from the static field, not from the transfer.
        if (!args.DataTransfer.Contains(RouteFormat))
        {
            return null;
        }

        return draggedRoute;
    }

    private static IAiGatewayReorderableRouteRow? GetRoute(Control control)
    {
        return control.DataContext as IAiGatewayReorderableRouteRow;
    }

    /// <summary>
    /// Accepts a null control so callers need no check; otherwise it adds the class when value is
    /// true and removes it when false.
    /// </summary>
    private static void SetPseudoClass(Control? control, string className, bool value)
    {
        if (control == null)
        {
            return;
        }

        control.Classes.Set(className, value);
    }
}
