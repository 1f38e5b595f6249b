/*
 * Groups a PHP version string with its settings and extension models; both models start non-null,
 * so a new instance can be filled directly.
 */
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.Configuration.Models;

public class PhpConfiguration
{
    private string _version = string.Empty;

    public string Version { get => _version; set => _version = value; }
    public PhpConfigDataModel PhpSettings { get; set; } = new PhpConfigDataModel();
    public PhpExtensionDataModel Extensions { get; set; } = new PhpExtensionDataModel();
}
