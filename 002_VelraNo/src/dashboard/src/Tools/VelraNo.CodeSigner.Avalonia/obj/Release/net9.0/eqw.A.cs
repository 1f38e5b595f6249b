/*
 * Builds Avalonia styling objects from code: factory methods return freshly made Styles or
 * ResourceDictionary instances that an overload fills, two providers map XML namespace keys to
 * lists of CLR namespace and assembly pairs, and nested class B builds control themes for ListBox
 * and ListBoxItem. Each theme method takes one context from the service provider and threads it
 * through every setter and nested style it builds. Calls to that context's A and F pair up like
 * nested brackets around each object being filled, so any added block must keep that pairing.
 * Visual templates are not built here but handed over as function pointers, run later.
 */
namespace CompiledAvaloniaXaml
{
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public partial class eqw
    {
        /// <summary>
        /// Each call allocates a new Styles and fills it through the overload, so callers never
        /// share an instance and nothing is cached between calls.
        /// </summary>
        public static Avalonia.Styling.Styles xuv(System.IServiceProvider serviceProvider)
        {
            var styles = new Avalonia.Styling.Styles();
            xuu(serviceProvider, styles);
            return styles;
        }

        public static Avalonia.Styling.Styles xux(System.IServiceProvider serviceProvider)
        {
            var styles = new Avalonia.Styling.Styles();
            xuw(serviceProvider, styles);
            return styles;
        }

        /// <summary>
        /// Works like xuz but is internal and fills through the A overload that takes the
        /// dictionary. A repeated call yields a separate dictionary.
        /// </summary>
        internal static Avalonia.Controls.ResourceDictionary A(System.IServiceProvider serviceProvider)
        {
            var resources = new Avalonia.Controls.ResourceDictionary();
            A(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Returns a new ResourceDictionary per call, filled by xuy before it is handed back.
        /// </summary>
        public static Avalonia.Controls.ResourceDictionary xuz(System.IServiceProvider serviceProvider)
        {
            var resources = new Avalonia.Controls.ResourceDictionary();
            xuy(serviceProvider, resources);
            return resources;
        }

        /// <summary>
        /// Supplies the XML namespace map through XmlNamespaces, building it on first read and
        /// reusing it after. The static xvb instance is the shared one, but each instance keeps its
        /// own cache.
        /// </summary>
        internal class eqx : Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            /// <summary>
            /// Null until XmlNamespaces is first read; after that it holds the map from Build.
            /// </summary>
            private System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> namespaces;

            public static Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider xvb =
                new eqw.eqx();

            /// <summary>
            /// Pairs a CLR namespace with the assembly that holds it; the argument order is
            /// namespace first, assembly second.
            /// </summary>
            static Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo Info(string clrNamespace, string assemblyName) => new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo() { ClrNamespace = clrNamespace, ClrAssemblyName = assemblyName };

            /// <summary>
            /// Fills a new map on each call; XmlNamespaces ensures that happens once per instance
            /// in normal use.
            /// </summary>
            static System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> Build()
            {
                // The capacity matches the number of Add calls below, so the map never grows.
                // Dictionary.Add throws on a repeated key, so every key string added here must
                // differ from the others.
                var map = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>>(5);
                // One XML namespace key can resolve to many CLR namespaces, in several assemblies;
                // lookups for this key see the pairs in this order. Some namespace strings appear
                // under more than one assembly, e.g. crR with crr and again with crT.
                map.Add(daa.eqy.Px(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.crR(), daa.eqy.crr()), Info(daa.eqy.crS(), daa.eqy.crr()), Info(daa.eqy.crs(), daa.eqy.crr()), Info(daa.eqy.crT(), daa.eqy.crr()), Info(daa.eqy.crt(), daa.eqy.crr()), Info(daa.eqy.crU(), daa.eqy.crr()), Info(daa.eqy.cru(), daa.eqy.crr()), Info(daa.eqy.crV(), daa.eqy.crr()), Info(daa.eqy.crv(), daa.eqy.crr()), Info(daa.eqy.crW(), daa.eqy.crr()), Info(daa.eqy.crw(), daa.eqy.crr()), Info(daa.eqy.crX(), daa.eqy.crr()), Info(daa.eqy.crx(), daa.eqy.crr()), Info(daa.eqy.crY(), daa.eqy.crr()), Info(daa.eqy.cry(), daa.eqy.crr()), Info(daa.eqy.crR(), daa.eqy.crT()), Info(daa.eqy.crZ(), daa.eqy.crT()), Info(daa.eqy.crT(), daa.eqy.crT()), Info(daa.eqy.crz(), daa.eqy.crT()), Info(daa.eqy.cSA(), daa.eqy.crT()), Info(daa.eqy.cSa(), daa.eqy.crT()), Info(daa.eqy.cSB(), daa.eqy.crT()), Info(daa.eqy.cSb(), daa.eqy.crT()), Info(daa.eqy.cSC(), daa.eqy.crT()), Info(daa.eqy.cSc(), daa.eqy.crT()), Info(daa.eqy.cSD(), daa.eqy.crT()), Info(daa.eqy.cSd(), daa.eqy.cSd()), Info(daa.eqy.crt(), daa.eqy.cSE()), Info(daa.eqy.cSe(), daa.eqy.cSE()), Info(daa.eqy.cSF(), daa.eqy.cSf()), Info(daa.eqy.cSG(), daa.eqy.cSf()), Info(daa.eqy.cSg(), daa.eqy.cSf()), Info(daa.eqy.cSH(), daa.eqy.cSH()), Info(daa.eqy.cSh(), daa.eqy.cSh()), Info(daa.eqy.cSI(), daa.eqy.Mk()) });
                // This key is present but maps to an empty list, so a lookup finds it and then
                // gets no CLR namespaces, which differs from a missing key.
                map.Add(daa.eqy.aiK(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[0]);
                map.Add(daa.eqy.cSi(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.cSJ(), daa.eqy.Mk()) });
                map.Add(daa.eqy.cSj(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.cSK(), daa.eqy.Mk()) });
                // Here the namespace and the assembly come from the same call, Mk, for both parts
                // of the pair.
                map.Add(daa.eqy.aoI(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.Mk(), daa.eqy.Mk()) });
                return map;
            }
            /// <summary>
            /// The ??= assignment is not locked: two threads reading first at once may each run
            /// Build, and the later store wins. Both maps hold the same entries, so readers see
            /// equal content.
            /// </summary>
            public virtual System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces => namespaces ??= Build();
        }

        /// <summary>
        /// Same shape as eqx with a smaller map: three keys instead of five.
        /// </summary>
        internal class a : Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            private System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> namespaces;

            public static Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider xvd =
                new eqw.a();

            static Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo Info(string clrNamespace, string assemblyName) => new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo() { ClrNamespace = clrNamespace, ClrAssemblyName = assemblyName };

            /// <summary>
            /// Unlike eqx.Build, this map has no cSi or cSj entries.
            /// </summary>
            static System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> Build()
            {
                var map = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>>(3);
                // The same pairs in the same order as the first entry of eqx, so both providers
                // resolve this key alike.
                map.Add(daa.eqy.Px(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.crR(), daa.eqy.crr()), Info(daa.eqy.crS(), daa.eqy.crr()), Info(daa.eqy.crs(), daa.eqy.crr()), Info(daa.eqy.crT(), daa.eqy.crr()), Info(daa.eqy.crt(), daa.eqy.crr()), Info(daa.eqy.crU(), daa.eqy.crr()), Info(daa.eqy.cru(), daa.eqy.crr()), Info(daa.eqy.crV(), daa.eqy.crr()), Info(daa.eqy.crv(), daa.eqy.crr()), Info(daa.eqy.crW(), daa.eqy.crr()), Info(daa.eqy.crw(), daa.eqy.crr()), Info(daa.eqy.crX(), daa.eqy.crr()), Info(daa.eqy.crx(), daa.eqy.crr()), Info(daa.eqy.crY(), daa.eqy.crr()), Info(daa.eqy.cry(), daa.eqy.crr()), Info(daa.eqy.crR(), daa.eqy.crT()), Info(daa.eqy.crZ(), daa.eqy.crT()), Info(daa.eqy.crT(), daa.eqy.crT()), Info(daa.eqy.crz(), daa.eqy.crT()), Info(daa.eqy.cSA(), daa.eqy.crT()), Info(daa.eqy.cSa(), daa.eqy.crT()), Info(daa.eqy.cSB(), daa.eqy.crT()), Info(daa.eqy.cSb(), daa.eqy.crT()), Info(daa.eqy.cSC(), daa.eqy.crT()), Info(daa.eqy.cSc(), daa.eqy.crT()), Info(daa.eqy.cSD(), daa.eqy.crT()), Info(daa.eqy.cSd(), daa.eqy.cSd()), Info(daa.eqy.crt(), daa.eqy.cSE()), Info(daa.eqy.cSe(), daa.eqy.cSE()), Info(daa.eqy.cSF(), daa.eqy.cSf()), Info(daa.eqy.cSG(), daa.eqy.cSf()), Info(daa.eqy.cSg(), daa.eqy.cSf()), Info(daa.eqy.cSH(), daa.eqy.cSH()), Info(daa.eqy.cSh(), daa.eqy.cSh()), Info(daa.eqy.cSI(), daa.eqy.Mk()) });
                map.Add(daa.eqy.aiK(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[0]);
                // Same key as the last entry of eqx but a different pair: cSI with Mk here,
                // against Mk with Mk there.
                map.Add(daa.eqy.aoI(), new Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo[] { Info(daa.eqy.cSI(), daa.eqy.Mk()) });
                return map;
            }
            /// <summary>
            /// Lazy and unlocked in the same way as eqx.XmlNamespaces.
            /// </summary>
            public virtual System.Collections.Generic.IReadOnlyDictionary<string, System.Collections.Generic.IReadOnlyList<Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> XmlNamespaces => namespaces ??= Build();
        }

        private partial class B
        {
            /// <summary>
            /// Returns a ControlTheme aimed at ListBox, typed as object. Resource-backed setters
            /// are built step by step against the context. Fixed values are added as literal
            /// setters. The two templates are deferred. A nested style ends the theme.
            /// </summary>
            public static unsafe object A(System.IServiceProvider serviceProvider)
            {
                var context = a(serviceProvider);
                var theme = new Avalonia.Styling.ControlTheme();
                context.A(theme);
                // TargetType is set before any setter is added, so the properties that follow
                // belong to ListBox.
                theme.TargetType = typeof(Avalonia.Controls.ListBox);

                var backgroundSetter = new Avalonia.Styling.Setter();
                context.A(backgroundSetter);
                backgroundSetter.Property = Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty;
                // A DynamicResourceExtension looks up its key when ProvideValue runs and follows
                // later changes to that resource, so the background updates if the resource is
                // replaced.
                var backgroundResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSk());
                // xui is set just before ProvideValue and set back to null right after, so only
                // the ProvideValue call sees it. Every resource lookup in this class repeats that
                // three-step order.
                context.xui = global::A.Y.A();
                var backgroundValue = backgroundResource.ProvideValue(context);
                context.xui = null;
                backgroundSetter.Value = backgroundValue;
                // Closes the A call made for this setter before the setter joins the theme.
                context.F();
                theme.Add(backgroundSetter);

                var borderBrushSetter = new Avalonia.Styling.Setter();
                context.A(borderBrushSetter);
                borderBrushSetter.Property = Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
                var borderBrushResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSL());
                context.xui = global::A.Y.A();
                var borderBrushValue = borderBrushResource.ProvideValue(context);
                context.xui = null;
                borderBrushSetter.Value = borderBrushValue;
                context.F();
                theme.Add(borderBrushSetter);

                var borderThicknessSetter = new Avalonia.Styling.Setter();
                context.A(borderThicknessSetter);
                borderThicknessSetter.Property = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty;
                var borderThicknessResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSl());
                context.xui = global::A.Y.A();
                var borderThicknessValue = borderThicknessResource.ProvideValue(context);
                context.xui = null;
                borderThicknessSetter.Value = borderThicknessValue;
                context.F();
                theme.Add(borderThicknessSetter);

                // Literal setters skip the context and the A/F pairing because no markup extension
                // is evaluated. The padding is 10 on each of the four sides.
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty, Value = new Avalonia.Thickness(10, 10, 10, 10) });
                // Disabled stops horizontal scrolling, while Auto on the next line shows the
                // vertical bar only when content overflows.
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.ScrollViewer.HorizontalScrollBarVisibilityProperty, Value = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.ScrollViewer.VerticalScrollBarVisibilityProperty, Value = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.ScrollViewer.IsScrollChainingEnabledProperty, Value = true });
                // The items panel is not created now. The function pointer to xve is stored with
                // the context and run each time the panel template is built, so every ListBox gets
                // its own panel.
                theme.Add(new Avalonia.Styling.Setter
                {
                    Property = Avalonia.Controls.ItemsControl.ItemsPanelProperty,
                    Value = new Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate
                    {
                        Content = Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Avalonia.Controls.Control>((System.IntPtr)(delegate*<System.IServiceProvider, object>)&xve, context)
                    }
                });
                // The control template is deferred the same way, through function b. Taking the
                // address of a static method is why this method is marked unsafe.
                theme.Add(new Avalonia.Styling.Setter
                {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                    Value = new Avalonia.Markup.Xaml.Templates.ControlTemplate
                    {
                        Content = Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Avalonia.Controls.Control>((System.IntPtr)(delegate*<System.IServiceProvider, object>)&b, context)
                    }
                });

                // The nested style opens with its own A call and is closed by the F after its
                // setter is added. The theme's own F comes last, just before return.
                var borderStyle = new Avalonia.Styling.Style();
                context.A(borderStyle);
                // Read from the inside out: Nesting(null) stands for the ListBox being themed.
                // Class requires the acw class on it. Template moves into its template. OfType and
                // Name then pick the Border named by cSM. The opacity below applies only while the
                // ListBox carries that class.
                borderStyle.Selector = Avalonia.Styling.Selectors.Name(
                    Avalonia.Styling.Selectors.OfType(
                        Avalonia.Styling.Selectors.Template(
                            Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.acw())),
                        typeof(Avalonia.Controls.Border)),
                    daa.eqy.cSM());
                var opacitySetter = new Avalonia.Styling.Setter();
                context.A(opacitySetter);
                opacitySetter.Property = Avalonia.Visual.OpacityProperty;
                var opacityResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSm());
                context.xui = global::A.Y.A();
                var opacityValue = opacityResource.ProvideValue(context);
                context.xui = null;
                opacitySetter.Value = opacityValue;
                context.F();
                borderStyle.Add(opacitySetter);
                context.F();
                theme.Add(borderStyle);
                context.F();
                return theme;
            }

            /// <summary>
            /// Returns a ControlTheme aimed at ListBoxItem with flat defaults, a deferred template,
            /// and five nested styles. Each nested style sets the ContentPresenter background from
            /// a resource, depending on which classes the item has.
            /// </summary>
            public static unsafe object C(System.IServiceProvider serviceProvider)
            {
                var context = a(serviceProvider);
                var theme = new Avalonia.Styling.ControlTheme();
                context.A(theme);
                theme.TargetType = typeof(Avalonia.Controls.ListBoxItem);

                // The uint is an ARGB color whose alpha byte is zero, so background and border
                // brush are fully transparent.
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0x00ffffffu) });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty, Value = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0x00ffffffu) });
                // Zero thickness and zero padding mean the item adds no spacing of its own around
                // its content.
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty, Value = new Avalonia.Thickness(0, 0, 0, 0) });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty, Value = new Avalonia.Thickness(0, 0, 0, 0) });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Layout.Layoutable.HorizontalAlignmentProperty, Value = Avalonia.Layout.HorizontalAlignment.Stretch });
                theme.Add(new Avalonia.Styling.Setter { Property = Avalonia.Controls.ContentControl.HorizontalContentAlignmentProperty, Value = Avalonia.Layout.HorizontalAlignment.Stretch });
                // The item template is deferred through function c, built anew for each
                // ListBoxItem that applies this theme.
                theme.Add(new Avalonia.Styling.Setter
                {
                    Property = Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                    Value = new Avalonia.Markup.Xaml.Templates.ControlTemplate
                    {
                        Content = Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Avalonia.Controls.Control>((System.IntPtr)(delegate*<System.IServiceProvider, object>)&c, context)
                    }
                });

                // All five nested styles follow one pattern: open with A, pick a ContentPresenter
                // inside the item template by the item's classes, set its background from a
                // dynamic resource, then close the setter and the style with F.
                var firstStyle = new Avalonia.Styling.Style();
                context.A(firstStyle);
                // Matches when the item has the OG class, whatever other classes it also carries.
                firstStyle.Selector = Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.OG())), typeof(Avalonia.Controls.Presenters.ContentPresenter));
                var firstSetter = new Avalonia.Styling.Setter();
                context.A(firstSetter);
                firstSetter.Property = Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
                var firstResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSN());
                context.xui = global::A.Y.A();
                var firstValue = firstResource.ProvideValue(context);
                context.xui = null;
                firstSetter.Value = firstValue;
                context.F();
                firstStyle.Add(firstSetter);
                context.F();
                theme.Add(firstStyle);

                // Matches on the WF class alone, so it also applies to items that carry WF
                // together with CkU or OG.
                var secondStyle = new Avalonia.Styling.Style();
                context.A(secondStyle);
                secondStyle.Selector = Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.WF())), typeof(Avalonia.Controls.Presenters.ContentPresenter));
                var secondSetter = new Avalonia.Styling.Setter();
                context.A(secondSetter);
                secondSetter.Property = Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
                var secondResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSn());
                context.xui = global::A.Y.A();
                var secondValue = secondResource.ProvideValue(context);
                context.xui = null;
                secondSetter.Value = secondValue;
                context.F();
                secondStyle.Add(secondSetter);
                context.F();
                theme.Add(secondStyle);

                // Chaining two Class selectors means both must be present: WF and CkU.
                var thirdStyle = new Avalonia.Styling.Style();
                context.A(thirdStyle);
                thirdStyle.Selector = Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.WF()), daa.eqy.CkU())), typeof(Avalonia.Controls.Presenters.ContentPresenter));
                var thirdSetter = new Avalonia.Styling.Setter();
                context.A(thirdSetter);
                thirdSetter.Property = Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
                var thirdResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSO());
                context.xui = global::A.Y.A();
                var thirdValue = thirdResource.ProvideValue(context);
                context.xui = null;
                thirdSetter.Value = thirdValue;
                context.F();
                thirdStyle.Add(thirdSetter);
                context.F();
                theme.Add(thirdStyle);

                // WF together with OG uses the same resource key, cSO, as the style above, so
                // those two class mixes show the same background.
                var fourthStyle = new Avalonia.Styling.Style();
                context.A(fourthStyle);
                fourthStyle.Selector = Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.WF()), daa.eqy.OG())), typeof(Avalonia.Controls.Presenters.ContentPresenter));
                var fourthSetter = new Avalonia.Styling.Setter();
                context.A(fourthSetter);
                fourthSetter.Property = Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
                // Same key as the third style, so changing that resource changes both states
                // together.
                var fourthResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSO());
                context.xui = global::A.Y.A();
                var fourthValue = fourthResource.ProvideValue(context);
                context.xui = null;
                fourthSetter.Value = fourthValue;
                context.F();
                fourthStyle.Add(fourthSetter);
                context.F();
                theme.Add(fourthStyle);

                // Requires WF, CkU and OG at once. An item with all three matches every style
                // here. This one is added last, so it wins and cSo sets the background. Moving it
                // earlier would let another style win.
                var fifthStyle = new Avalonia.Styling.Style();
                context.A(fifthStyle);
                fifthStyle.Selector = Avalonia.Styling.Selectors.OfType(Avalonia.Styling.Selectors.Template(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Class(Avalonia.Styling.Selectors.Nesting(null), daa.eqy.WF()), daa.eqy.CkU()), daa.eqy.OG())), typeof(Avalonia.Controls.Presenters.ContentPresenter));
                var fifthSetter = new Avalonia.Styling.Setter();
                context.A(fifthSetter);
                fifthSetter.Property = Avalonia.Controls.Presenters.ContentPresenter.BackgroundProperty;
                var fifthResource = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(daa.eqy.cSo());
                context.xui = global::A.Y.A();
                var fifthValue = fifthResource.ProvideValue(context);
                context.xui = null;
                fifthSetter.Value = fifthValue;
                context.F();
                fifthStyle.Add(fifthSetter);
                context.F();
                theme.Add(fifthStyle);
                // Closes the A call made for the theme itself at the start of C, so the nested
                // pairing is complete before the theme is returned.
                context.F();
                return theme;
            }
        }
    }
}
