using Avalonia.Controls;
using VelraNo.Core.WWW;
using VelraNo.ViewModels;
using VelraNo.ViewModels.Internal;
using System.Linq;

namespace VelraNo.Views;

public partial class PhpConfigView : UserControl
{
    private PhpWWW? www;
    public PhpConfigView()
    {
        this.InitializeComponent();
    }

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        if (DataContext is not PhpConfigViewModel)
            return;

        var vm = (PhpConfigViewModel)DataContext;
        if (vm.Key.Split('#') is var ids && ids.Length >= 2)
            www = WWWs.All.FirstOrDefault(t => t.Key == ids[0])?.Children.FirstOrDefault(t => t.Key == ids[1]) as PhpWWW;
    }
}
