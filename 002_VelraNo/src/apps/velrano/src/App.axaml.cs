/*
 * Builds styling pieces for the Avalonia application: a helper that formats an RGBA colour as a
 * palette colour line, and a ControlTheme for WebsiteNavButton built in code. The theme sets the
 * button's brushes, padding and corner radius through dynamic resources, so these values follow
 * resource changes at runtime. It also installs a template and nested styles that restyle the
 * named ContentPresenter inside that template. State colours come from CreatePresenterStateStyle,
 * which each state style calls with its own pseudo-class and three resource keys. Style order
 * matters: when several states apply, styles declared later take precedence over earlier ones.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using VelraNo.Win32;
using PaletteColors = VelraNo.ApplicationSettings.PaletteColors;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Animation;
using VelraNo.Controls;
using Avalonia.Styling;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media.Transformation;

namespace VelraNo;

/// <summary>
/// Avalonia 应用程序主类
/// 负责应用程序初始化、主题配置、服务启动等全局操作
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// 将 RGBA 值转换为得克萨斯调色板颜色格式
    /// </summary>
    /// <param name="name">调色板颜色名称</param>
    /// <param name="r">红色分量 (0-255)</param>
    /// <param name="g">绿色分量 (0-255)</param>
    /// <param name="b">蓝色分量 (0-255)</param>
    /// <param name="a">Alpha 透明度 (0.0-1.0)</param>
    /// <returns>格式化的颜色字符串</returns>
    public string RGBAtoPaletteColor(string name, int r, int g, int b, float a) {
        // Alpha arrives as a fraction and is scaled to a byte with Math.Round, whose default mode
        // rounds halves to even. For example, 0.5 gives 127.5, which rounds to 128, and 1.0 gives
        // 255. Nothing clamps the input, so 1.2 would produce 306.
        int a255 = (int) Math.Round(a * 255);
        // Alpha is written first, then red, green and blue. For name "x" and (10, 20, 30, 0.5) the
        // result is "-texc-x: 128, 10, 20, 30;".
        return $"-texc-{name}: {a255}, {r}, {g}, {b};";
    }

    /// <summary>
    /// 创建网站导航按钮的控件主题
    /// </summary>
    /// <returns>网站导航按钮的控件主题</returns>
    private static ControlTheme CreateWebsiteNavButtonTheme() {
        // Top-level setters act on the button itself. Their DynamicResourceExtension values
        // resolve against the resource tree and update when those resources change. Alignment is
        // fixed to left and centre rather than driven by resources.
        var theme = new ControlTheme(typeof(WebsiteNavButton)) {
            Setters = {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(ResourceKeys.NavButtonBackground)),
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(ResourceKeys.NavButtonForeground)),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(ResourceKeys.NavButtonBorderBrush)),
                new Setter(TemplatedControl.BorderThicknessProperty, new DynamicResourceExtension(ResourceKeys.NavButtonBorderThickness)),
                new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension(ResourceKeys.NavButtonCornerRadius)),
                new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension(ResourceKeys.NavButtonPadding)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(ResourceKeys.NavButtonRestTransform)),
                new Setter(Animatable.TransitionsProperty, new Transitions {
                    new TransformOperationsTransition {
                        // Only the button's own RenderTransform animates here, over 75 ms,
                        // starting from the parsed rest transform. The presenter's transform has
                        // its own slower transition below.
                        Property = Visual.RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(75)
                    }
                }),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<WebsiteNavButton>(CreateWebsiteNavButtonTemplate))
            },
            Children = {
                // 内容呈现器的过渡动画
                new Style(x => x.Nesting().Template().OfType<ContentPresenter>()) {
                    // These transitions sit on the template's ContentPresenter because every state
                    // style below sets brushes and transforms on that presenter, not on the
                    // button. Without them, colour changes between states would jump instantly.
                    Setters = {
                        new Setter(Animatable.TransitionsProperty, new Transitions {
                            new BrushTransition {
                                // Foreground and background fade over 250 ms, while the pressed
                                // transform takes 200 ms. BorderBrush has no transition, so border
                                // colour changes at once.
                                Property = ContentPresenter.ForegroundProperty,
                                Duration = TimeSpan.FromMilliseconds(250)
                            },
                            new BrushTransition {
                                Property = ContentPresenter.BackgroundProperty,
                                Duration = TimeSpan.FromMilliseconds(250)
                            },
                            new TransformOperationsTransition {
                                Property = Visual.RenderTransformProperty,
                                Duration = TimeSpan.FromMilliseconds(200)
                            }
                        })
                    }
                },
                CreatePresenterStateStyle(ResourceKeys.PointerOverPseudoClass,
                    ResourceKeys.NavButtonPointerOverBackground,
                    ResourceKeys.NavButtonPointerOverBorderBrush,
                    ResourceKeys.NavButtonPointerOverForeground),
                new Style(x => x.Nesting().Class(ResourceKeys.PressedPseudoClass).Template().OfType<ContentPresenter>().Name(ResourceKeys.ContentPresenterName)) {
                    Setters = {
                        new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(ResourceKeys.NavButtonPressedTransform))
                    }
                },
                CreatePresenterStateStyle(ResourceKeys.PressedPseudoClass,
                    ResourceKeys.NavButtonPressedBackground,
                    ResourceKeys.NavButtonPressedBorderBrush,
                    ResourceKeys.NavButtonPressedForeground),
                CreatePresenterStateStyle(ResourceKeys.SelectedPseudoClass,
                    ResourceKeys.NavButtonSelectedBackground,
                    ResourceKeys.NavButtonSelectedBorderBrush,
                    ResourceKeys.NavButtonSelectedForeground),
                // 激活状态
                new Style(x => x.Nesting().Class(ResourceKeys.ActiveClass)) {
                    Children = {
                        new Style(x => x.Nesting().Template().OfType<ContentPresenter>().Name(ResourceKeys.ContentPresenterName)) {
                            // Inside the active class, the presenter first takes the active
                            // brushes. The pointer-over, pressed and selected styles that follow
                            // then replace them, so an active button still shows distinct state
                            // colours.
                            Setters = {
                                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(ResourceKeys.NavButtonActiveBackground)),
                                new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(ResourceKeys.NavButtonActiveBorderBrush)),
                                new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(ResourceKeys.NavButtonActiveForeground))
                            }
                        },
                        CreatePresenterStateStyle(ResourceKeys.PointerOverPseudoClass,
                            ResourceKeys.NavButtonActivePointerOverBackground,
                            ResourceKeys.NavButtonActivePointerOverBorderBrush,
                            ResourceKeys.NavButtonActivePointerOverForeground),
                        CreatePresenterStateStyle(ResourceKeys.PressedPseudoClass,
                            ResourceKeys.NavButtonActivePressedBackground,
                            ResourceKeys.NavButtonActivePressedBorderBrush,
                            ResourceKeys.NavButtonActivePressedForeground),
                        CreatePresenterStateStyle(ResourceKeys.SelectedPseudoClass,
                            ResourceKeys.NavButtonActiveSelectedBackground,
                            ResourceKeys.NavButtonActiveSelectedBorderBrush,
                            ResourceKeys.NavButtonActiveSelectedForeground)
                    }
                }
            }
        };
        // Each call builds a new theme object, and nothing here caches it.
        return theme;
    }

    /// <summary>
    /// 创建指定状态下内容呈现器的背景、边框与前景样式
    /// </summary>
    /// <param name="stateClass">状态类名</param>
    /// <param name="backgroundKey">背景资源键</param>
    /// <param name="borderBrushKey">边框资源键</param>
    /// <param name="foregroundKey">前景资源键</param>
    /// <returns>状态样式</returns>
    private static Style CreatePresenterStateStyle(string stateClass, object backgroundKey, object borderBrushKey, object foregroundKey) {
        // The selector chains the nested control, the state class, its template and the
        // ContentPresenter carrying the shared name. As a result, the style only reaches that
        // named presenter while the button has the given class. The keys are typed as object so
        // that any resource key works, and each brush is looked up dynamically.
        return new Style(x => x.Nesting().Class(stateClass).Template().OfType<ContentPresenter>().Name(ResourceKeys.ContentPresenterName)) {
            Setters = {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(backgroundKey)),
                new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(borderBrushKey)),
                new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(foregroundKey))
            }
        };
    }
}
