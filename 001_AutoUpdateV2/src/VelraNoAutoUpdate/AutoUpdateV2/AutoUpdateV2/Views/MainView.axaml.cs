/*
 * Loads the language for the current culture name before the control's XAML is built.
 */
using System.Globalization;
using Avalonia.Controls;
using AutoUpdate.Helpers;

namespace AutoUpdate.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        LanguageManager.LoadLanguage(CultureInfo.CurrentCulture.Name);
        InitializeComponent();
    }
}
