/*
 * Models one Apache module as an observable name and enabled flag, and renders it as a LoadModule
 * line for the Apache config.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class ApacheModul : ObservableObject
{
    public ApacheModul()
    {
    }

    public ApacheModul(string name, bool isEnabled)
    {
        _name      = name;
        _isEnabled = isEnabled;
    }

    [ObservableProperty] private bool   _isEnabled;
    [ObservableProperty] private string _name = string.Empty;

    public string ToConfigLine()
    {
        // On Linux the path is fixed under /usr/lib/apache2/modules; elsewhere PathConvertor
        // builds it from the ${VELRANO_APP_ROOT} placeholder.
        var moduleConfig = $"LoadModule {Name}_module " + (OperatingSystem.IsLinux() ? $"/usr/lib/apache2/modules/mod_{Name}.so" :
                           Utils.PathConvertor.GetFullPathForConfig("${VELRANO_APP_ROOT}",
                                                                  $"modules/mod_{Name}.so"));
        // A disabled module keeps its line but prefixed with "#", e.g. "#LoadModule rewrite_module
        // …".
        return (IsEnabled ? "" : "#") + moduleConfig;
    }
}
