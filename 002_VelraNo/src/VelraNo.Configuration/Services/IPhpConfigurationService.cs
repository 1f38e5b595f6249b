using VelraNo.Configuration.Models;

namespace VelraNo.Configuration.Services;

/// <summary>
/// Loads, saves, validates and renders the PHP configuration of one installed PHP version.
/// </summary>
public interface IPhpConfigurationService
{
    Task<PhpConfiguration> LoadConfigurationAsync(string version);

    Task<ServiceOperationResult> SaveConfigurationAsync(string version, PhpConfiguration config);

    Task<VelraNo.ConfigHelper.ConfigFile> GenerateConfigFileAsync(string version, PhpConfiguration? config = null);

    Task<PhpConfiguration> ResetToDefaultsAsync(string version);

    ValidationResult ValidateConfiguration(PhpConfiguration config);

    Task<string> ExportConfigurationAsync(string version);

    Task<ServiceOperationResult> ImportConfigurationAsync(string version, string configJson);
}
