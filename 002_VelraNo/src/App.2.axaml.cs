/*
 * Builds cut, copy and paste context-menu flyouts whose items take their header from a resource
 * and bind their command, enabled state and, optionally, visibility to the nearest
 * MultiStyleTextBox ancestor. The plain flyout shows the standard keyboard gestures. The themed
 * flyout applies control themes from application resources, shows no gestures and hides cut and
 * copy when they are unavailable. Both factories build every item through CreateEditItem, which
 * resolves its bindings with AncestorBinding.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Styling;
using VelraNo.Controls;

namespace VelraNo
{
    public partial class App : Application
    {
        private partial class ContextFlyouts
        {
            public static object CreateEditFlyout(IServiceProvider serviceProvider)
            {
                MenuFlyout flyout = new MenuFlyout();
                flyout.Items.Add(CreateEditItem(daa.eqy.CMj(), daa.eqy.CMK(), nameof(TextBox.CanCut), TextBox.CutGesture, false));
                flyout.Items.Add(CreateEditItem(daa.eqy.CMk(), daa.eqy.CML(), nameof(TextBox.CanCopy), TextBox.CopyGesture, false));
                flyout.Items.Add(CreateEditItem(daa.eqy.CMl(), daa.eqy.CMM(), nameof(TextBox.CanPaste), TextBox.PasteGesture, false));
                return flyout;
            }

            public static object CreateThemedEditFlyout(IServiceProvider serviceProvider)
            {
                MenuFlyout flyout = new MenuFlyout();
                // If there is no current application, or the resource is missing or not a
                // ControlTheme, the `as` cast sets this property to null.
                flyout.FlyoutPresenterTheme = Application.Current?.FindResource(daa.eqy.CMm()) as ControlTheme;
                flyout.ItemContainerTheme = Application.Current?.FindResource(daa.eqy.CMN()) as ControlTheme;
                flyout.Items.Add(CreateEditItem(daa.eqy.CMj(), daa.eqy.CMK(), nameof(TextBox.CanCut), null, true));
                flyout.Items.Add(CreateEditItem(daa.eqy.CMk(), daa.eqy.CML(), nameof(TextBox.CanCopy), null, true));
                // Paste passes false, so it stays visible but disabled, while cut and copy
                // disappear.
                flyout.Items.Add(CreateEditItem(daa.eqy.CMl(), daa.eqy.CMM(), nameof(TextBox.CanPaste), null, false));
                return flyout;
            }

            private static MenuItem CreateEditItem(object headerKey, string commandMethod, string availabilityProperty, KeyGesture gesture, bool hideWhenUnavailable)
            {
                MenuItem item = new MenuItem();
                // A resource observable keeps the header in step if the resource under that key
                // changes later.
                item.Bind(MenuItem.HeaderProperty, item.GetResourceObservable(headerKey));
                // The command name is a binding path on the ancestor text box, not a command
                // object.
                item.Bind(MenuItem.CommandProperty, AncestorBinding(commandMethod));
                item.Bind(InputElement.IsEnabledProperty, AncestorBinding(availabilityProperty));
                if (hideWhenUnavailable)
                {
                    item.Bind(Visual.IsVisibleProperty, AncestorBinding(availabilityProperty));
                }
                if (gesture != null)
                {
                    item.InputGesture = gesture;
                }
                return item;
            }

            /// <summary>
            /// Bindings built here resolve against the nearest MultiStyleTextBox above the item, so
            /// they have no source until the flyout sits under one.
            /// </summary>
            private static Binding AncestorBinding(string path)
            {
                return new Binding(path)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(MultiStyleTextBox)
                    }
                };
            }
        }
    }
}
