/*
 * Builds, in code, the Avalonia control theme for NavGroupTitleButton. Base property setters and
 * the state styles read their values as dynamic resources, using keys returned by daa.eqy. A
 * nested style gives the template's ContentPresenter brush and transform transitions, so the
 * colour changes made by later state styles fade in rather than jump. CreatePresenterStateStyle
 * builds each state style from a class name and three resource keys.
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

namespace VelraNo;

public partial class App : Application
{
    private static ControlTheme CreateNavGroupTitleButtonTheme()
    {
        var theme = new ControlTheme(typeof(NavGroupTitleButton));

        // DynamicResourceExtension resolves each key when the resource changes, not once, so these
        // values follow resource swaps at runtime.
        theme.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(daa.eqy.CLP())));
        theme.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(daa.eqy.CLp())));
        theme.Add(new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(daa.eqy.CLQ())));
        theme.Add(new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension(daa.eqy.CLq())));
        theme.Add(new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension(daa.eqy.CLR())));
        theme.Add(new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension(daa.eqy.CLr())));
        theme.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
        theme.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        // The starting transform is parsed from a string. The transition below then animates any
        // later change to RenderTransform over 75 ms.
        theme.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(daa.eqy.ahC())));
        theme.Add(new Setter(Animatable.TransitionsProperty, new Transitions
        {
            new TransformOperationsTransition
            {
                Property = Visual.RenderTransformProperty,
                Duration = TimeSpan.FromMilliseconds(75)
            }
        }));
        // The template is built per control instance by BuildNavGroupTitleButtonTemplate.
        theme.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<NavGroupTitleButton>(BuildNavGroupTitleButtonTemplate)));

        // Targets the ContentPresenter inside the control's template. Its 250 ms brush transitions
        // smooth the background and foreground swaps that the state styles below apply.
        var presenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>());
        presenterStyle.Add(new Setter(Animatable.TransitionsProperty, new Transitions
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
        theme.Add(presenterStyle);

        // Each call pairs one control class with background, border and foreground keys for the
        // named presenter.
        theme.Add(CreatePresenterStateStyle(daa.eqy.OG(), daa.eqy.CLs(), daa.eqy.CLT(), daa.eqy.CLt()));
        theme.Add(new Style(x => x.Nesting().Class(daa.eqy.Og()).Template().OfType<ContentPresenter>().Name(daa.eqy.CLS())));
        theme.Add(CreatePresenterStateStyle(daa.eqy.Og(), daa.eqy.CLu(), daa.eqy.CLV(), daa.eqy.CLv()));
        theme.Add(CreatePresenterStateStyle(daa.eqy.acw(), daa.eqy.CLW(), daa.eqy.CLw(), daa.eqy.CLX()));

        // These styles apply only while the control also carries this class. They are added after
        // the plain state styles, so they win when both match.
        var highlightedStyle = new Style(x => x.Nesting().Class(daa.eqy.CLx()));
        // A null class name gives the base highlighted colours, which match any control that has
        // the highlighted class.
        highlightedStyle.Add(CreatePresenterStateStyle(null, daa.eqy.CLY(), daa.eqy.CLy(), daa.eqy.CLZ()));
        highlightedStyle.Add(CreatePresenterStateStyle(daa.eqy.OG(), daa.eqy.CLz(), daa.eqy.ClA(), daa.eqy.Cla()));
        highlightedStyle.Add(CreatePresenterStateStyle(daa.eqy.Og(), daa.eqy.ClB(), daa.eqy.Clb(), daa.eqy.ClC()));
        highlightedStyle.Add(CreatePresenterStateStyle(daa.eqy.acw(), daa.eqy.Clc(), daa.eqy.ClD(), daa.eqy.Cld()));
        theme.Add(highlightedStyle);

        return theme;
    }

    /// <summary>
    /// Selects the ContentPresenter named by daa.eqy.CLS() inside the template. When className is
    /// given, the selector also requires that class on the control, so
    /// CreatePresenterStateStyle(null, ...) matches unconditionally within its parent style.
    /// </summary>
    private static Style CreatePresenterStateStyle(string? className, string backgroundKey, string borderBrushKey, string foregroundKey)
    {
        var style = new Style(x =>
        {
            var nesting = x.Nesting();
            if (className != null)
            {
                nesting = nesting.Class(className);
            }
            return nesting.Template().OfType<ContentPresenter>().Name(daa.eqy.CLS());
        });
        // All three brushes resolve as dynamic resources, matching the base setters.
        style.Add(new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
        style.Add(new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(borderBrushKey)));
        style.Add(new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
        return style;
    }
}
