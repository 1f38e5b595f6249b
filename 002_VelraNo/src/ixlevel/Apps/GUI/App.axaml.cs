/*
 * Builds the control theme for RoundIconButton as code, in the shape XAML would produce. F creates
 * the theme and fills it with three kinds of rules. It sets properties on the button itself, it
 * defines animated transitions, and it adds nested styles that restyle the named ContentPresenter
 * inside the template when the button carries certain classes. The helpers Resource, Transform and
 * ContentStyle keep each setter or selector to one call. Most values are resource keys looked up
 * at runtime.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using VelraNo.Controls;

namespace VelraNo
{
  public partial class App : Application
  {
    private partial class g
    {
      /// <summary>
      /// Returns a new ControlTheme each call; serviceProvider is only passed on to the deferred
      /// template factory.
      /// </summary>
      public static unsafe object F(IServiceProvider serviceProvider)
      {
        ControlTheme theme = new ControlTheme(typeof(RoundIconButton));

        // These setters target the button itself, and each value is a dynamic resource lookup
        // keyed by a daa.eqy call.
        theme.Add(Resource(RoundIconButton.BackgroundProperty, daa.eqy.CLP()));
        theme.Add(Resource(TemplatedControl.ForegroundProperty, daa.eqy.CLp()));
        theme.Add(Resource(TemplatedControl.BorderBrushProperty, daa.eqy.CLQ()));
        theme.Add(Resource(TemplatedControl.BorderThicknessProperty, daa.eqy.CLq()));
        theme.Add(Resource(TemplatedControl.CornerRadiusProperty, daa.eqy.CLR()));
        theme.Add(Resource(TemplatedControl.PaddingProperty, daa.eqy.CLr()));
        theme.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
        theme.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        // The button gets a baseline RenderTransform, so that the 75 ms transition below has a
        // starting value to animate from.
        theme.Add(new Setter(Visual.RenderTransformProperty, Transform(daa.eqy.ahC())));
        theme.Add(new Setter(Animatable.TransitionsProperty, new Transitions
        {
          new TransformOperationsTransition
          {
            Property = Visual.RenderTransformProperty,
            Duration = TimeSpan.FromMilliseconds(75)
          }
        }));
        // Template content is not built here: the function pointer to f, together with
        // serviceProvider, is handed to the runtime helper, which builds the control tree later
        // from that pair.
        theme.Add(new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
        {
          Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>(
            (IntPtr)(delegate*<IServiceProvider, object>)&f, serviceProvider)
        }));

        // Matches the ContentPresenter inside this button's template, whatever its name, so the
        // brush and transform changes made by the class styles below animate instead of jumping.
        Style presenter = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
        presenter.Add(new Setter(Animatable.TransitionsProperty, new Transitions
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
        theme.Add(presenter);

        // Applies only while the button has the class returned by daa.eqy.OG(). Background comes
        // through a TemplateBinding, so each button's own PressedBackground value is used rather
        // than a shared resource.
        Style firstState = ContentStyle(daa.eqy.OG());
        firstState.Add(new Setter(ContentPresenter.BackgroundProperty,
          new TemplateBinding(RoundIconButton.PressedBackgroundProperty).ProvideValue()));
        firstState.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.CLT()));
        firstState.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.CLt()));
        theme.Add(firstState);

        Style secondState = ContentStyle(daa.eqy.Og());
        secondState.Add(new Setter(Visual.RenderTransformProperty, Transform(daa.eqy.ClE())));
        secondState.Add(new Setter(ContentPresenter.BackgroundProperty,
          new TemplateBinding(RoundIconButton.PressedBackgroundProperty).ProvideValue()));
        // Besides the shared PressedBackground, this state sets a transform and lowers the
        // presenter's opacity to 0.9.
        secondState.Add(new Setter(Visual.OpacityProperty, 0.9));
        theme.Add(secondState);

        Style thirdState = ContentStyle(daa.eqy.acw());
        thirdState.Add(Resource(ContentPresenter.BackgroundProperty, daa.eqy.CLW()));
        thirdState.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.CLw()));
        thirdState.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.CLX()));
        theme.Add(thirdState);

        // Nested styles under this one apply only when the button also has the class from
        // daa.eqy.CLx(). Because this style is added after the three state styles, its setters win
        // for the same properties. For example, with both CLx() and Og() present, the background
        // comes from ClB(), but the transform and the 0.9 opacity from the earlier state still
        // apply.
        Style variant = new Style(x => x.Nesting().Class(daa.eqy.CLx()));

        // Passing null gives a selector with no class filter, so these are the variant's resting
        // colors.
        Style variantNormal = ContentStyle(null);
        variantNormal.Add(Resource(ContentPresenter.BackgroundProperty, daa.eqy.CLY()));
        variantNormal.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.CLy()));
        variantNormal.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.CLZ()));
        variant.Add(variantNormal);

        Style variantFirst = ContentStyle(daa.eqy.OG());
        variantFirst.Add(Resource(ContentPresenter.BackgroundProperty, daa.eqy.CLz()));
        variantFirst.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.ClA()));
        variantFirst.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.Cla()));
        variant.Add(variantFirst);

        Style variantSecond = ContentStyle(daa.eqy.Og());
        variantSecond.Add(Resource(ContentPresenter.BackgroundProperty, daa.eqy.ClB()));
        variantSecond.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.Clb()));
        variantSecond.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.ClC()));
        variant.Add(variantSecond);

        Style variantThird = ContentStyle(daa.eqy.acw());
        variantThird.Add(Resource(ContentPresenter.BackgroundProperty, daa.eqy.Clc()));
        variantThird.Add(Resource(ContentPresenter.BorderBrushProperty, daa.eqy.ClD()));
        variantThird.Add(Resource(ContentPresenter.ForegroundProperty, daa.eqy.Cld()));
        variant.Add(variantThird);

        theme.Add(variant);
        return theme;
      }

      /// <summary>
      /// A DynamicResourceExtension resolves the key at runtime and follows later changes to that
      /// resource.
      /// </summary>
      private static Setter Resource(AvaloniaProperty property, object key)
      {
        return new Setter(property, new DynamicResourceExtension(key));
      }

      /// <summary>
      /// Parses the value with Avalonia's TransformConverter under the invariant culture, with no
      /// type descriptor context.
      /// </summary>
      private static object? Transform(object value)
      {
        return new TransformConverter().ConvertFrom(null, CultureInfo.InvariantCulture, value);
      }

      /// <summary>
      /// Builds the selector from this theme's target, into its template, to the ContentPresenter
      /// named by daa.eqy.CLS(). The class filter is added only when className is not null.
      /// </summary>
      private static Style ContentStyle(string? className)
      {
        return new Style(x => (className == null ? x.Nesting() : x.Nesting().Class(className))
          .Template()
          .OfType<ContentPresenter>()
          .Name(daa.eqy.CLS()));
      }
    }
  }
}
