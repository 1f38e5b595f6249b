/*
 * Avalonia control subclasses that keep the base control's look through StyleKeyOverride and add
 * styled properties or bindable commands for their templates to use. The two text boxes build
 * their copy, folder-pick and reveal commands once in the constructor. Those commands act on the
 * box's own Text and RevealPassword, through the window's clipboard and storage provider.
 * SvgEventAttacher lets markup attach a command to any input element's pointer press.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.Controls
{
    public class CenteredTimePicker : TimePicker
    {
        /// <summary>
        /// Returning the base type makes Avalonia apply the TimePicker theme to this subclass,
        /// which would otherwise need a style of its own. The other classes here use the same
        /// pattern.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(TimePicker);
    }

    public class IconButton : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        /// <summary>
        /// A styled property, so templates and styles can bind to it. It has no default value, so
        /// it is null until set.
        /// </summary>
        public static readonly StyledProperty<string> IconTextProperty =
            AvaloniaProperty.Register<IconButton, string>(nameof(IconText));

        public static readonly StyledProperty<string> IconSvgPathProperty =
            AvaloniaProperty.Register<IconButton, string>(nameof(IconSvgPath));

        public string IconText
        {
            get => GetValue(IconTextProperty);
            set => SetValue(IconTextProperty, value);
        }

        public string IconSvgPath
        {
            get => GetValue(IconSvgPathProperty);
            set => SetValue(IconSvgPathProperty, value);
        }
    }

    public class MultiStyleTextBox : TextBox
    {
        protected override Type StyleKeyOverride => typeof(TextBox);

        /// <summary>
        /// These are created once per instance and exposed read-only, so a template can bind its
        /// buttons to them.
        /// </summary>
        private readonly ICommand _textCopyCommand;
        private readonly ICommand _selectFolderCommand;
        private readonly ICommand _textRevealCommand;

        public ICommand TextCopy => _textCopyCommand;

        public ICommand SelectFolder => _selectFolderCommand;

        public ICommand TextReveal => _textRevealCommand;

        public MultiStyleTextBox()
        {
            _textCopyCommand = new RelayCommand(CopyText, CanCopyText);
            _selectFolderCommand = new RelayCommand(PickFolder, CanPickFolder);
            _textRevealCommand = new RelayCommand(ToggleReveal, CanToggleReveal);
        }

        /// <summary>
        /// This is async void because RelayCommand takes a plain Action. If the control has no top
        /// level, there is no clipboard and nothing happens.
        /// </summary>
        private async void CopyText()
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard != null)
            {
                await clipboard.SetTextAsync(Text);
            }
        }

        /// <summary>
        /// Copy stays available on a read-only box here, unlike in SearchBox.
        /// </summary>
        private bool CanCopyText()
        {
            return !string.IsNullOrEmpty(Text) && IsEnabled;
        }

        /// <summary>
        /// This only works under the classic desktop lifetime. It uses the main window's storage
        /// provider, not this control's top level. If the picker is cancelled, the list is empty
        /// and Text is left as it was.
        /// </summary>
        private async void PickFolder()
        {
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                return;
            }

            var storageProvider = TopLevel.GetTopLevel(desktop.MainWindow)!.StorageProvider;
            var folders = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = TextResources.SelectFolderTitle(),
                AllowMultiple = false
            });

            if (folders.Count > 0)
            {
                // A picked folder with no local file-system path sets Text to empty.
                Text = folders[0].TryGetLocalPath() ?? string.Empty;
            }
        }

        /// <summary>
        /// Only IsEnabled decides this, so a read-only box can still receive a picked folder.
        /// </summary>
        private bool CanPickFolder()
        {
            return IsEnabled;
        }

        /// <summary>
        /// RevealPassword switches TextBox between showing the real text and masking it with
        /// PasswordChar.
        /// </summary>
        private void ToggleReveal()
        {
            RevealPassword = !RevealPassword;
        }

        private bool CanToggleReveal()
        {
            return IsEnabled && !IsReadOnly;
        }
    }

    public class NavGroupTitleButton : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        public static readonly StyledProperty<string> IconTextProperty =
            AvaloniaProperty.Register<NavGroupTitleButton, string>(nameof(IconText));

        public string IconText
        {
            get => GetValue(IconTextProperty);
            set => SetValue(IconTextProperty, value);
        }
    }

    public class RoundIconButton : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        /// <summary>
        /// This hides the inherited Background with a separate property owned by RoundIconButton. A
        /// value set here is stored apart from Button's own background and reaches only template
        /// parts that bind to this property.
        /// </summary>
        public static readonly new StyledProperty<IBrush> BackgroundProperty =
            AvaloniaProperty.Register<RoundIconButton, IBrush>(nameof(Background));

        /// <summary>
        /// The template is expected to use this in place of Background while the button is pressed.
        /// </summary>
        public static readonly StyledProperty<IBrush> PressedBackgroundProperty =
            AvaloniaProperty.Register<RoundIconButton, IBrush>(nameof(PressedBackground));

        public new IBrush Background
        {
            get => GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public IBrush PressedBackground
        {
            get => GetValue(PressedBackgroundProperty);
            set => SetValue(PressedBackgroundProperty, value);
        }
    }

    /// <summary>
    /// Same command set as MultiStyleTextBox, except that read-only also disables copy and folder
    /// picking.
    /// </summary>
    public class SearchBox : TextBox
    {
        protected override Type StyleKeyOverride => typeof(TextBox);

        private readonly ICommand _textCopyCommand;
        private readonly ICommand _selectFolderCommand;
        private readonly ICommand _textRevealCommand;

        public ICommand TextCopy => _textCopyCommand;

        public ICommand SelectFolder => _selectFolderCommand;

        public ICommand TextReveal => _textRevealCommand;

        public SearchBox()
        {
            _textCopyCommand = new RelayCommand(CopyText, CanCopyText);
            _selectFolderCommand = new RelayCommand(PickFolder, CanPickFolder);
            _textRevealCommand = new RelayCommand(ToggleReveal, CanToggleReveal);
        }

        private async void CopyText()
        {
            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard != null)
            {
                await clipboard.SetTextAsync(Text);
            }
        }

        private bool CanCopyText()
        {
            // With "" or null Text, or while read-only, copy is refused.
            return !string.IsNullOrEmpty(Text) && IsEnabled && !IsReadOnly;
        }

        private async void PickFolder()
        {
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                return;
            }

            var storageProvider = TopLevel.GetTopLevel(desktop.MainWindow)!.StorageProvider;
            var folders = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = TextResources.SelectFolderTitle(),
                AllowMultiple = false
            });

            if (folders.Count > 0)
            {
                Text = folders[0].TryGetLocalPath() ?? string.Empty;
            }
        }

        private bool CanPickFolder()
        {
            return IsEnabled && !IsReadOnly;
        }

        private void ToggleReveal()
        {
            RevealPassword = !RevealPassword;
        }

        private bool CanToggleReveal()
        {
            return IsEnabled && !IsReadOnly;
        }
    }

    public class SvgButton : Button
    {
        protected override Type StyleKeyOverride => typeof(Button);

        public static readonly StyledProperty<string> IconNameProperty =
            AvaloniaProperty.Register<SvgButton, string>(nameof(IconName));

        /// <summary>
        /// A plain bool flag for the template. It defaults to false.
        /// </summary>
        public static readonly StyledProperty<bool> IsShowStatusProperty =
            AvaloniaProperty.Register<SvgButton, bool>(nameof(IsShowStatus));

        public string IconName
        {
            get => GetValue(IconNameProperty);
            set => SetValue(IconNameProperty, value);
        }

        public bool IsShowStatus
        {
            get => GetValue(IsShowStatusProperty);
            set => SetValue(IsShowStatusProperty, value);
        }
    }

    /// <summary>
    /// Holds a command in an attached property. Setting it on an element subscribes that element's
    /// PointerPressed so each press runs the command.
    /// </summary>
    public class SvgEventAttacher
    {
        public static readonly AttachedProperty<ICommand> OnPointerPressedProperty;

        static SvgEventAttacher()
        {
            // The attached property's name comes from TextResources. It can be set on any
            // InputElement.
            OnPointerPressedProperty = AvaloniaProperty.RegisterAttached<SvgEventAttacher, InputElement, ICommand>(
                TextResources.OnPointerPressedPropertyName());
            // The class handler runs on every change, including a change to null, which is what
            // keeps the subscription in step with the value.
            OnPointerPressedProperty.Changed.AddClassHandler<InputElement>(OnCommandChanged);
        }

        /// <summary>
        /// There are only static members, so instances are never created.
        /// </summary>
        private SvgEventAttacher()
        {
        }

        public static void SetOnPointerPressed(InputElement element, ICommand value)
        {
            element.SetValue(OnPointerPressedProperty, value);
        }

        public static ICommand GetOnPointerPressed(InputElement element)
        {
            return element.GetValue(OnPointerPressedProperty);
        }

        private static void OnCommandChanged(InputElement element, AvaloniaPropertyChangedEventArgs e)
        {
            // Removing the handler first keeps repeated assignments from stacking handlers;
            // removing one that is not attached does nothing. A null or non-command value leaves
            // the element unsubscribed.
            element.PointerPressed -= OnElementPointerPressed;
            if (e.NewValue is ICommand)
            {
                element.PointerPressed += OnElementPointerPressed;
            }
        }

        private static void OnElementPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is InputElement element)
            {
                // The command is read at press time, so a replacement set later takes effect
                // without resubscribing.
                var command = GetOnPointerPressed(element);
                if (command != null && command.CanExecute(e))
                {
                    command.Execute(e);
                    // The event is marked handled only when the command ran. A refused press still
                    // bubbles to parents.
                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Only the style key is overridden, so it renders with the ToggleSwitch theme unchanged.
    /// </summary>
    public class ToggleSwitchNoLabel : ToggleSwitch
    {
        protected override Type StyleKeyOverride => typeof(ToggleSwitch);
    }
}
