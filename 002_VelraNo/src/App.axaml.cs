/*
 * Builds in code a ControlTheme for SearchBox. It sets base property setters bound to dynamic
 * resources, picks a context flyout by form factor, and installs a lazily built control template.
 * It then adds nested styles that react to classes and TextBox properties on the control. Resource
 * keys, class names and template part names all come from ThemeStrings. The template made by
 * BuildSearchBoxTemplate must therefore name its Border and TextBlock parts with the same strings,
 * or the nested selectors match nothing. Each template delegate falls back to the service provider
 * given here when it receives none.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Platform;
using Avalonia.Styling;
using VelraNo.Controls;

namespace VelraNo;

public partial class App : Application
{
    private partial class ThemeFactory
    {
        /// <summary>
        /// The service provider is used right away to read the form factor and resolve static
        /// resources. It is also captured by every template delegate below. The finished theme is
        /// returned typed as object.
        /// </summary>
        public static object BuildSearchBoxTheme(IServiceProvider serviceProvider)
        {
            var theme = new ControlTheme { TargetType = typeof(SearchBox) };

            // DynamicResourceExtension keeps each value tied to its resource key, so a later
            // change to that resource reaches the control. The caret brush reuses the foreground
            // key, so the caret always matches the text colour.
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.ForegroundKey())));
            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(ThemeStrings.BackgroundKey())));
            theme.Setters.Add(new Setter(TextBox.CaretBrushProperty, new DynamicResourceExtension(ThemeStrings.ForegroundKey())));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(ThemeStrings.BorderBrushKey())));
            theme.Setters.Add(new Setter(TextBox.SelectionBrushProperty, new DynamicResourceExtension(ThemeStrings.SelectionBrushKey())));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension(ThemeStrings.BorderThicknessKey())));
            theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension(ThemeStrings.CornerRadiusKey())));
            theme.Setters.Add(new Setter(Layoutable.MinHeightProperty, new DynamicResourceExtension(ThemeStrings.MinHeightKey())));
            theme.Setters.Add(new Setter(Layoutable.MinWidthProperty, new DynamicResourceExtension(ThemeStrings.MinWidthKey())));
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension(ThemeStrings.PaddingKey())));
            // A null FocusAdorner means no default focus adorner is drawn around the control.
            theme.Setters.Add(new Setter(Control.FocusAdornerProperty, null));
            // The ScrollViewer attached property is set on the SearchBox itself, so scroll input
            // that reaches the end of an inner scroller can pass on to an outer one.
            theme.Setters.Add(new Setter(ScrollViewer.IsScrollChainingEnabledProperty, true));

            // The desktop check runs first, so desktop wins if both options match. If neither
            // matches, the value stays null and the setter at the end clears ContextFlyout.
            object? contextFlyout = null;
            if (OnFormFactorExtension.ShouldProvideOption(serviceProvider, FormFactorType.Desktop))
            {
                // ProvideValue resolves the static resource now, at theme build time. The flyout
                // resource must already be reachable through serviceProvider, and later changes to
                // it are not picked up.
                contextFlyout = new StaticResourceExtension(ThemeStrings.DesktopContextFlyoutKey()).ProvideValue(serviceProvider);
            }
            else if (OnFormFactorExtension.ShouldProvideOption(serviceProvider, FormFactorType.Mobile))
            {
                contextFlyout = new StaticResourceExtension(ThemeStrings.MobileContextFlyoutKey()).ProvideValue(serviceProvider);
            }
            theme.Setters.Add(new Setter(Control.ContextFlyoutProperty, contextFlyout));

            // The template content is a factory delegate, so each SearchBox that applies the
            // template gets its own fresh visual tree rather than a shared one.
            var template = new ControlTemplate
            {
                Content = new Func<IServiceProvider?, object?>(provider => BuildSearchBoxTemplate(provider ?? serviceProvider))
            };
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, template));

            // First state
            var firstState = new Style { Selector = Selectors.Nesting(null).Class(ThemeStrings.FirstStateClass()) };
            // Nesting(null) stands for the control the theme is applied to. The Class call makes
            // this state apply only while the control carries that class.
            firstState.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.FirstStateForegroundKey())));

            // Template() moves the selector into the control's own template. Only the Border with
            // the border part name inside SearchBox's template is restyled, not any Border the
            // user places as content.
            var firstStateBorder = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(Border)).Name(ThemeStrings.BorderPartName())
            };
            firstStateBorder.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension(ThemeStrings.FirstStateBorderBackgroundKey())));
            firstStateBorder.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension(ThemeStrings.FirstStateBorderBrushKey())));
            firstState.Children.Add(firstStateBorder);

            // The Or selector lets this state recolour both the primary and the secondary text
            // parts. The second and third states recolour only the primary one.
            var firstStateText = new Style
            {
                Selector = Selectors.Or(
                    Selectors.Nesting(null).Template().OfType(typeof(TextBlock)).Name(ThemeStrings.TextPartName()),
                    Selectors.Nesting(null).Template().OfType(typeof(TextBlock)).Name(ThemeStrings.SecondaryTextPartName()))
            };
            firstStateText.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.FirstStateTextForegroundKey())));
            firstState.Children.Add(firstStateText);

            // All three state styles can match at once if a control has several state classes;
            // they set the same Border and TextBlock properties.
            theme.Children.Add(firstState);

            // Second state
            var secondState = new Style { Selector = Selectors.Nesting(null).Class(ThemeStrings.SecondStateClass()) };
            secondState.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.SecondStateForegroundKey())));

            var secondStateBorder = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(Border)).Name(ThemeStrings.BorderPartName())
            };
            secondStateBorder.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension(ThemeStrings.SecondStateBorderBrushKey())));
            secondStateBorder.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension(ThemeStrings.SecondStateBorderBackgroundKey())));
            secondState.Children.Add(secondStateBorder);

            var secondStateText = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(TextBlock)).Name(ThemeStrings.TextPartName())
            };
            secondStateText.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.SecondStateTextForegroundKey())));
            secondState.Children.Add(secondStateText);

            theme.Children.Add(secondState);

            // Third state
            var thirdState = new Style { Selector = Selectors.Nesting(null).Class(ThemeStrings.ThirdStateClass()) };
            thirdState.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.ThirdStateForegroundKey())));

            var thirdStateText = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(TextBlock)).Name(ThemeStrings.TextPartName())
            };
            thirdStateText.Setters.Add(new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension(ThemeStrings.ThirdStateTextForegroundKey())));
            thirdState.Children.Add(thirdStateText);

            // This state is the only one that also changes BorderThickness, taking it from a
            // resource instead of the base theme value.
            var thirdStateBorder = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(Border)).Name(ThemeStrings.BorderPartName())
            };
            thirdStateBorder.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension(ThemeStrings.ThirdStateBorderBackgroundKey())));
            thirdStateBorder.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension(ThemeStrings.ThirdStateBorderBrushKey())));
            thirdStateBorder.Setters.Add(new Setter(Border.BorderThicknessProperty, new DynamicResourceExtension(ThemeStrings.ThirdStateBorderThicknessKey())));
            thirdState.Children.Add(thirdStateBorder);

            theme.Children.Add(thirdState);

            // Border state
            var borderState = new Style
            {
                Selector = Selectors.Nesting(null).Class(ThemeStrings.BorderStateClass()).Template().OfType(typeof(Border)).Name(ThemeStrings.BorderPartName())
            };
            borderState.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension(ThemeStrings.BorderStateBorderBrushKey())));
            theme.Children.Add(borderState);

            // Secondary text cursor
            var secondaryTextCursor = new Style
            {
                Selector = Selectors.Nesting(null).Template().OfType(typeof(TextBlock)).Name(ThemeStrings.SecondaryTextPartName())
            };
            // Cursor.Parse runs once while the theme is built. One Cursor instance is shared by
            // every SearchBox using this theme. The name must parse as a standard cursor type, or
            // building the theme fails.
            secondaryTextCursor.Setters.Add(new Setter(InputElement.CursorProperty, Cursor.Parse(ThemeStrings.CursorName())));
            theme.Children.Add(secondaryTextCursor);

            // Secondary text visibility with floating watermark
            var secondaryTextVisible = new Style
            {
                Selector = Selectors.Nesting(null)
                    .PropertyEquals(TextBox.UseFloatingWatermarkProperty, true)
                    .Not(Selectors.Class(null, ThemeStrings.ExcludedClass()))
                    .Template().OfType(typeof(TextBlock)).Name(ThemeStrings.SecondaryTextPartName())
            };
            secondaryTextVisible.Setters.Add(new Setter(Visual.IsVisibleProperty, true));
            theme.Children.Add(secondaryTextVisible);

            // Inner right content
            var innerRight = new Style
            {
                Selector = Selectors.Nesting(null)
                    .Class(ThemeStrings.RightContentClass())
                    .PropertyEquals(TextBox.AcceptsReturnProperty, false)
                    .PropertyEquals(TextBox.IsReadOnlyProperty, false)
                    .Not(Selectors.OfType(null, typeof(SearchBox)).Class(ThemeStrings.ExcludedClass()))
            };
            // Right-side content is added only to single-line (AcceptsReturn false), editable
            // SearchBoxes that have the right-content class and not the excluded class. A
            // multi-line or read-only box gets none. Its content is built by a delegate for each
            // control, like the main template.
            innerRight.Setters.Add(new Setter(TextBox.InnerRightContentProperty, new Template
            {
                Content = new Func<IServiceProvider?, object?>(provider => BuildInnerRightContent(provider ?? serviceProvider))
            }));
            theme.Children.Add(innerRight);

            // Alternate inner right content
            var alternateInnerRight = new Style
            {
                Selector = Selectors.Nesting(null)
                    .Class(ThemeStrings.AlternateRightContentClass())
                    .PropertyEquals(TextBox.AcceptsReturnProperty, false)
                    .PropertyEquals(TextBox.IsReadOnlyProperty, false)
                    .Class(ThemeStrings.ThirdStateClass())
                    .Not(Selectors.OfType(null, typeof(SearchBox)).Class(ThemeStrings.ExcludedClass()))
            };
            // This selector repeats the right-content conditions but needs the alternate class
            // plus the third-state class. When it and the style above both match, both set
            // InnerRightContent, and this later child is the one that shows.
            alternateInnerRight.Setters.Add(new Setter(TextBox.InnerRightContentProperty, new Template
            {
                Content = new Func<IServiceProvider?, object?>(provider => BuildAlternateInnerRightContent(provider ?? serviceProvider))
            }));
            theme.Children.Add(alternateInnerRight);

            // Inner left content
            var innerLeft = new Style
            {
                Selector = Selectors.Nesting(null)
                    .Class(ThemeStrings.LeftContentClass())
                    .PropertyEquals(TextBox.AcceptsReturnProperty, false)
                    .PropertyEquals(TextBox.IsReadOnlyProperty, false)
            };
            // Unlike the right-side styles, there is no excluded-class test here. Only the
            // left-content class, single-line and editable conditions decide whether left content
            // is added.
            innerLeft.Setters.Add(new Setter(TextBox.InnerLeftContentProperty, new Template
            {
                Content = new Func<IServiceProvider?, object?>(provider => BuildInnerLeftContent(provider ?? serviceProvider))
            }));
            theme.Children.Add(innerLeft);

            // The theme is complete only after all nested styles have been added.
            return theme;
        }
    }
}
