/*
 * Initializes the application object by loading its XAML markup.
 */
using Avalonia.Markup.Xaml;

namespace VelraNo
{
    public partial class App : Avalonia.Application
    {

      public override void Initialize()
      {   
        // Fills this instance from the XAML paired with its type.
        AvaloniaXamlLoader.Load(this);
      }
    }
}
