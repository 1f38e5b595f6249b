/*
 * Builds in code the Avalonia control theme for IconButton: base setters, a control template and
 * transitions, then nested styles that restyle the template's ContentPresenter for pointer-over,
 * pressed and disabled states and for a variant class. PresenterStyle builds each of those nested
 * styles, and ResourceSetter links each brush and size to a resource key. The state styles are
 * added in a fixed order, and that order decides which one wins when several classes are set at
 * once.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using VelraNo.Controls;

namespace VelraNo
{
    public partial class App : Application
    {
        /// <summary>
        /// Returns a new theme on each call. Every resource-backed value is looked up when the
        /// theme is applied, not when it is built.
        /// </summary>
        internal static ControlTheme CreateIconButtonTheme()
        {
            var theme = new ControlTheme(typeof(IconButton));

            theme.Setters.Add(ResourceSetter(TemplatedControl.BackgroundProperty, ThemeStrings.IconButtonBackground));
            theme.Setters.Add(ResourceSetter(TemplatedControl.ForegroundProperty, ThemeStrings.IconButtonForeground));
            theme.Setters.Add(ResourceSetter(TemplatedControl.BorderBrushProperty, ThemeStrings.IconButtonBorderBrush));
            theme.Setters.Add(ResourceSetter(TemplatedControl.BorderThicknessProperty, ThemeStrings.IconButtonBorderThickness));
            theme.Setters.Add(ResourceSetter(TemplatedControl.CornerRadiusProperty, ThemeStrings.IconButtonCornerRadius));
            theme.Setters.Add(ResourceSetter(TemplatedControl.PaddingProperty, ThemeStrings.IconButtonPadding));
            theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            // The resting transform string is parsed once, here. The 75 ms transition below
            // animates the button's own RenderTransform whenever that value changes.
            theme.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(ThemeStrings.IconButtonTransform)));
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new TransformOperationsTransition
                {
                    Property = Visual.RenderTransformProperty,
                    Duration = TimeSpan.FromMilliseconds(75)
                }
            }));
            // BuildIconButtonTemplate must yield a ContentPresenter named
            // ThemeStrings.ContentPresenterName. Without that name, every PresenterStyle selector
            // below matches nothing.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<IconButton>(BuildIconButtonTemplate)));

            // Matches any ContentPresenter in the template, named or not. It gives the presenter
            // brush fades and its own 200 ms transform transition, so state changes animate rather
            // than snap.
            var presenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
            presenterStyle.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new BrushTransition
                {
                    Property = ContentPresenter.ForegroundProperty,
                    Duration = TimeSpan.FromMilliseconds(250)
                },
                new BrushTransition
                {
                    Property = ContentPresenter.BackgroundProperty,
                    Duration = TimeSpan.FromMilliseconds(250)
                },
                new TransformOperationsTransition
                {
                    Property = Visual.RenderTransformProperty,
                    Duration = TimeSpan.FromMilliseconds(200)
                }
            }));
            theme.Children.Add(presenterStyle);

            theme.Children.Add(PresenterStyle(
                ThemeStrings.PointerOverClass,
                ThemeStrings.IconButtonBackgroundPointerOver,
                ThemeStrings.IconButtonBorderBrushPointerOver,
                ThemeStrings.IconButtonForegroundPointerOver));

            // Pressed is added after pointer-over. A pressed button also carries the pointer-over
            // class, and the later style supplies the values that show.
            var pressedStyle = PresenterStyle(
                ThemeStrings.PressedClass,
                ThemeStrings.IconButtonBackgroundPressed,
                ThemeStrings.IconButtonBorderBrushPressed,
                ThemeStrings.IconButtonForegroundPressed);
            // Inserted at position 0 so the transform setter comes first. It targets the
            // presenter, not the button, so the presenter's 200 ms transition animates the press,
            // not the 75 ms one on the button.
            pressedStyle.Setters.Insert(0, new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(ThemeStrings.IconButtonPressedTransform)));
            theme.Children.Add(pressedStyle);

            theme.Children.Add(PresenterStyle(
                ThemeStrings.DisabledClass,
                ThemeStrings.IconButtonBackgroundDisabled,
                ThemeStrings.IconButtonBorderBrushDisabled,
                ThemeStrings.IconButtonForegroundDisabled));

            // Matches only when the button also has the variant class. Its children repeat the
            // four state styles with variant resource keys and override the plain ones.
            var variantStyle = new Style(x => x.Nesting().Class(ThemeStrings.IconButtonVariantClass));
            // A null state class gives the variant's resting look, with no state class required.
            variantStyle.Children.Add(PresenterStyle(
                null,
                ThemeStrings.VariantBackground,
                ThemeStrings.VariantBorderBrush,
                ThemeStrings.VariantForeground));
            variantStyle.Children.Add(PresenterStyle(
                ThemeStrings.PointerOverClass,
                ThemeStrings.VariantBackgroundPointerOver,
                ThemeStrings.VariantBorderBrushPointerOver,
                ThemeStrings.VariantForegroundPointerOver));
            variantStyle.Children.Add(PresenterStyle(
                ThemeStrings.PressedClass,
                ThemeStrings.VariantBackgroundPressed,
                ThemeStrings.VariantBorderBrushPressed,
                ThemeStrings.VariantForegroundPressed));
            variantStyle.Children.Add(PresenterStyle(
                ThemeStrings.DisabledClass,
                ThemeStrings.VariantBackgroundDisabled,
                ThemeStrings.VariantBorderBrushDisabled,
                ThemeStrings.VariantForegroundDisabled));
            theme.Children.Add(variantStyle);

            return theme;
        }

        /// <summary>
        /// Builds a style for the named template presenter, optionally limited to one state class.
        /// For example, PointerOverClass gives "this control with that class, then the named
        /// ContentPresenter in its template", with background, border and foreground taken from the
        /// three keys.
        /// </summary>
        private static Style PresenterStyle(string? stateClass, string backgroundKey, string borderBrushKey, string foregroundKey)
        {
            var style = new Style(x =>
            {
                var owner = x.Nesting();
                // Null skips the class filter so the style always applies; the variant default
                // look relies on this.
                if (stateClass != null)
                {
                    owner = owner.Class(stateClass);
                }

                return owner.Template().OfType<ContentPresenter>().Name(ThemeStrings.ContentPresenterName);
            });

            style.Setters.Add(ResourceSetter(ContentPresenter.BackgroundProperty, backgroundKey));
            style.Setters.Add(ResourceSetter(ContentPresenter.BorderBrushProperty, borderBrushKey));
            style.Setters.Add(ResourceSetter(ContentPresenter.ForegroundProperty, foregroundKey));
            return style;
        }

        private static Setter ResourceSetter(AvaloniaProperty property, string resourceKey)
        {
            // A dynamic resource reference is resolved from the resource tree at runtime. It
            // updates when the resource under that key changes, for example on a theme switch.
            return new Setter(property, new DynamicResourceExtension(resourceKey));
        }
    }
}
