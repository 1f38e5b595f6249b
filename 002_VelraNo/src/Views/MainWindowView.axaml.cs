using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using VelraNo.Services;
using VelraNo.ViewModels;

namespace VelraNo.Views;

public partial class MainWindowView : Window
{
    // The menu icons of the first commit were scrubbed to placeholders like "<<BASKERVILLE_TOC_LIST_EXAMPLE>>":
    // such missing art is shown as nothing.
    private static bool IsMissingArt(string? value) =>
        value != null && value.StartsWith("<<", StringComparison.Ordinal) && value.EndsWith(">>", StringComparison.Ordinal);

    public static readonly IValueConverter ArtOrEmpty =
        new FuncValueConverter<string?, string?>(value => IsMissingArt(value) ? null : value);

    public static readonly IValueConverter HasArt =
        new FuncValueConverter<string?, bool>(value => !string.IsNullOrEmpty(value) && !IsMissingArt(value));

    public static readonly IValueConverter HasNoArt =
        new FuncValueConverter<string?, bool>(value => string.IsNullOrEmpty(value) || IsMissingArt(value));

    public MainWindowView()
    {
        // ServiceLocator hands this window to the services it creates (folder picker, clipboard);
        // set it before the first ServiceLocator.GetService (MainWindowViewModel.MainMenus).
        ServiceLocator.MainWindowView = this;
        InitializeComponent();
    }

    private void OverlayBackdrop_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MainWindowViewModel vm)
        {
            vm.CloseOverlayCommand.Execute(null);
        }
    }
}
