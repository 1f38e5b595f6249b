using VelraNo.ConfigHelper;
using VelraNo.Models;

namespace VelraNo.Configuration.Template;

/// <summary>
/// Renders a service's configuration file from its settings (php.ini: <see cref="PhpIniTemplateEngine"/>).
/// </summary>
public interface ITemplateEngine
{
    Task<ConfigFile> RenderAsync(string version, PhpConfigDataModel config, PhpExtensionDataModel extensions);
}
