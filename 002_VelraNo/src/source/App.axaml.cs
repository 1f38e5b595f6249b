/*
 * Builds and returns a ControlTheme for MultiStyleTextBox. Base setters bind colours, sizes and
 * padding to dynamic resources, pick a context flyout by form factor, and install a control
 * template. Nested styles then key off style classes to recolour named Border and TextBlock
 * template parts and to add inner left or right content. Local helper functions build the repeated
 * setter, template and selector shapes, and each piece is added to the theme in the order written.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Platform;
using Avalonia.Styling;
using VelraNo.Controls;

namespace VelraNo;

public partial class App : Application
{
        private partial class g
        {
                /// <summary>
                /// Every key comes from a daa.eqy call and is passed through unchanged. The
                /// serviceProvider is captured by the local helpers and used for static resource
                /// lookup, form-factor checks and deferred template factories, so all of it
                /// resolves against the same XAML context.
                /// </summary>
                public static unsafe object bF(IServiceProvider serviceProvider)
                {
                        // Wraps the key in a DynamicResourceExtension rather than resolving it
                        // now, so the property follows later changes to the resource.
                        Setter Dynamic(AvaloniaProperty property, object key) =>
                                new Setter(property, new DynamicResourceExtension(key));

                        // Needs the unsafe context because it takes a function pointer, cast to
                        // IntPtr for the runtime factory. The result is a Template, so a setter
                        // holding it builds separate content for each matching text box instead of
                        // sharing one control instance.
                        Template Deferred(delegate*<IServiceProvider, object> builder) =>
                                new Template { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((IntPtr)builder, serviceProvider) };

                        // Produces the selector shape ^ /template/ Type#name, meaning a named part
                        // of the styled control's template. The shape is relative to the enclosing
                        // nested style.
                        Selector TemplatePart(Type type, string name) =>
                                Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Nesting(null)), type), name);

                        // Matches a MultiStyleTextBox that also carries the Cls() class. Several
                        // inner-content styles below use it as a :not() argument to exclude such
                        // controls.
                        Selector PlainMultiStyleTextBox() =>
                                Selectors.Class(Selectors.OfType(null, typeof(MultiStyleTextBox)), daa.eqy.Cls());

                        // These base setters apply to every MultiStyleTextBox using this theme.
                        // Foreground and caret brush share the same resource key, so they change
                        // together.
                        ControlTheme theme = new ControlTheme { TargetType = typeof(MultiStyleTextBox) };
                        theme.Add(Dynamic(TemplatedControl.ForegroundProperty, daa.eqy.CMs()));
                        theme.Add(Dynamic(TemplatedControl.BackgroundProperty, daa.eqy.CMT()));
                        theme.Add(Dynamic(TextBox.CaretBrushProperty, daa.eqy.CMs()));
                        theme.Add(Dynamic(TemplatedControl.BorderBrushProperty, daa.eqy.CMt()));
                        theme.Add(Dynamic(TextBox.SelectionBrushProperty, daa.eqy.CMU()));
                        theme.Add(Dynamic(TemplatedControl.BorderThicknessProperty, daa.eqy.CMu()));
                        theme.Add(Dynamic(TemplatedControl.CornerRadiusProperty, daa.eqy.CLR()));
                        theme.Add(Dynamic(Layoutable.MinHeightProperty, daa.eqy.CMV()));
                        theme.Add(Dynamic(Layoutable.MinWidthProperty, daa.eqy.CMv()));
                        theme.Add(Dynamic(TemplatedControl.PaddingProperty, daa.eqy.CMW()));
                        // A null focus adorner suppresses the default focus visual for this
                        // control.
                        theme.Add(new Setter(Control.FocusAdornerProperty, null));
                        theme.Add(new Setter(ScrollViewer.IsScrollChainingEnabledProperty, true));

                        object contextFlyout;
                        // Desktop is tested before Mobile, so if both options would apply, the
                        // desktop flyout wins. If neither applies, the value stays null and the
                        // setter clears the context flyout. Unlike the other resources, the flyout
                        // is resolved once, here, through StaticResourceExtension.
                        if (OnFormFactorExtension.ShouldProvideOption(serviceProvider, FormFactorType.Desktop))
                        {
                                contextFlyout = new StaticResourceExtension(daa.eqy.Ns()).ProvideValue(serviceProvider);
                        }
                        else if (OnFormFactorExtension.ShouldProvideOption(serviceProvider, FormFactorType.Mobile))
                        {
                                contextFlyout = new StaticResourceExtension(daa.eqy.NT()).ProvideValue(serviceProvider);
                        }
                        else
                        {
                                contextFlyout = null;
                        }
                        theme.Add(new Setter(Control.ContextFlyoutProperty, contextFlyout));

                        // bf is handed to the runtime factory as a function pointer, so the
                        // template's content is created through that factory later rather than at
                        // this point.
                        theme.Add(new Setter(TemplatedControl.TemplateProperty,
                                new ControlTemplate { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((IntPtr)(delegate*<IServiceProvider, object>)&bf, serviceProvider) }));

                        // The three class styles that follow use the same pattern. Each sets the
                        // control foreground, then restyles the template Border with key Ckt() and
                        // one or two template TextBlocks.
                        Style descriptionStyle = new Style { Selector = Selectors.Class(Selectors.Nesting(null), daa.eqy.acw()) };
                        descriptionStyle.Add(Dynamic(TemplatedControl.ForegroundProperty, daa.eqy.CMw()));
                        Style descriptionBorder = new Style { Selector = TemplatePart(typeof(Border), daa.eqy.Ckt()) };
                        descriptionBorder.Add(Dynamic(Border.BackgroundProperty, daa.eqy.CMX()));
                        descriptionBorder.Add(Dynamic(Border.BorderBrushProperty, daa.eqy.CMx()));
                        descriptionStyle.Add(descriptionBorder);
                        // Or makes the foreground apply to both named TextBlocks. The title style
                        // further down recolours only the first of them.
                        Style descriptionText = new Style
                        {
                                Selector = Selectors.Or(
                                        TemplatePart(typeof(TextBlock), daa.eqy.abz()),
                                        TemplatePart(typeof(TextBlock), daa.eqy.CMY())),
                        };
                        descriptionText.Add(Dynamic(TextBlock.ForegroundProperty, daa.eqy.CMy()));
                        descriptionStyle.Add(descriptionText);
                        theme.Add(descriptionStyle);

                        Style titleStyle = new Style { Selector = Selectors.Class(Selectors.Nesting(null), daa.eqy.OG()) };
                        titleStyle.Add(Dynamic(TemplatedControl.ForegroundProperty, daa.eqy.CMZ()));
                        Style titleBorder = new Style { Selector = TemplatePart(typeof(Border), daa.eqy.Ckt()) };
                        titleBorder.Add(Dynamic(Border.BorderBrushProperty, daa.eqy.CMz()));
                        titleBorder.Add(Dynamic(Border.BackgroundProperty, daa.eqy.CmA()));
                        titleStyle.Add(titleBorder);
                        Style titleText = new Style { Selector = TemplatePart(typeof(TextBlock), daa.eqy.abz()) };
                        titleText.Add(Dynamic(TextBlock.ForegroundProperty, daa.eqy.Cma()));
                        titleStyle.Add(titleText);
                        theme.Add(titleStyle);

                        // Unlike the description and title styles, this one also overrides the
                        // border thickness.
                        Style checkStyle = new Style { Selector = Selectors.Class(Selectors.Nesting(null), daa.eqy.CkU()) };
                        checkStyle.Add(Dynamic(TemplatedControl.ForegroundProperty, daa.eqy.CmB()));
                        Style checkText = new Style { Selector = TemplatePart(typeof(TextBlock), daa.eqy.abz()) };
                        checkText.Add(Dynamic(TextBlock.ForegroundProperty, daa.eqy.Cmb()));
                        checkStyle.Add(checkText);
                        Style checkBorder = new Style { Selector = TemplatePart(typeof(Border), daa.eqy.Ckt()) };
                        checkBorder.Add(Dynamic(Border.BackgroundProperty, daa.eqy.CmC()));
                        checkBorder.Add(Dynamic(Border.BorderBrushProperty, daa.eqy.Cmc()));
                        checkBorder.Add(Dynamic(Border.BorderThicknessProperty, daa.eqy.CmD()));
                        checkStyle.Add(checkBorder);
                        theme.Add(checkStyle);

                        // Has the same target as TemplatePart, but with a class test before
                        // /template/, which the helper cannot express. It therefore reads ^.Cmd()
                        // /template/ Border#Ckt().
                        Style classBorder = new Style
                        {
                                Selector = Selectors.Name(Selectors.OfType(Selectors.Template(Selectors.Class(Selectors.Nesting(null), daa.eqy.Cmd())), typeof(Border)), daa.eqy.Ckt()),
                        };
                        classBorder.Add(Dynamic(Border.BorderBrushProperty, daa.eqy.CmE()));
                        theme.Add(classBorder);

                        // The cursor name is parsed once, while the theme is built, and the
                        // resulting Cursor object is shared by every matching TextBlock.
                        Style cursorStyle = new Style { Selector = TemplatePart(typeof(TextBlock), daa.eqy.CMY()) };
                        cursorStyle.Add(new Setter(InputElement.CursorProperty, Cursor.Parse(daa.eqy.Cme())));
                        theme.Add(cursorStyle);

                        // Selector is ^[UseFloatingWatermark=True]:not(.Cls()) /template/
                        // TextBlock#CMY(). It forces the named TextBlock visible only while
                        // floating watermarks are on and the control lacks that class.
                        Style watermarkStyle = new Style
                        {
                                Selector = Selectors.Name(
                                        Selectors.OfType(
                                                Selectors.Template(Selectors.Not(
                                                        Selectors.PropertyEquals(Selectors.Nesting(null), TextBox.UseFloatingWatermarkProperty, true),
                                                        Selectors.Class(null, daa.eqy.Cls()))),
                                                typeof(TextBlock)),
                                        daa.eqy.CMY()),
                        };
                        watermarkStyle.Add(new Setter(Visual.IsVisibleProperty, true));
                        theme.Add(watermarkStyle);

                        // The inner-right styles all write InnerRightContent, and a text box can
                        // match several of them. In that case the style added later in this method
                        // takes precedence. This first one needs a single-line, editable control
                        // with class RX() that is not excluded by PlainMultiStyleTextBox.
                        Style firstRightStyle = new Style
                        {
                                Selector = Selectors.Not(
                                        Selectors.PropertyEquals(
                                                Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.RX()), TextBox.AcceptsReturnProperty, false),
                                                TextBox.IsReadOnlyProperty, false),
                                        PlainMultiStyleTextBox()),
                        };
                        firstRightStyle.Add(new Setter(TextBox.InnerRightContentProperty, Deferred(&bG)));
                        theme.Add(firstRightStyle);

                        // Requires two classes, oG() and CkU(), besides being single-line and
                        // editable. A control that carries only oG() gets no content from this
                        // style.
                        Style secondRightStyle = new Style
                        {
                                Selector = Selectors.Not(
                                        Selectors.Class(
                                                Selectors.PropertyEquals(
                                                        Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.oG()), TextBox.AcceptsReturnProperty, false),
                                                        TextBox.IsReadOnlyProperty, false),
                                                daa.eqy.CkU()),
                                        PlainMultiStyleTextBox()),
                        };
                        secondRightStyle.Add(new Setter(TextBox.InnerRightContentProperty, Deferred(&bg)));
                        theme.Add(secondRightStyle);

                        // This is the only style here that sets InnerLeftContent. It has no
                        // PlainMultiStyleTextBox exclusion, so it applies whenever class og() is
                        // present on a single-line, editable control.
                        Style leftStyle = new Style
                        {
                                Selector = Selectors.PropertyEquals(
                                        Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.og()), TextBox.AcceptsReturnProperty, false),
                                        TextBox.IsReadOnlyProperty, false),
                        };
                        leftStyle.Add(new Setter(TextBox.InnerLeftContentProperty, Deferred(&bH)));
                        theme.Add(leftStyle);

                        // Has the same conditions as the first right-side style, but is keyed on
                        // class tI() and builds its content from bh.
                        Style thirdRightStyle = new Style
                        {
                                Selector = Selectors.Not(
                                        Selectors.PropertyEquals(
                                                Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.tI()), TextBox.AcceptsReturnProperty, false),
                                                TextBox.IsReadOnlyProperty, false),
                                        PlainMultiStyleTextBox()),
                        };
                        thirdRightStyle.Add(new Setter(TextBox.InnerRightContentProperty, Deferred(&bh)));
                        theme.Add(thirdRightStyle);

                        // IsReadOnly is not tested here, so read-only single-line controls with
                        // class tg() still get this content.
                        Style fourthRightStyle = new Style
                        {
                                Selector = Selectors.Not(
                                        Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.tg()), TextBox.AcceptsReturnProperty, false),
                                        PlainMultiStyleTextBox()),
                        };
                        fourthRightStyle.Add(new Setter(TextBox.InnerRightContentProperty, Deferred(&bI)));
                        theme.Add(fourthRightStyle);

                        // Has neither the IsReadOnly test nor the PlainMultiStyleTextBox
                        // exclusion, so the only requirements are class Cmh() and AcceptsReturn
                        // being false.
                        Style fifthRightStyle = new Style
                        {
                                Selector = Selectors.PropertyEquals(Selectors.Class(Selectors.Nesting(null), daa.eqy.Cmh()), TextBox.AcceptsReturnProperty, false),
                        };
                        fifthRightStyle.Add(new Setter(TextBox.InnerRightContentProperty, Deferred(&bi)));
                        theme.Add(fifthRightStyle);

                        // The theme is returned as object for the caller to use. Nothing here
                        // seals it or registers it anywhere.
                        return theme;
                }
        }
}
