/*
 * Builds an Avalonia ControlTheme for the ToggleSwitchNoLabel control in code. App.g.Bs creates
 * one theme object and gives it base setters for foreground, alignment, a knob transition and a
 * template produced by BT. It then adds nested styles that recolor, show or hide named parts of
 * that template depending on which classes the control carries. Every brush but one comes from a
 * DynamicResourceExtension whose key is read from daa.eqy, so colors keep following resource
 * changes after the theme is built. A single context object from a(serviceProvider) runs through
 * the whole method: it is handed to each ProvideValue call, and its xui field is set only while
 * such a call runs. Styles are appended in a fixed order, which matters wherever two selectors can
 * reach the same element.
 */
using A;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using Avalonia.Styling;
using VelraNo;
using VelraNo.Controls;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace VelraNo
{
    public partial class App : Application
    {
        private partial class g
        {
            /// <summary>
            /// Returns the finished theme typed as object, so it can be used as a factory of the
            /// form IServiceProvider to object. Nothing is cached here: each call builds a new
            /// ControlTheme, new setters and new style objects, and creates the template factory
            /// again. The serviceProvider argument is used only once, to obtain the context at the
            /// top. After that, every markup extension and the deferred template receive that
            /// context instead of the raw provider.
            /// </summary>
            public static unsafe global::System.Object Bs(global::System.IServiceProvider serviceProvider)
            {
                // This one context instance is shared by every step below. It is passed to each
                // DynamicResourceExtension.ProvideValue and also captured by the deferred template
                // factory. Replacing it partway through would split those consumers across two
                // different providers.
                global::a.A.eqt<App> context = a(serviceProvider);
                // controlTheme is the object returned at the end. controlTheme2 through
                // controlTheme33 are all plain copies of the same reference. Every Add call in
                // this method therefore lands on this single theme, whichever alias it goes
                // through.
                global::Avalonia.Styling.ControlTheme controlTheme = new global::Avalonia.Styling.ControlTheme();
                global::Avalonia.Styling.ControlTheme controlTheme2 = controlTheme;
                // context.A is called on each newly created object before its properties are set,
                // and context.F is called after they are done. Together they form a nested
                // sequence that closes with the final context.F just before the return. The
                // objects built with object initializers and fixed values below skip both calls.
                // The calls appear only around objects whose setup runs a markup extension or
                // creates the deferred template.
                context.A(controlTheme2);
                // Every style below uses Nesting(null) as its root, so each selector starts from a
                // control that this theme has been applied to, meaning a ToggleSwitchNoLabel.
                controlTheme2.TargetType = typeof(global::VelraNo.Controls.ToggleSwitchNoLabel);
                // controlTheme3 and controlTheme4 are further aliases of the same theme object;
                // the two names add nothing beyond readability.
                global::Avalonia.Styling.ControlTheme controlTheme3 = controlTheme2;
                global::Avalonia.Styling.ControlTheme controlTheme4 = controlTheme2;
                global::Avalonia.Styling.Setter setter = new global::Avalonia.Styling.Setter();
                global::Avalonia.Styling.Setter setter2 = setter;
                context.A(setter2);
                // The base foreground is a dynamic resource rather than a fixed brush. A
                // class-based style added further down (selector on daa.eqy.acw()) sets Foreground
                // again with a different key, and that value applies while the class is present.
                setter2.Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
                global::Avalonia.Styling.Setter setter3 = setter2;
                // A dynamic resource is looked up by key when the setter is applied and is
                // re-evaluated when the resource changes, for example on a theme variant switch.
                // The key string comes from daa.eqy.Clr(). Renaming the resource elsewhere without
                // changing this key leaves Foreground unresolved rather than raising an error
                // here.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Clr());
                global::a.A.eqt<App> providerContext = context;
                // xui is set right before ProvideValue and cleared right after it. It is therefore
                // non-null only while the extension runs, and every dynamic resource block below
                // repeats this exact bracket. Moving the assignment after ProvideValue would leave
                // the field empty during the very call that runs with it set.
                context.xui = global::A.Y.A();
                // ProvideValue returns an IBinding rather than a brush. The setter stores that
                // binding, and the actual brush is fetched when the theme is applied to a control.
                global::Avalonia.Data.IBinding binding = dynamicResourceExtension.ProvideValue(providerContext);
                context.xui = null;
                // The binding becomes the setter's value, so Foreground follows the resource from
                // then on instead of holding a copied brush.
                setter3.Value = binding;
                // This context.F closes the setter opened at context.A(setter2) above. The setter
                // is only added to the theme after this.
                context.F();
                // The setter is added through the controlTheme4 alias; the setter and setter2
                // variables refer to the same object.
                controlTheme4.Add(setter);
                // These four setters use fixed enum values and need no context calls. The control
                // aligns itself to the left horizontally and to the center vertically. Its content
                // is placed the same way inside it.
                controlTheme3.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Layout.Layoutable.HorizontalAlignmentProperty,
                    Value = global::Avalonia.Layout.HorizontalAlignment.Left
                });
                // VerticalAlignment.Center keeps the control centered in a taller row instead of
                // stretching it to the row height.
                controlTheme3.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
                    Value = global::Avalonia.Layout.VerticalAlignment.Center
                });
                // HorizontalContentAlignment and VerticalContentAlignment only take effect where
                // the template binds them to a presenter. This theme only sets the values for
                // whatever template is assigned further down to use.
                controlTheme3.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty,
                    Value = global::Avalonia.Layout.HorizontalAlignment.Left
                });
                controlTheme3.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.ContentControl.VerticalContentAlignmentProperty,
                    Value = global::Avalonia.Layout.VerticalAlignment.Center
                });
                // controlTheme5 is yet another alias of the same theme; setter4 and setter5
                // likewise name a single setter.
                global::Avalonia.Styling.ControlTheme controlTheme5 = controlTheme3;
                global::Avalonia.Styling.Setter setter4 = new global::Avalonia.Styling.Setter
                {
                    // KnobTransitions is registered on ToggleSwitch. The value set here is a
                    // Transitions collection, which the setter holds.
                    Property = global::Avalonia.Controls.ToggleSwitch.KnobTransitionsProperty
                };
                global::Avalonia.Styling.Setter setter5 = setter4;
                // The collection holds exactly one DoubleTransition. Any other knob property that
                // changes is not animated by this theme.
                global::Avalonia.Animation.Transitions transitions = new global::Avalonia.Animation.Transitions();
                global::Avalonia.Animation.Transitions transitions2 = transitions;
                global::Avalonia.Animation.DoubleTransition doubleTransition = new global::Avalonia.Animation.DoubleTransition();
                // The easing is parsed from the string returned by daa.eqy.ClS() through
                // Easing.Parse. A string that Easing.Parse cannot read makes building the theme
                // fail at this line instead of when the toggle is used.
                doubleTransition.Easing = global::Avalonia.Animation.Easings.Easing.Parse(daa.eqy.ClS());
                // Only changes to Canvas.Left are animated, so the transition takes effect where
                // the template moves an element by changing its Canvas.Left value.
                doubleTransition.Property = global::Avalonia.Controls.Canvas.LeftProperty;
                // A tick is 100 nanoseconds, so 2,000,000 ticks is 200,000,000 ns, which is 0.2
                // seconds. Each change of Canvas.Left is eased over 200 ms.
                doubleTransition.Duration = global::System.TimeSpan.FromTicks(2000000L);
                transitions2.Add(doubleTransition);
                // The collection is assigned as the setter value only after the transition has
                // been added, so the setter never holds an empty collection.
                setter5.Value = transitions;
                controlTheme5.Add(setter4);
                global::Avalonia.Styling.ControlTheme controlTheme6 = controlTheme3;
                global::Avalonia.Styling.Setter setter6 = new global::Avalonia.Styling.Setter();
                // setter2 is reused as a working variable for each new setter from here on. Each
                // time, it is reassigned before context.A, so the name never refers to the
                // previous setter when that call is made.
                setter2 = setter6;
                context.A(setter2);
                // The Template setter supplies the visual tree. All the named Border, Ellipse,
                // Grid and ContentPresenter parts that the styles below target must exist in the
                // tree that BT builds.
                setter2.Property = global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty;
                global::Avalonia.Styling.Setter setter7 = setter2;
                global::Avalonia.Markup.Xaml.Templates.ControlTemplate controlTemplate = new global::Avalonia.Markup.Xaml.Templates.ControlTemplate();
                global::Avalonia.Markup.Xaml.Templates.ControlTemplate controlTemplate2 = controlTemplate;
                // The template gets its own context.A and context.F pair nested inside the
                // setter's pair. The order is: setter opened, template opened, template closed at
                // the first context.F, setter closed at the second.
                context.A(controlTemplate2);
                // Content is not a ready tree. It is a deferred factory that receives a function
                // pointer to the static method BT together with the current context, so BT runs
                // when the template is instantiated for a control. This is also why the method is
                // declared unsafe: taking the address of BT with the & operator needs it.
                controlTemplate2.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&BT, context);
                context.F();
                // The template is stored as the setter value only after its content factory is
                // assigned, so no control can pick up a template without content.
                setter7.Value = controlTemplate;
                context.F();
                controlTheme6.Add(setter6);
                global::Avalonia.Styling.ControlTheme controlTheme7 = controlTheme3;
                // From here on, styles nested in the theme refine the template's parts. Each
                // selector begins with Nesting(null), meaning the themed control itself, and
                // Template() moves the match into that control's template children.
                global::Avalonia.Styling.Style style = new global::Avalonia.Styling.Style
                {
                    // This matches a ContentPresenter in the template whose name comes from
                    // daa.eqy.CLS() and which also carries the class from daa.eqy.Cls(). Both
                    // conditions must hold, so a presenter with the right name but without that
                    // class keeps its own margin.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Template().OfType(typeof(global::Avalonia.Controls.Presenters.ContentPresenter))
                        .Name(daa.eqy.CLS()).Class(daa.eqy.Cls())
                };
                style.Add(new global::Avalonia.Styling.Setter
                {
                    // Thickness(0, 0, 0, 0) clears the margin on all four sides, in the order
                    // left, top, right, bottom.
                    Property = global::Avalonia.Layout.Layoutable.MarginProperty,
                    Value = new global::Avalonia.Thickness(0.0, 0.0, 0.0, 0.0)
                });
                controlTheme7.Add(style);
                // The blocks below all follow one pattern. Create a Style, open it with context.A,
                // set a selector, then add one or two dynamic resource setters, each opened and
                // closed with its own context.A and context.F. Finally close the style with
                // context.F and add it to the theme.
                global::Avalonia.Styling.ControlTheme controlTheme8 = controlTheme3;
                global::Avalonia.Styling.Style style2 = new global::Avalonia.Styling.Style();
                global::Avalonia.Styling.Style style3 = style2;
                context.A(style3);
                // When the control carries the class from daa.eqy.OG(), the template Border named
                // by daa.eqy.ClT() gets a dynamic border brush (key Mz()) and background (key
                // Clt()). The selector is set after context.A(style3), matching the order used for
                // every context-built style.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.OG()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.ClT());
                // style3, style4 and style5 are the same Style object. Adding through style5 and
                // later through style4 puts both setters into one style.
                global::Avalonia.Styling.Style style4 = style3;
                global::Avalonia.Styling.Style style5 = style3;
                global::Avalonia.Styling.Setter setter8 = new global::Avalonia.Styling.Setter();
                setter2 = setter8;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter9 = setter2;
                // The BorderBrush key is daa.eqy.Mz(). These setters hold bindings, so the brush
                // tracks that resource while the OG() class is on the control.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension2 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Mz());
                global::a.A.eqt<App> resourceContext = context;
                context.xui = global::A.Y.A();
                // resourceContext is just another name for context, reassigned before every
                // ProvideValue. Each resource lookup below runs against the same shared context.
                global::Avalonia.Data.IBinding binding2 = dynamicResourceExtension2.ProvideValue(resourceContext);
                context.xui = null;
                setter9.Value = binding2;
                context.F();
                style5.Add(setter8);
                global::Avalonia.Styling.Setter setter10 = new global::Avalonia.Styling.Setter();
                setter2 = setter10;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter11 = setter2;
                // The Background key is daa.eqy.Clt(). The border brush and the background of this
                // one Border come from two separate resources.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension3 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Clt());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding3 = dynamicResourceExtension3.ProvideValue(resourceContext);
                context.xui = null;
                setter11.Value = binding3;
                context.F();
                style4.Add(setter10);
                // This context.F closes the style opened at context.A(style3). The style is added
                // to the theme only after this, at controlTheme8.Add.
                context.F();
                controlTheme8.Add(style2);
                global::Avalonia.Styling.ControlTheme controlTheme9 = controlTheme3;
                global::Avalonia.Styling.Style style6 = new global::Avalonia.Styling.Style();
                style3 = style6;
                context.A(style3);
                // Under the same OG() class, the Ellipse named by daa.eqy.ClU() is filled from the
                // resource keyed daa.eqy.ma().
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.OG()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                    .Name(daa.eqy.ClU());
                global::Avalonia.Styling.Style style7 = style3;
                global::Avalonia.Styling.Setter setter12 = new global::Avalonia.Styling.Setter();
                setter2 = setter12;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Styling.Setter setter13 = setter2;
                // The key daa.eqy.ma() is also used for the Background of the Clv() Border under
                // OG() and for the BorderBrush of the ClT() Border under Og(). Changing that one
                // resource recolors all three parts.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension4 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ma());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding4 = dynamicResourceExtension4.ProvideValue(resourceContext);
                context.xui = null;
                setter13.Value = binding4;
                context.F();
                style7.Add(setter12);
                context.F();
                controlTheme9.Add(style6);
                global::Avalonia.Styling.ControlTheme controlTheme10 = controlTheme3;
                global::Avalonia.Styling.Style style8 = new global::Avalonia.Styling.Style();
                style3 = style8;
                context.A(style3);
                // This is a second Ellipse in the template, named by daa.eqy.Clu(). It is
                // distinguished from the ClU() ellipse only by that name string, and it is filled
                // from the resource keyed ClV().
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.OG()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                    .Name(daa.eqy.Clu());
                global::Avalonia.Styling.Style style9 = style3;
                global::Avalonia.Styling.Setter setter14 = new global::Avalonia.Styling.Setter();
                setter2 = setter14;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Styling.Setter setter15 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension5 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ClV());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding5 = dynamicResourceExtension5.ProvideValue(resourceContext);
                context.xui = null;
                setter15.Value = binding5;
                context.F();
                style9.Add(setter14);
                context.F();
                controlTheme10.Add(style8);
                global::Avalonia.Styling.ControlTheme controlTheme11 = controlTheme3;
                global::Avalonia.Styling.Style style10 = new global::Avalonia.Styling.Style();
                style3 = style10;
                context.A(style3);
                // Under OG(), the Border named by daa.eqy.Clv() gets its Background from ma() and
                // its BorderBrush from ClW(). The setter for the background is added first through
                // style12, then the border brush through style11; both names refer to the same
                // style.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.OG()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.Clv());
                global::Avalonia.Styling.Style style11 = style3;
                global::Avalonia.Styling.Style style12 = style3;
                global::Avalonia.Styling.Setter setter16 = new global::Avalonia.Styling.Setter();
                setter2 = setter16;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter17 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension6 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ma());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding6 = dynamicResourceExtension6.ProvideValue(resourceContext);
                context.xui = null;
                setter17.Value = binding6;
                context.F();
                style12.Add(setter16);
                global::Avalonia.Styling.Setter setter18 = new global::Avalonia.Styling.Setter();
                setter2 = setter18;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter19 = setter2;
                // The BorderBrush of this Border uses its own key, ClW(), unlike its background,
                // which shares ma() with other parts.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension7 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ClW());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding7 = dynamicResourceExtension7.ProvideValue(resourceContext);
                context.xui = null;
                setter19.Value = binding7;
                context.F();
                style11.Add(setter18);
                context.F();
                controlTheme11.Add(style10);
                global::Avalonia.Styling.ControlTheme controlTheme12 = controlTheme3;
                global::Avalonia.Styling.Style style13 = new global::Avalonia.Styling.Style();
                style3 = style13;
                context.A(style3);
                // Under OG(), the template Grid named by daa.eqy.Clw() gets its background from
                // ClX(). The setter targets Panel.BackgroundProperty because Grid gets Background
                // from Panel.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.OG()).Template().OfType(typeof(global::Avalonia.Controls.Grid))
                    .Name(daa.eqy.Clw());
                global::Avalonia.Styling.Style style14 = style3;
                global::Avalonia.Styling.Setter setter20 = new global::Avalonia.Styling.Setter();
                setter2 = setter20;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Panel.BackgroundProperty;
                global::Avalonia.Styling.Setter setter21 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension8 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ClX());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding8 = dynamicResourceExtension8.ProvideValue(resourceContext);
                context.xui = null;
                setter21.Value = binding8;
                context.F();
                style14.Add(setter20);
                context.F();
                controlTheme12.Add(style13);
                global::Avalonia.Styling.ControlTheme controlTheme13 = controlTheme3;
                global::Avalonia.Styling.Style style15 = new global::Avalonia.Styling.Style();
                style3 = style15;
                context.A(style3);
                // This block repeats the OG() parts for the class from daa.eqy.Og(). Og() and OG()
                // differ only in letter case, so they are two separate methods and each supplies
                // its own class name. Here the ClT() Border takes its BorderBrush from ma() and
                // its Background from mA().
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.Og()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.ClT());
                global::Avalonia.Styling.Style style16 = style3;
                global::Avalonia.Styling.Style style17 = style3;
                global::Avalonia.Styling.Setter setter22 = new global::Avalonia.Styling.Setter();
                setter2 = setter22;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter23 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension9 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ma());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding9 = dynamicResourceExtension9.ProvideValue(resourceContext);
                context.xui = null;
                setter23.Value = binding9;
                context.F();
                style17.Add(setter22);
                global::Avalonia.Styling.Setter setter24 = new global::Avalonia.Styling.Setter();
                setter2 = setter24;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter25 = setter2;
                // mA() and ma() are distinct methods whose names differ only in case. Swapping
                // them would silently exchange colors between the OG() and Og() states rather than
                // fail.
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension10 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.mA());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding10 = dynamicResourceExtension10.ProvideValue(resourceContext);
                context.xui = null;
                setter25.Value = binding10;
                context.F();
                style16.Add(setter24);
                context.F();
                controlTheme13.Add(style15);
                // The variables are numbered out of sequence here (controlTheme33, style46,
                // setter44, dynamicResourceExtension20), but this block is still added in this
                // position, between the Og() ClT() Border and the Og() ClU() Ellipse.
                global::Avalonia.Styling.ControlTheme controlTheme33 = controlTheme3;
                global::Avalonia.Styling.Style style46 = new global::Avalonia.Styling.Style();
                style3 = style46;
                context.A(style3);
                // Under Og(), the Clv() Border takes its Background from Clx() and its BorderBrush
                // from mA(). mA() is the same key used for the Background of the ClT() Border just
                // above.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.Og()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.Clv());
                global::Avalonia.Styling.Style style47 = style3;
                global::Avalonia.Styling.Style style48 = style3;
                global::Avalonia.Styling.Setter setter44 = new global::Avalonia.Styling.Setter();
                setter2 = setter44;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter45 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension20 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Clx());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding20 = dynamicResourceExtension20.ProvideValue(resourceContext);
                context.xui = null;
                setter45.Value = binding20;
                context.F();
                style48.Add(setter44);
                global::Avalonia.Styling.Setter setter46 = new global::Avalonia.Styling.Setter();
                setter2 = setter46;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter47 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension21 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.mA());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding21 = dynamicResourceExtension21.ProvideValue(resourceContext);
                context.xui = null;
                setter47.Value = binding21;
                context.F();
                style47.Add(setter46);
                context.F();
                controlTheme33.Add(style46);
                global::Avalonia.Styling.ControlTheme controlTheme14 = controlTheme3;
                global::Avalonia.Styling.Style style18 = new global::Avalonia.Styling.Style
                {
                    // This style sets a fixed brush, so it uses an object initializer and no
                    // context.A or context.F calls, just like the margin style above.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.Og()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                        .Name(daa.eqy.ClU())
                };
                style18.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Controls.Shapes.Shape.FillProperty,
                    Value = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(uint.MaxValue)
                });
                controlTheme14.Add(style18);
                global::Avalonia.Styling.ControlTheme controlTheme15 = controlTheme3;
                global::Avalonia.Styling.Style style19 = new global::Avalonia.Styling.Style();
                style3 = style19;
                context.A(style3);
                // Under Og(), the Clu() Ellipse is filled from ClY(), whereas under OG() it used
                // ClV().
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.Og()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                    .Name(daa.eqy.Clu());
                global::Avalonia.Styling.Style style20 = style3;
                global::Avalonia.Styling.Setter setter26 = new global::Avalonia.Styling.Setter();
                setter2 = setter26;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Styling.Setter setter27 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension11 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ClY());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding11 = dynamicResourceExtension11.ProvideValue(resourceContext);
                context.xui = null;
                setter27.Value = binding11;
                context.F();
                style20.Add(setter26);
                context.F();
                controlTheme15.Add(style19);
                global::Avalonia.Styling.ControlTheme controlTheme16 = controlTheme3;
                global::Avalonia.Styling.Style style21 = new global::Avalonia.Styling.Style();
                style3 = style21;
                context.A(style3);
                // Under Og(), the Clw() Grid background comes from Cly(), whereas under OG() it
                // came from ClX(). Cly() and ClY() are distinct keys that differ only in case.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.Og()).Template().OfType(typeof(global::Avalonia.Controls.Grid))
                    .Name(daa.eqy.Clw());
                global::Avalonia.Styling.Style style22 = style3;
                global::Avalonia.Styling.Setter setter28 = new global::Avalonia.Styling.Setter();
                setter2 = setter28;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Panel.BackgroundProperty;
                global::Avalonia.Styling.Setter setter29 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension12 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Cly());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding12 = dynamicResourceExtension12.ProvideValue(resourceContext);
                context.xui = null;
                setter29.Value = binding12;
                context.F();
                style22.Add(setter28);
                context.F();
                controlTheme16.Add(style21);
                global::Avalonia.Styling.ControlTheme controlTheme17 = controlTheme3;
                global::Avalonia.Styling.Style style23 = new global::Avalonia.Styling.Style();
                style3 = style23;
                context.A(style3);
                // This selector has no Template() step, so it styles the ToggleSwitchNoLabel
                // itself while it carries the class from daa.eqy.acw(). It overrides the base
                // Foreground set at the top of the theme with the resource keyed ClZ().
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.acw());
                global::Avalonia.Styling.Style style24 = style3;
                global::Avalonia.Styling.Setter setter30 = new global::Avalonia.Styling.Setter();
                setter2 = setter30;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty;
                global::Avalonia.Styling.Setter setter31 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension13 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.ClZ());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding13 = dynamicResourceExtension13.ProvideValue(resourceContext);
                context.xui = null;
                setter31.Value = binding13;
                context.F();
                style24.Add(setter30);
                context.F();
                controlTheme17.Add(style23);
                global::Avalonia.Styling.ControlTheme controlTheme18 = controlTheme3;
                global::Avalonia.Styling.Style style25 = new global::Avalonia.Styling.Style();
                style3 = style25;
                context.A(style3);
                // Under acw(), the ClT() Border gets its BorderBrush from Clz() and its Background
                // from CMA(). If the control also carries OG() or Og(), those styles set the same
                // properties on the same Border. Avalonia resolves equal-priority setters by their
                // order, so these later acw() styles take effect.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.acw()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.ClT());
                global::Avalonia.Styling.Style style26 = style3;
                global::Avalonia.Styling.Style style27 = style3;
                global::Avalonia.Styling.Setter setter32 = new global::Avalonia.Styling.Setter();
                setter2 = setter32;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter33 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension14 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.Clz());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding14 = dynamicResourceExtension14.ProvideValue(resourceContext);
                context.xui = null;
                setter33.Value = binding14;
                context.F();
                style27.Add(setter32);
                global::Avalonia.Styling.Setter setter34 = new global::Avalonia.Styling.Setter();
                setter2 = setter34;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter35 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension15 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.CMA());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding15 = dynamicResourceExtension15.ProvideValue(resourceContext);
                context.xui = null;
                setter35.Value = binding15;
                context.F();
                style26.Add(setter34);
                context.F();
                controlTheme18.Add(style25);
                global::Avalonia.Styling.ControlTheme controlTheme19 = controlTheme3;
                global::Avalonia.Styling.Style style28 = new global::Avalonia.Styling.Style();
                style3 = style28;
                context.A(style3);
                // Under acw(), the ClU() Ellipse is filled from CMa(), replacing ma() under OG()
                // and the fixed white under Og() when both classes are present.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.acw()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                    .Name(daa.eqy.ClU());
                global::Avalonia.Styling.Style style29 = style3;
                global::Avalonia.Styling.Setter setter36 = new global::Avalonia.Styling.Setter();
                setter2 = setter36;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Styling.Setter setter37 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension16 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.CMa());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding16 = dynamicResourceExtension16.ProvideValue(resourceContext);
                context.xui = null;
                setter37.Value = binding16;
                context.F();
                style29.Add(setter36);
                context.F();
                controlTheme19.Add(style28);
                global::Avalonia.Styling.ControlTheme controlTheme20 = controlTheme3;
                global::Avalonia.Styling.Style style30 = new global::Avalonia.Styling.Style();
                style3 = style30;
                context.A(style3);
                // Under acw(), the Clu() Ellipse is filled from CMB(), which is separate from the
                // CMb() key used just below.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.acw()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                    .Name(daa.eqy.Clu());
                global::Avalonia.Styling.Style style31 = style3;
                global::Avalonia.Styling.Setter setter38 = new global::Avalonia.Styling.Setter();
                setter2 = setter38;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Styling.Setter setter39 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension17 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.CMB());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding17 = dynamicResourceExtension17.ProvideValue(resourceContext);
                context.xui = null;
                setter39.Value = binding17;
                context.F();
                style31.Add(setter38);
                context.F();
                controlTheme20.Add(style30);
                global::Avalonia.Styling.ControlTheme controlTheme21 = controlTheme3;
                global::Avalonia.Styling.Style style32 = new global::Avalonia.Styling.Style();
                style3 = style32;
                context.A(style3);
                // Under acw(), the Clv() Border gets its Background from CMb() and its BorderBrush
                // from CMC(). These are the last dynamic resource setters in the theme; everything
                // after this sets Opacity to fixed values.
                style3.Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.acw()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                    .Name(daa.eqy.Clv());
                global::Avalonia.Styling.Style style33 = style3;
                global::Avalonia.Styling.Style style34 = style3;
                global::Avalonia.Styling.Setter setter40 = new global::Avalonia.Styling.Setter();
                setter2 = setter40;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BackgroundProperty;
                global::Avalonia.Styling.Setter setter41 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension18 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.CMb());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding18 = dynamicResourceExtension18.ProvideValue(resourceContext);
                context.xui = null;
                setter41.Value = binding18;
                context.F();
                style34.Add(setter40);
                global::Avalonia.Styling.Setter setter42 = new global::Avalonia.Styling.Setter();
                setter2 = setter42;
                context.A(setter2);
                setter2.Property = global::Avalonia.Controls.Border.BorderBrushProperty;
                global::Avalonia.Styling.Setter setter43 = setter2;
                global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension dynamicResourceExtension19 = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.CMC());
                resourceContext = context;
                context.xui = global::A.Y.A();
                global::Avalonia.Data.IBinding binding19 = dynamicResourceExtension19.ProvideValue(resourceContext);
                context.xui = null;
                setter43.Value = binding19;
                context.F();
                style33.Add(setter42);
                context.F();
                controlTheme21.Add(style32);
                global::Avalonia.Styling.ControlTheme controlTheme22 = controlTheme3;
                // The styles under the class from daa.eqy.ZX() only toggle Opacity, so they use
                // initializers and no context calls. Opacity 0 hides an element but leaves its
                // layout space in place, so switching states does not resize the control.
                global::Avalonia.Styling.Style style35 = new global::Avalonia.Styling.Style
                {
                    // Under ZX(), the ClT() Border is hidden with opacity 0.0.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                        .Name(daa.eqy.ClT())
                };
                style35.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme22.Add(style35);
                global::Avalonia.Styling.ControlTheme controlTheme23 = controlTheme3;
                global::Avalonia.Styling.Style style36 = new global::Avalonia.Styling.Style
                {
                    // Under ZX(), the ClU() Ellipse is hidden as well, matching the ClT() Border
                    // above.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                        .Name(daa.eqy.ClU())
                };
                style36.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme23.Add(style36);
                global::Avalonia.Styling.ControlTheme controlTheme24 = controlTheme3;
                global::Avalonia.Styling.Style style37 = new global::Avalonia.Styling.Style
                {
                    // Under ZX(), the Clv() Border is shown with opacity 1.0. The ZX() state thus
                    // swaps the ClT()/ClU() pair for the Clv()/Clu() pair.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                        .Name(daa.eqy.Clv())
                };
                style37.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme24.Add(style37);
                global::Avalonia.Styling.ControlTheme controlTheme25 = controlTheme3;
                global::Avalonia.Styling.Style style38 = new global::Avalonia.Styling.Style
                {
                    // Under ZX(), the Clu() Ellipse is shown, completing the Clv()/Clu() pair.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                        .Name(daa.eqy.Clu())
                };
                style38.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme25.Add(style38);
                global::Avalonia.Styling.ControlTheme controlTheme26 = controlTheme3;
                global::Avalonia.Styling.Style style39 = new global::Avalonia.Styling.Style
                {
                    // Under ZX(), the ContentPresenter named by CMc() is hidden and the one named
                    // by CMD() is shown. Only one of the two presenters is visible in this state.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Presenters.ContentPresenter))
                        .Name(daa.eqy.CMc())
                };
                style39.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme26.Add(style39);
                global::Avalonia.Styling.ControlTheme controlTheme27 = controlTheme3;
                global::Avalonia.Styling.Style style40 = new global::Avalonia.Styling.Style
                {
                    // CMD() and CMc() are distinct names, so each presenter is styled separately.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.ZX()).Template().OfType(typeof(global::Avalonia.Controls.Presenters.ContentPresenter))
                        .Name(daa.eqy.CMD())
                };
                style40.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme27.Add(style40);
                global::Avalonia.Styling.ControlTheme controlTheme28 = controlTheme3;
                global::Avalonia.Styling.Style style41 = new global::Avalonia.Styling.Style
                {
                    // The styles under daa.eqy.CMd() mirror the ZX() set exactly. Here ClT() is 1
                    // and ClU() is 1, Clu() is 0 and Clv() is 0, CMc() is 1 and CMD() is 0. Traced
                    // for the ClT() Border: ZX() gives 0.0, CMd() gives 1.0, and each of the six
                    // parts flips in the same way.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                        .Name(daa.eqy.ClT())
                };
                style41.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme28.Add(style41);
                global::Avalonia.Styling.ControlTheme controlTheme29 = controlTheme3;
                global::Avalonia.Styling.Style style42 = new global::Avalonia.Styling.Style
                {
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                        .Name(daa.eqy.ClU())
                };
                style42.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme29.Add(style42);
                global::Avalonia.Styling.ControlTheme controlTheme30 = controlTheme3;
                global::Avalonia.Styling.Style style43 = new global::Avalonia.Styling.Style
                {
                    // Under CMd(), the Clu() Ellipse is hidden at 0.0, the reverse of its 1.0
                    // under ZX().
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Shapes.Ellipse))
                        .Name(daa.eqy.Clu())
                };
                style43.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme30.Add(style43);
                global::Avalonia.Styling.ControlTheme controlTheme31 = controlTheme3;
                global::Avalonia.Styling.Style style44 = new global::Avalonia.Styling.Style
                {
                    // Under CMd(), the Clv() Border is hidden, the reverse of its state under
                    // ZX().
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Border))
                        .Name(daa.eqy.Clv())
                };
                style44.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme31.Add(style44);
                global::Avalonia.Styling.ControlTheme controlTheme32 = controlTheme3;
                global::Avalonia.Styling.Style style45 = new global::Avalonia.Styling.Style
                {
                    // Under CMd(), the CMc() presenter is shown, which is the inverse of its 0.0
                    // under ZX().
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Presenters.ContentPresenter))
                        .Name(daa.eqy.CMc())
                };
                style45.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 1.0
                });
                controlTheme32.Add(style45);
                // The last style is added through controlTheme3 directly. It is still the same
                // theme, so it ends up in the same collection as all the earlier styles.
                global::Avalonia.Styling.Style style49 = new global::Avalonia.Styling.Style
                {
                    // Under CMd(), the CMD() presenter is hidden. If a control carried both ZX()
                    // and CMd() at once, these later CMd() opacities would be the ones that win,
                    // because the CMd() styles were added after the ZX() styles.
                    Selector = global::Avalonia.Styling.Selectors.Nesting(null).Class(daa.eqy.CMd()).Template().OfType(typeof(global::Avalonia.Controls.Presenters.ContentPresenter))
                        .Name(daa.eqy.CMD())
                };
                style49.Add(new global::Avalonia.Styling.Setter
                {
                    Property = global::Avalonia.Visual.OpacityProperty,
                    Value = 0.0
                });
                controlTheme3.Add(style49);
                // This final context.F closes the theme opened by context.A(controlTheme2) at the
                // start, and runs only after every setter and style has been added.
                context.F();
                // controlTheme is the same object as every controlThemeN alias, so the returned
                // theme contains all the setters and styles added above.
                return controlTheme;
            }
        }
    }
}
