/*
 * Builds the control theme for SvgButton in code rather than in XAML. Base setters take brushes,
 * border thickness, corner radius and padding from dynamic resources, so a change of resource
 * values restyles buttons already on screen, and a template setter hands the visuals to
 * CreateSvgButtonTemplate. Nested styles reach into that template's ContentPresenter and switch to
 * other resource keys for the pointer-over, pressed and disabled states. An "accent" class repeats
 * the same set with its own keys. CreatePresenterStyle turns each trio of keys into background,
 * border and foreground setters, and transitions animate both brush and transform changes.
 */
using System;
using Avalonia;
using Avalonia.Animation;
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
    public partial class App
    {
        /// <summary>
        /// The state styles select the presenter by this name, so they only take effect if the
        /// template gives its ContentPresenter exactly this name.
        /// </summary>
        private const string ContentPresenterName = "PART_ContentPresenter";
        /// <summary>
        /// The leading colon makes these pseudo-classes, which the control sets itself as its state
        /// changes; AccentClass has no colon because it is an ordinary class that the user adds.
        /// </summary>
        private const string PointerOverClass = ":pointerover";
        private const string PressedClass = ":pressed";
        private const string DisabledClass = ":disabled";
        private const string AccentClass = "accent";

        /// <summary>
        /// Builds the control theme of <see cref="SvgButton" />.
        /// </summary>
        internal static ControlTheme CreateSvgButtonTheme()
        {
            ControlTheme theme = new(typeof(SvgButton));

            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SvgButtonBackground")));
            theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("SvgButtonForeground")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("SvgButtonBorderBrush")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension("SvgButtonBorderThickness")));
            theme.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("SvgButtonCornerRadius")));
            theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension("SvgButtonPadding")));
            theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            // Starting from a parsed "none" value gives the TransformOperationsTransition below a
            // concrete value to interpolate from.
            theme.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("none")));
            theme.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new TransformOperationsTransition
                {
                    Property = Visual.RenderTransformProperty,
                    Duration = TimeSpan.FromMilliseconds(75)
                }
            }));
            // The factory runs once per SvgButton each time its template is applied, so every
            // button gets its own visual tree.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<SvgButton>(CreateSvgButtonTemplate)));

            // Nesting() stands for the SvgButton and Template() steps into its template, so this
            // matches every ContentPresenter there, named or not.
            Style presenterTransitions = new(x => x.Nesting().Template().OfType<ContentPresenter>());
            presenterTransitions.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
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
            theme.Children.Add(presenterTransitions);

            // Order matters here: when two styles set the same property, the one added later wins.
            // That is why pressed keys beat pointer-over keys while a hovered button is held down,
            // and disabled keys beat both.
            theme.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(PointerOverClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "SvgButtonBackgroundPointerOver", "SvgButtonBorderBrushPointerOver", "SvgButtonForegroundPointerOver"));

            Style pressedTransform = new(x => x.Nesting().Class(PressedClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName));
            // Shrinks the presenter by 2 percent while it is pressed. The 200 ms transition from
            // the presenter style above animates both the press and the release.
            pressedTransform.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("scale(0.98)")));
            theme.Children.Add(pressedTransform);

            theme.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(PressedClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "SvgButtonBackgroundPressed", "SvgButtonBorderBrushPressed", "SvgButtonForegroundPressed"));

            theme.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(DisabledClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "SvgButtonBackgroundDisabled", "SvgButtonBorderBrushDisabled", "SvgButtonForegroundDisabled"));

            // Inside this style, Nesting() resolves to an SvgButton that carries the accent class.
            // Because it is added last, its keys override the plain ones on accent buttons in
            // every state.
            Style accent = new(x => x.Nesting().Class(AccentClass));
            accent.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "AccentSvgButtonBackground", "AccentSvgButtonBorderBrush", "AccentSvgButtonForeground"));
            // As with the plain styles, the base accent style comes first and the state styles
            // follow, so the states override it.
            accent.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(PointerOverClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "AccentSvgButtonBackgroundPointerOver", "AccentSvgButtonBorderBrushPointerOver", "AccentSvgButtonForegroundPointerOver"));
            accent.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(PressedClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "AccentSvgButtonBackgroundPressed", "AccentSvgButtonBorderBrushPressed", "AccentSvgButtonForegroundPressed"));
            accent.Children.Add(CreatePresenterStyle(
                x => x.Nesting().Class(DisabledClass).Template().OfType<ContentPresenter>().Name(ContentPresenterName),
                "AccentSvgButtonBackgroundDisabled", "AccentSvgButtonBorderBrushDisabled", "AccentSvgButtonForegroundDisabled"));
            theme.Children.Add(accent);

            return theme;
        }

        /// <summary>
        /// The selector is a function of the parent selector, so each style resolves to the right
        /// target wherever it is nested. Every key becomes a dynamic resource lookup rather than a
        /// fixed brush.
        /// </summary>
        private static Style CreatePresenterStyle(Func<Selector?, Selector> selector, string backgroundKey, string borderBrushKey, string foregroundKey)
        {
            Style style = new(selector);
            style.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
            style.Setters.Add(new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(borderBrushKey)));
            style.Setters.Add(new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
            return style;
        }
    }
}
