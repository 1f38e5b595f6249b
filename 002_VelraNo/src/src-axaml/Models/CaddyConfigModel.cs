/*
 * Observable HTTP port, HTTPS port and bind IP for Caddy, kept as unchecked strings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class CaddyConfigModel : ObservableObject
{
    [ObservableProperty] private string _httpPort;
    [ObservableProperty] private string _httpsPort;
    [ObservableProperty] private string _bindIp;
}
