/*
 * Loads, validates, saves, resets, exports and imports the PHP settings and per-extension settings
 * of one PHP version, storing each as a JSON string in the settings store through the static
 * DatabaseHelper. Loading reads the main PHP settings under a key built from the version, falls
 * back to PhpDefaults when the entry is absent, empty or deserializes to null, rewrites path
 * prefixes, then fills every extension model the same way. Saving first runs ValidateConfiguration
 * and then upserts the PHP settings followed by one entry per extension. Reset, import and preview
 * all reuse LoadConfigurationAsync or SaveConfigurationAsync, so the same key scheme and
 * validation apply to every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading.Tasks;
using VelraNo.Configuration.Models;
using VelraNo.Configuration.Template;
using VelraNo.Configuration.Metadata;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Configuration.Services
{
    /// <summary>
    /// Implementation of PHP configuration service
    /// </summary>
    public class PhpConfigurationService : IPhpConfigurationService
    {
        /// <summary>
        /// Used only by GenerateConfigFileAsync; all storage access goes through static helpers
        /// rather than injected services.
        /// </summary>
        private readonly ITemplateEngine _templateEngine;

        /// <summary>
        /// Only the template engine is injected, so tests can replace rendering but not the
        /// database calls.
        /// </summary>
        public PhpConfigurationService(
            ITemplateEngine templateEngine
         )
        {
            _templateEngine = templateEngine;


        }

        /// <summary>
        /// Load PHP configuration for specified version
        /// Load from database first, then use default configuration if not found
        /// </summary>
        public async Task<PhpConfiguration> LoadConfigurationAsync(string version)
        {
            // The Version set here is what ValidateConfiguration later checks against PhpVersions
            // when this object is saved again.
            var config = new PhpConfiguration
            {
                Version = version
            };

            // Load PHP configuration
            var settingEntity = DatabaseHelper.GetSettingItemByName(SettingConfigKeysAlt.phpSettingKey + version + SettingExtensions.jsonEx);
            // A missing row and an empty value both lead to defaults; a malformed JSON value is
            // not caught here, so the deserializer's exception propagates to the caller.
            if (settingEntity != null && !string.IsNullOrEmpty(settingEntity.Value))
            {
                // A stored literal JSON null deserializes to null and so also falls back to the
                // version's defaults.
                config.PhpSettings = JsonSerializer.Deserialize<PhpConfigDataModel>(settingEntity.Value)
                    ?? PhpDefaults.GetDefaultPhpConfig(version);
            }
            else
            {
                // Defaults are chosen per version, so two versions with no stored row can still
                // get different settings.
                config.PhpSettings = PhpDefaults.GetDefaultPhpConfig(version);
            }

            // Fix possible macOS paths in Windows environment
            NormalizePaths(config.PhpSettings);

            // Load extension configuration
            config.Extensions = new PhpExtensionDataModel();
            // Extensions are filled into the fresh model through setter callbacks, so every
            // extension property is assigned even when nothing is stored for it.
            LoadExtensionsConfig(version, config.Extensions);

            // All work above is synchronous; the result is wrapped in a completed task to fit the
            // async interface.
            return await Task.FromResult(config);
        }

        /// <summary>
        /// Save PHP configuration
        /// </summary>
        public async Task<ServiceOperationResult> SaveConfigurationAsync(string version, PhpConfiguration config)
        {
            // Any exception from validation, serialization or the store is logged with the version
            // and turned into a failed result instead of escaping.
            try
            {
                // Validate configuration
                var validation = ValidateConfiguration(config);
                // Validation collects every problem before failing, so the caller gets all invalid
                // fields at once rather than only the first.
                if (!validation.IsValid)
                {
                    // Nothing is written when validation fails, so the stored settings stay as
                    // they were.
                    return ServiceOperationResult.Fail(validation.ErrorMessage);
                }

                // Save to database
                string phpKey = SettingConfigKeysAlt.phpSettingKey + version + SettingExtensions.jsonEx;
                // The key matches the one LoadConfigurationAsync reads, so a saved value is what
                // the next load returns.
                string phpJson = JsonSerializer.Serialize(config.PhpSettings);
                // Upsert replaces an existing row for this key or creates it, so saving twice
                // leaves one entry.
                DatabaseHelper.UpsertSetting(phpKey, phpJson);

                // Extension settings are written only after the PHP settings, each through its own
                // upsert call.
                SaveExtensionsConfig(version, config.Extensions);

                // The result is returned through a completed task because no step here is awaited.
                return await Task.FromResult(ServiceOperationResult.Ok());
            }
            catch (Exception ex)
            {
                // The error is logged before returning so the failure is recorded even if the
                // caller ignores the result.
                DebugLog.Log(SettingConfigKeysAlt.FailedToSavePhpConfigurationFor + version + SettingConfigKeysAlt.colonSpace + ex.Message, SettingConfigKeysAlt.LogLevelError, SettingConfigKeysAlt.PhpConfigurationService);
                // Only the exception message reaches the caller; the stack trace is not returned.
                return ServiceOperationResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Generate PHP configuration file content for preview
        /// </summary>
        public async Task<VelraNo.ConfigHelper.ConfigFile> GenerateConfigFileAsync(string version, PhpConfiguration? config = null)
        {
            // If no configuration provided, use current configuration
            config ??= await LoadConfigurationAsync(version);

            // Use template engine to render configuration
            return await _templateEngine.RenderAsync(version, config.PhpSettings, config.Extensions);
        }

        /// <summary>
        /// Reset configuration to default values
        /// </summary>
        public async Task<PhpConfiguration> ResetToDefaultsAsync(string version)
        {
            // A new object is built rather than changing a loaded one, so no stored value carries
            // over into the defaults.
            var config = new PhpConfiguration
            {
                Version = version
            };
            // Uses the same per-version defaults that LoadConfigurationAsync falls back to.
            config.PhpSettings = PhpDefaults.GetDefaultPhpConfig(version);
            // The enabled flags here match the enabledByDefault arguments used when loading, so a
            // reset and a first load give the same extension state.
            config.Extensions =  CreateDefaultExtensionsConfig(version);
            // The save result is not inspected; the defaults are returned whether or not they were
            // stored.
            await SaveConfigurationAsync(version, config);
            return config;
        }

        /// <summary>
        /// Validate configuration validity
        /// </summary>
        public ValidationResult ValidateConfiguration(PhpConfiguration config)
        {
            // Errors are gathered into a list so all checks run even after one has failed.
            var errors = new List<string>();

            // Validate memory_limit format (support -1 and number+unit format)
            if (!IsValidSizeFormat(config.PhpSettings.MemoryLimit))
            {
                // The failing value is appended to the message so the user can see what was
                // rejected.
                errors.Add(SettingConfigKeysAlt.InvalidMemoryLimitFormat + config.PhpSettings.MemoryLimit);
            }

            // Validate max_execution_time
            if (!int.TryParse(config.PhpSettings.MaxExecutionTime, out int executionTime) || executionTime < 0)
            {
                errors.Add(SettingConfigKeysAlt.InvalidMaxExecutionTimeValue + config.PhpSettings.MaxExecutionTime);
            }

            // Validate upload_max_filesize format
            if (!IsValidFileSizeFormat(config.PhpSettings.UploadMaxFilesize))
            {
                // Upload and post sizes use the stricter check, which has no special-case value
                // and relies on the pattern alone.
                errors.Add(SettingConfigKeysAlt.InvalidUploadMaxFilesizeFormat + config.PhpSettings.UploadMaxFilesize);
            }

            // Validate post_max_size format
            if (!IsValidFileSizeFormat(config.PhpSettings.PostMaxSize))
            {
                errors.Add(SettingConfigKeysAlt.InvalidPostMaxSizeFormat + config.PhpSettings.PostMaxSize);
            }

            // Validate PHP version support
            if (!PhpVersions.IsVersionSupported(config.Version))
            {
                // The version checked is the one on the configuration object, which
                // ImportConfigurationAsync overwrites before saving.
                errors.Add(SettingConfigKeysAlt.UnsupportedPhpVersion + config.Version);
            }

            // An empty error list means every check passed; otherwise all collected messages are
            // handed to the failure result.
            return errors.Count == 0
                ? ValidationResult.Success()
                : ValidationResult.Fail(errors.ToArray());
        }

        /// <summary>
        /// Export PHP configuration
        /// </summary>
        public async Task<string> ExportConfigurationAsync(string version)
        {
            // Export goes through the normal load path, so unsaved versions export their defaults
            // and normalized paths.
            var config = await LoadConfigurationAsync(version);
            // The whole configuration object, including Version, is serialized indented, which is
            // the same shape ImportConfigurationAsync deserializes.
            return JsonSerializer.Serialize(config, new JsonSerializerOptions
            {
                WriteIndented = true
            });
        }

        /// <summary>
        /// Import PHP configuration
        /// </summary>
        public async Task<ServiceOperationResult> ImportConfigurationAsync(string version, string configJson)
        {
            // Malformed JSON throws inside the deserializer and is caught below as a failed import
            // rather than an exception.
            try
            {
                // The document must have the shape written by ExportConfigurationAsync.
                var config = JsonSerializer.Deserialize<PhpConfiguration>(configJson);
                // A JSON body of just null deserializes to null and is reported as an invalid
                // format.
                if (config == null)
                {
                    return ServiceOperationResult.Fail(SettingConfigKeysAlt.InvalidConfigurationJsonFormat);
                }

                // Force version number to current version
                config.Version = version;

                // Validate and save
                return await SaveConfigurationAsync(version, config);
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the save path are caught there, so this handler mainly sees
                // deserialization errors.
                return ServiceOperationResult.Fail(SettingConfigKeysAlt.ErrorImportingPhpConfigurationFor + ex.Message);
            }
        }

        /// <summary>
        /// Load PHP extension configuration
        /// </summary>
        private void LoadExtensionsConfig(string version, PhpExtensionDataModel extensionsData)
        {
            // The four extensions passed true here (ImageMagick, Memcache, Memcached, Redis) are
            // the same four CreateDefaultExtensionsConfig enables, keeping first load and reset in
            // agreement.
            LoadExtensionConfig(version, SettingConfigKeysAlt.apcuExtensionName, config => extensionsData.APCuConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.imagemagickExtensionName, config => extensionsData.ImageMagickConfig = config, true);
            LoadExtensionConfig(version, SettingConfigKeysAlt.memcacheExtensionName, config => extensionsData.MemcacheConfig = config, true);
            LoadExtensionConfig(version, SettingConfigKeysAlt.memcachedExtensionName, config => extensionsData.MemcachedConfig = config, true);
            LoadExtensionConfig(version, SettingConfigKeysAlt.mongodbExtensionName, config => extensionsData.MongoDBConfig = config);

            // Opcache has its own richer model and key, so it is read directly instead of through
            // LoadExtensionConfig.
            var opcacheItem = DatabaseHelper.GetSettingItemByName(SettingConfigKeysAlt.opcacheSettingKey + version + SettingExtensions.jsonEx);
            if (opcacheItem != null && !string.IsNullOrEmpty(opcacheItem.Value))
            {
                // A stored JSON null falls back to a fresh model, so OpcacheConfigData is never
                // left null after loading.
                extensionsData.OpcacheConfigData = JsonSerializer.Deserialize<PHPOpcacheConfigDataModel>(opcacheItem.Value) ?? new PHPOpcacheConfigDataModel();
            }
            else
            {
                extensionsData.OpcacheConfigData = new PHPOpcacheConfigDataModel();
            }

            LoadExtensionConfig(version, SettingConfigKeysAlt.redisExtensionName, config => extensionsData.RedisConfig = config, true);
            LoadExtensionConfig(version, SettingConfigKeysAlt.yamlExtensionName, config => extensionsData.YamlConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.phalconExtensionName, config => extensionsData.PhalconConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.protobufExtensionName, config => extensionsData.ProtobufConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.grpcExtensionName, config => extensionsData.GrpcConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.igbinaryExtensionName, config => extensionsData.IgbinaryConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.msgpackExtensionName, config => extensionsData.MsgpackConfig = config);
            LoadExtensionConfig(version, SettingConfigKeysAlt.oauthExtensionName, config => extensionsData.OauthConfig = config);

            // Xdebug is also read directly because it uses its own model with a client port.
            var xDebugItem = DatabaseHelper.GetSettingItemByName(SettingConfigKeysAlt.xdebugSettingKey + version + SettingExtensions.jsonEx);
            if (xDebugItem != null && !string.IsNullOrEmpty(xDebugItem.Value))
            {
                // As with Opcache, a null result from the deserializer is replaced by a new
                // default model.
                extensionsData.XdebugConfigData = JsonSerializer.Deserialize<PHPXdebugConfigDataModel>(xDebugItem.Value) ?? new PHPXdebugConfigDataModel();
            }
            else
            {
                extensionsData.XdebugConfigData = new PHPXdebugConfigDataModel();
            }
            // Set default value
            if (string.IsNullOrEmpty(extensionsData.XdebugConfigData.ClientPort) || extensionsData.XdebugConfigData.ClientPort == SettingConfigKeysAlt.Port9003)
            {
                // A port that is empty or equal to SettingConfigKeysAlt.Port9003 is treated as
                // unset and replaced with the port derived from the version, so stored values of
                // that constant never survive a load.
                extensionsData.XdebugConfigData.ClientPort = InitPHPXDebugPort(version);
            }
        }

        /// <summary>
        /// Load configuration for a single extension
        /// </summary>
        private void LoadExtensionConfig(string version, string extensionKey, Action<ExtensionConfigInfo> setConfig, bool enabledByDefault = false)
        {
            // Keys here are built from phpConfigKey, the extension name and versionJsonSuffix,
            // whereas SaveExtensionsConfig uses the per-extension SettingKey constants; Opcache
            // and Xdebug use the same key pattern in both places.
            var settingName = $"{SettingConfigKeysAlt.phpConfigKey}{extensionKey}{SettingExtensions.versionJsonSuffix}{version}{SettingExtensions.jsonEx}";
            // A missing row returns null and leads to the default below.
            var item = DatabaseHelper.GetSettingItemByName(settingName);

            if (item != null && !string.IsNullOrEmpty(item.Value))
            {
                // Malformed JSON is not caught here and propagates through LoadExtensionsConfig to
                // the caller.
                var config = JsonSerializer.Deserialize<ExtensionConfigInfo>(item.Value);
                if (config != null)
                {
                    // The return skips the default assignment, so each extension gets exactly one
                    // setter call.
                    setConfig(config);
                    return;
                }
            }

            // Only the enabled flag is set on the default; every other property keeps whatever the
            // model initializes it to.
            setConfig(new ExtensionConfigInfo
            {
                ExtensionEnabled = enabledByDefault
            });
        }

        /// <summary>
        /// Save extension configuration
        /// </summary>
        private void SaveExtensionsConfig(string version, PhpExtensionDataModel extensionsData)
        {
            // Each extension is serialized as a whole and written under its own key, one upsert
            // per extension, fifteen in total including Opcache and Xdebug.
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.apcuSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.APCuConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.imagemagickSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.ImageMagickConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.memcacheSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.MemcacheConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.memcachedSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.MemcachedConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.mongodbSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.MongoDBConfig));
            // Opcache and Xdebug are written with the same keys that LoadExtensionsConfig reads
            // them from.
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.opcacheSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.OpcacheConfigData));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.redisSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.RedisConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.yamlSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.YamlConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.phalconSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.PhalconConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.protobufSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.ProtobufConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.grpcSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.GrpcConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.igbinarySettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.IgbinaryConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.msgpackSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.MsgpackConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.oauthSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.OauthConfig));
            DatabaseHelper.UpsertSetting(SettingConfigKeysAlt.xdebugSettingKey + version + SettingExtensions.jsonEx, JsonSerializer.Serialize(extensionsData.XdebugConfigData));
        }

        /// <summary>
        /// Create default PHP extension configuration
        /// </summary>
        private PhpExtensionDataModel CreateDefaultExtensionsConfig(string version)
        {
            // Every property is assigned explicitly so the result has no null extension models,
            // unlike a bare new PhpExtensionDataModel.
            PhpExtensionDataModel extensionsData = new();
            extensionsData.APCuConfig = new ExtensionConfigInfo();

            // Disabled extensions are set to false explicitly even though that may already be the
            // model's initial value, keeping the defaults readable in one place.
            extensionsData.APCuConfig.ExtensionEnabled = false;

            extensionsData.ImageMagickConfig = new ExtensionConfigInfo();
            // ImageMagick, Memcache, Memcached and Redis are the only extensions enabled by
            // default.
            extensionsData.ImageMagickConfig.ExtensionEnabled = true;

            extensionsData.MemcacheConfig = new ExtensionConfigInfo();
            extensionsData.MemcacheConfig.ExtensionEnabled = true;

            extensionsData.MemcachedConfig = new ExtensionConfigInfo();
            extensionsData.MemcachedConfig.ExtensionEnabled = true;

            extensionsData.MongoDBConfig = new ExtensionConfigInfo();
            extensionsData.MongoDBConfig.ExtensionEnabled = false;

            extensionsData.OpcacheConfigData = new PHPOpcacheConfigDataModel();
            // Opcache starts disabled on reset.
            extensionsData.OpcacheConfigData.ExtensionEnabled = false;

            extensionsData.RedisConfig = new ExtensionConfigInfo();
            extensionsData.RedisConfig.ExtensionEnabled = true;

            extensionsData.YamlConfig = new ExtensionConfigInfo();
            extensionsData.YamlConfig.ExtensionEnabled = false;

            extensionsData.PhalconConfig = new ExtensionConfigInfo();
            extensionsData.PhalconConfig.ExtensionEnabled = false;

            extensionsData.ProtobufConfig = new ExtensionConfigInfo();
            extensionsData.ProtobufConfig.ExtensionEnabled = false;

            extensionsData.GrpcConfig = new ExtensionConfigInfo();
            extensionsData.GrpcConfig.ExtensionEnabled = false;

            extensionsData.IgbinaryConfig = new ExtensionConfigInfo();
            extensionsData.IgbinaryConfig.ExtensionEnabled = false;

            extensionsData.MsgpackConfig = new ExtensionConfigInfo();
            extensionsData.MsgpackConfig.ExtensionEnabled = false;

            extensionsData.OauthConfig = new ExtensionConfigInfo();
            extensionsData.OauthConfig.ExtensionEnabled = false;

            extensionsData.XdebugConfigData = new PHPXdebugConfigDataModel();
            extensionsData.XdebugConfigData.ExtensionEnabled = false;
            // The port is derived from the version the same way LoadExtensionsConfig fills an
            // empty port, so reset and load agree.
            extensionsData.XdebugConfigData.ClientPort = InitPHPXDebugPort(version);

            return extensionsData;
        }

        #region Validation helper methods

        /// <summary>
        /// Validate size format (support -1 and number+unit format)
        /// </summary>
        private bool IsValidSizeFormat(string? value)
        {
            // A value equal to SettingConfigKeysAlt.Len1 is accepted before the pattern is tried,
            // so it passes even when sizeFormat alone would reject it; upload and post sizes do
            // not get this exception.
            if (value == SettingConfigKeysAlt.Len1) return true;
            // The match ignores case, so the pattern's unit letters match in upper or lower case.
            return Regex.IsMatch(value, SettingExtensions.sizeFormat, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Validate file size format (number+unit)
        /// </summary>
        private bool IsValidFileSizeFormat(string? value)
        {
            // Same pattern as the memory limit check, but without the special value accepted
            // first.
            return Regex.IsMatch(value, SettingExtensions.sizeFormat, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Correct common macOS paths
        /// </summary>
        private void NormalizePaths(PhpConfigDataModel config)
        {
            // Fix common macOS /private paths in Windows environment
            config.ErrorLog = config.ErrorLog.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            // Every listed path field gets the same prefix replacement; a path without the prefix
            // is returned unchanged by Replace.
            config.SendmailPath = config.SendmailPath.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            config.UploadTmpDir = config.UploadTmpDir.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            config.OpensslCafile = config.OpensslCafile.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            config.OpensslCapath = config.OpensslCapath.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            config.SoapWsdlCacheDir = config.SoapWsdlCacheDir.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            config.PdoMysqlDefaultSocket = config.PdoMysqlDefaultSocket.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
            // Because normalization runs on every load, an unchanged configuration that is saved
            // afterwards stores the rewritten paths.
            config.MysqliDefaultSocket = config.MysqliDefaultSocket.Replace(SettingConfigKeysAlt.macPrivatePathPrefix, SettingConfigKeysAlt.localPathPrefix);
        }

        /// <summary>
        /// Builds the Xdebug client port text from the version, so each version's default port
        /// depends only on its version string.
        /// </summary>
        private static string InitPHPXDebugPort(string version)
        {
            // Every occurrence of SettingConfigKeysAlt.str_0 in the version is replaced, not only
            // the first, before the result is appended to SettingConfigKeysAlt.Port9.
            string tVersion = version.Replace(SettingConfigKeysAlt.str_0, SettingConfigKeysAlt.Len1100);
            return SettingConfigKeysAlt.Port9 + tVersion;
        }
        #endregion
    }
}
