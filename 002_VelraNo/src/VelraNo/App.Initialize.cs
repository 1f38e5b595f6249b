/*
 * Runs the desktop start-up sequence and builds code-defined fallback control themes for buttons.
 * Once the framework is ready, the app first makes sure it is the only running instance, then
 * starts its database. It then shows either the setup wizard or the main window, depending on
 * whether the database reports the app as initialized. In the main-window path it also attaches
 * shutdown handling and starts the session without waiting for it. The toggle-button theme
 * inherits from the button theme found under a resource key, so that theme has to be registered
 * before the toggle theme is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;

namespace VelraNo;

public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        // Loads the App's XAML markup, including its resources, before the framework finishes
        // initializing.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime runs this start-up logic; any other lifetime goes
        // straight to the base call.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // A second start hands its arguments to the first one and exits
            if (!StartSingleInstance())
            {
                // Ends the whole process at once, so nothing after this point runs for a second
                // instance.
                Environment.Exit(0);
                return;
            }

            // The database is started before the initialization check below, because that check
            // reads from it.
            if (!StartAppDatabase())
            {
                // On a database failure the method leaves without setting a main window and
                // without calling the base method.
                return;
            }

            if (!Helpers.DatabaseHelper.IsVelraNoInitialized())
            {
                // First start: the setup wizard; its last step opens the main window
                desktop.MainWindow = StartWizard(desktop);
            }
            else
            {
                // Create main window with ViewModel
                var mainViewModel = new MainWindowViewModel();
                // The same window instance is assigned to both the desktop lifetime and the
                // service locator, so other code can reach the live window.
                desktop.MainWindow = ServiceLocator.MainWindowView = new MainWindowView
                {
                    DataContext = mainViewModel
                };
                HandleShutdownOf(desktop);
                // The session task is discarded rather than awaited, so framework start-up
                // continues while the session starts with the command-line arguments.
                _ = StartSessionAsync(desktop.Args);
            }
        }

        // Lets Avalonia finish its own start-up after the main window has been chosen.
        base.OnFrameworkInitializationCompleted();
    }

    // Button fallback theme for system modal action buttons (Setup/Update).
    private ControlTheme CreateButtonFallbackTheme()
    {
        // Width is bound to the button's own laid-out height, which makes it square, with MinWidth
        // as a floor: a height of 40 gives a width of 40, while a height of 20 still gives a width
        // of 34. Focusable is false, so clicking the button does not take keyboard focus.
        return new ControlTheme(typeof(Button))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBackground)),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBorderBrush)),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(Layoutable.MinWidthProperty, 34d),
                new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonPadding)),
                new Setter(Layoutable.WidthProperty, new Binding("Bounds.Height") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) }),
                new Setter(TextElement.ForegroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonForeground)),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>(BuildButtonTemplate)),
            },
            Children =
            {
                new Style(x => x.Nesting().Class(ThemeResourceKeys.PointerOverClass).Template().OfType<ContentPresenter>())
                {
                    // These nested styles target the template's ContentPresenter only while the
                    // button has the class. Dynamic resources are re-resolved whenever the theme
                    // resources change.
                    Setters =
                    {
                        new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBackgroundPointerOver)),
                        new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBorderBrushPointerOver)),
                        new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonForegroundPointerOver)),
                    }
                },
                new Style(x => x.Nesting().Class(ThemeResourceKeys.PressedClass).Template().OfType<ContentPresenter>())
                {
                    Setters =
                    {
                        new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBackgroundPressed)),
                        new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBorderBrushPressed)),
                        new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonForegroundPressed)),
                    }
                },
                new Style(x => x.Nesting().Class(ThemeResourceKeys.HiddenContentClass).Template().OfType<ContentPresenter>())
                {
                    Setters =
                    {
                        new Setter(Visual.OpacityProperty, 0d),
                    }
                },
            }
        };
    }

    /// <summary>
    /// Builds the ToggleButton counterpart of the button theme, replacing only the template and the
    /// state styles.
    /// </summary>
    private ControlTheme CreateToggleButtonFallbackTheme()
    {
        // If no theme is found under the key, the cast yields null and the toggle theme has no
        // base theme.
        return new ControlTheme(typeof(ToggleButton))
        {
            BasedOn = this.FindResource(ThemeResourceKeys.ButtonFallbackTheme) as ControlTheme,
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ToggleButton>(BuildToggleButtonTemplate)),
            },
            Children =
            {
                new Style(x => Selectors.Or(
                    x.Nesting().Class(ThemeResourceKeys.ToggleActiveClass).Template().OfType<ContentPresenter>(),
                    x.Nesting().Class(ThemeResourceKeys.ToggleCheckedClass).Template().OfType<ContentPresenter>()))
                {
                    // Both the active class and the checked class reuse the pressed brushes, so a
                    // toggled-on button looks held down.
                    Setters =
                    {
                        new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBackgroundPressed)),
                        new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonBorderBrushPressed)),
                        new Setter(ContentPresenter.ForegroundProperty, new DynamicResourceExtension(ThemeResourceKeys.ButtonForegroundPressed)),
                    }
                },
            }
        };
    }
}
