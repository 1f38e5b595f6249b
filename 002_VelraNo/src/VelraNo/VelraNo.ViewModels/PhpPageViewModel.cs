/*
 * Loads, resets and saves the PHP settings and extension settings for one PHP service, and
 * restarts that service after a successful save. The constructor reads the PHP name and version
 * from the service name, and every later step uses the version to choose which stored
 * configuration to work on. InitPage and ConfigReseted fill PhpConfigVm and PhpExtensionVm from
 * IPhpConfigurationService. If the service is missing or throws, they fall back to JSON settings
 * stored in the database, or to built-in defaults. ConfigSaved first makes sure an ini file
 * exists, then saves through the service, writes the generated file, creates log directories and
 * starts the restart in the background. The two child view models hold all state shared between
 * these steps, so loading or resetting replaces what a later save will write.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Configuration.Models;
using VelraNo.Configuration.Services;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.ModelInterfaces;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelraNo.ViewModels;

/// <summary>
/// PHP 扩展页面的视图模型
/// </summary>
public partial class PhpPageViewModel : ViewModelBase , IEditConfigViewModel
{
    /// <summary>
    /// php 版本
    /// </summary>
    private string _phpVerison;

    /// <summary>
    /// 服务名
    /// </summary>
    private string _serviceName;

    /// <summary>
    /// 是否需要添加按钮
    /// </summary>
    private readonly bool _canAdd;

    /// <summary>
    /// php 名字
    /// </summary>
    private string _phpName = Constants.PhpServiceName;

    /// <summary>
    /// Generates a PhpConfigVm property that raises change notifications. The initializer means the
    /// property is non-null before InitPage runs, so the default loader can write into it straight
    /// away.
    /// </summary>
    [ObservableProperty]
    private PhpConfigViewModel _phpConfigVm = new PhpConfigViewModel();

    /// <summary>
    /// Generates a PhpExtensionVm property that raises change notifications. LoadSavedPhpConfig
    /// does not replace PhpExtensionData; it sets each extension on the existing object, so this
    /// initial instance is the one it fills.
    /// </summary>
    [ObservableProperty]
    private PhpExtensionViewModel _phpExtensionVm = new PhpExtensionViewModel();
    
    /// <summary>
    /// The service name must contain a space, because index 1 of the split is read. A name with no
    /// space throws IndexOutOfRangeException, and any parts after the second are ignored.
    /// </summary>
    public PhpPageViewModel(string serviceName)
    {
        ServiceName = serviceName;
        // Example: "PHP 8.3" gives the name "PHP" and the version "8.3". The version becomes the
        // key for every load, reset and save call, and both values form the package directory
        // path.
        _phpName = ServiceName.Split(' ')[0];
        _phpVerison = ServiceName.Split(' ')[1];
    }


    /// <summary>
    /// 服务名
    /// </summary>
    public string ServiceName
    {
        get => _serviceName;
        set => _serviceName = value;
    }

    /// <summary>
    /// 允许删除
    /// </summary>
    public bool CanDelete => false;

    /// <summary>
    /// 允许添加
    /// </summary>
    public bool CanAdd => _canAdd;

    /// <summary>
    /// 显示开始按钮
    /// </summary>
    public bool CanStart => true;

    /// <summary>
    /// 显示停止按钮
    /// </summary>
    public bool CanStop => true;

    /// <summary>
    /// 显示刷新列表按钮
    /// </summary>
    public bool CanRefresh => true;

    /// <summary>
    /// 显示重置按钮
    /// </summary>
    public bool CanReset => true;

    /// <summary>
    /// 显示保存按钮
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// 初始化页面
    /// </summary>
    public async void InitPage()
    {
        // Because the method is async void, callers cannot await it or see its exceptions. This
        // try/catch is its only error handling, and the page may still show the old data while the
        // load is running.
        try
        {
            var phpConfigService = ServiceLocator.GetService<IPhpConfigurationService>();
            if (phpConfigService == null)
            {
                // Without the configuration service, settings come from database JSON through
                // LoadSavedPhpConfig. That path does not call UpdateModulesAvailabilityStatus, so
                // IsAvailable keeps whatever the stored JSON or the model defaults hold.
                DebugLog.Log("[PHP] PhpConfigurationService not found, falling back to legacy method",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
                LoadSavedPhpConfig();
                return;
            }

            // 使用新的配置服务加载配置
            var phpConfig = await phpConfigService.LoadConfigurationAsync(_phpVerison);
            
            // 更新视图模型
            PhpConfigVm.PhpConfigData = phpConfig.PhpSettings;
            // Both data models are replaced before the availability update, because
            // UpdateModulesAvailabilityStatus reads PhpExtensionVm.PhpExtensionData and writes its
            // flags onto the new objects.
            PhpExtensionVm.PhpExtensionData = phpConfig.Extensions;

            // 更新模块的可用性状态
            UpdateModulesAvailabilityStatus();
        }
        catch (Exception ex)
        {
            // Any failure in the lookup, load or availability update lands here, and the database
            // path is tried in its place.
            DebugLog.Log($"[PHP] Error loading configuration with PhpConfigurationService: {ex.Message}, falling back to default configuration",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
            
            // 当新服务出现问题时回退到旧方法
            LoadSavedPhpConfig();
        }
    }

    /// <summary>
    /// 更新模块的可用性状态
    /// </summary>
    private void UpdateModulesAvailabilityStatus()
    {
        // Works on the live extension object, so the flags it sets are the ones the view and a
        // later save see.
        var extensions = PhpExtensionVm.PhpExtensionData;
        string version = _phpVerison;
        
        // Recomputes IsAvailable for each of the 15 extensions from its name and the version of
        // this page. Any loaded or stored IsAvailable value is overwritten, and the names passed
        // here are the ones PhpExtensions.IsSupported receives.
        extensions.APCuConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("APCu", version);
        extensions.ImageMagickConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("ImageMagick", version);
        extensions.MemcacheConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Memcache", version);
        extensions.MemcachedConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Memcached", version);
        extensions.MongoDBConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("MongoDB", version);
        extensions.OpcacheConfigData.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Opcache", version);
        extensions.RedisConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Redis", version);
        extensions.YamlConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Yaml", version);
        extensions.PhalconConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Phalcon", version);
        extensions.ProtobufConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Protobuf", version);
        extensions.GrpcConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Grpc", version);
        extensions.IgbinaryConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Igbinary", version);
        extensions.MsgpackConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Msgpack", version);
        extensions.OauthConfig.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Oauth", version);
        extensions.XdebugConfigData.IsAvailable = Configuration.Metadata.PhpExtensions.IsSupported("Xdebug", version);
        
        DebugLog.Log($"[PHP] Updated module availability status, using unified version config: {version}",
               LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
               DebugLog.ShowDebugLog);
    }

    /// <summary>
    /// 配置已重置
    /// </summary>
    public async void ConfigReseted()
    {
        // Reset follows the same async void pattern and fallback structure as InitPage, except
        // that its fallback is the built-in defaults instead of stored settings.
        try
        {
            var phpConfigService = ServiceLocator.GetService<IPhpConfigurationService>();
            if (phpConfigService == null)
            {
                DebugLog.Log("[PHP] PhpConfigurationService not found, using legacy default configuration",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
                // Without the service, the legacy reset ignores both the database and the service
                // and builds fresh default models.
                LoadDefaultPhpConfig();
                return;
            }

            // 使用新的配置服务重置为默认配置
            var resetConfig = await phpConfigService.ResetToDefaultsAsync(_phpVerison);
            
            // The reset result replaces both data models before availability is recomputed, as on
            // the load path.
            PhpConfigVm.PhpConfigData = resetConfig.PhpSettings;
            PhpExtensionVm.PhpExtensionData = resetConfig.Extensions;
            
            // 更新模块的可用性状态
            UpdateModulesAvailabilityStatus();
        }
        catch (Exception ex)
        {
            // A failure anywhere in the service reset, including the availability update, falls
            // back to the legacy defaults.
            DebugLog.Log($"[PHP] Error resetting to default with new service: {ex.Message}, falling back to legacy method",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
            
            // 当新服务出现问题时回退到旧方法
            LoadDefaultPhpConfig();
        }
    }
    
    // load default config
    private void LoadDefaultPhpConfig()
    {
        // Replaces both data models with new instances, so any edits that were not saved are lost.
        // Only ErrorLog gets a value that differs from the model defaults.
        PhpConfigVm.PhpConfigData = new PhpConfigDataModel();

        // 写入错误日志
        var path = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            Constants.VelraNoRelPath));
        // The error log path is built from the app base directory, VelraNoRelPath,
        // PackagesDirectory, the lower-cased PHP name, the version and log\error.log. For "PHP
        // 8.3" this gives …\<PackagesDirectory>\php\8.3\log\error.log. The last segment is written
        // with a backslash separator.
        PhpConfigVm.PhpConfigData.ErrorLog = Path.Combine(path, Constants.PackagesDirectory, _phpName.ToLowerInvariant(), _phpVerison, @"log\error.log");

        PhpExtensionVm.PhpExtensionData = new PhpExtensionDataModel();
    }

    // save config
    public async void ConfigSaved()
    {
        // The whole save is wrapped in one try. Failures from the service calls or from writing
        // the file end in the catch at the bottom with a timed message, and nothing is rethrown
        // from this async void method.
        try {
            // 若 ini 文件不存在则复制一份
            var phpDir = Path.Combine(Constants.VelraNoRelPath, Constants.PackagesDirectory,
                _phpName.ToLower(), _phpVerison);
            // The template and target ini names are the lower-cased PHP name plus the two suffix
            // constants, both inside the package directory
            // <VelraNoRelPath>\<PackagesDirectory>\<name>\<version>.
            var templateIniFile = Path.Combine(phpDir, _phpName.ToLower() + Constants.PhpIniTemplateSuffix);
            var phpIniPath = Path.Combine(phpDir, _phpName.ToLower() + Constants.PhpIniFileSuffix);
            // The copy is tried only when the ini file is missing and the lower-cased name is not
            // PhpIniCopySkipName, so an existing ini file is never overwritten here.
            if (_phpName.ToLowerInvariant() != Constants.PhpIniCopySkipName && !File.Exists(phpIniPath))
            {
                try
                {
                    // If the template is also missing, nothing is copied and the save continues
                    // without an ini file being created at this step.
                    if (File.Exists(templateIniFile))
                    {
                        File.Copy(templateIniFile, phpIniPath);
                    }
                }
                catch (Exception copyEx)
                {
                    DebugLog.Log($"[PHP] Failed to create ini file: {copyEx.Message}",
                           LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                           DebugLog.ShowDebugLog);

                    // A failed copy shows the translated message, or the Chinese fallback when no
                    // translation exists, for 10 seconds. The return stops the save before the
                    // configuration service is touched.
                    await GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("MessageCreateIniFailed") ?? "创建配置文件失败"}: {copyEx.Message}", TimeSpan.FromSeconds(10));
                    return;
                }
            }

            // 尝试使用新的配置服务保存
            var phpConfigService = ServiceLocator.GetService<IPhpConfigurationService>();
            // When the service is missing, the user is told and the method ends with nothing
            // saved, no file written and no restart.
            if (phpConfigService == null)
            {
                DebugLog.Log("[PHP] PhpConfigurationService not found, cannot save configuration",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
                
                await GlobalMessageService.ShowAsync("PHP configuration service is not available", TimeSpan.FromSeconds(10));
            }
            else
            {
                // 使用新服务保存配置
                var phpConfig = new PhpConfiguration
                {
                    Version = _phpVerison,
                    PhpSettings = PhpConfigVm.PhpConfigData,
                    Extensions = PhpExtensionVm.PhpExtensionData
                };
                
                // The service stores the settings first. The ini file is generated from the same
                // PhpConfiguration object only after this store succeeds.
                var saveResult = await phpConfigService.SaveConfigurationAsync(_phpVerison, phpConfig);
                // On failure the return skips file generation and the restart, so the file on disk
                // stays as it was.
                if (!saveResult.Success)
                {
                    DebugLog.Log($"[PHP] Failed to save configuration: {saveResult.ErrorMessage}",
                           LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                           DebugLog.ShowDebugLog);
                    
                    await GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("MessageConfigSaveFailed") ?? "保存配置失败"}: {saveResult.ErrorMessage}", TimeSpan.FromSeconds(10));
                    return;
                }
            
            // 生成配置文件
            ConfigFile phpIniFile = await phpConfigService.GenerateConfigFileAsync(_phpVerison, phpConfig);
            // SaveConfFile reports failure as false rather than throwing, and false skips
            // directory creation and the restart.
            if (!await ConfFileWriter.SaveConfFile(phpIniFile))
            {
                // The log names the full service name, not just the version, so failures for
                // several PHP installs can be told apart.
                DebugLog.Log($"[PHP] Failed to save configuration file for: {ServiceName}",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);
                       
                // This message has no error detail, unlike the other failure messages in this
                // method.
                await GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("MessageConfigSaveFailed") ?? "保存配置失败", TimeSpan.FromSeconds(10));
            }
            else
            {
                // 确保日志目录存在
                CreateDirectories();
                
                // The notice is posted without awaiting and before RestartServiceAsync checks the
                // service state. Task.Run starts the restart on the thread pool, so ConfigSaved
                // returns without waiting, and exceptions thrown inside the restart are not caught
                // by this method's catch.
                GlobalMessageService.ShowAsync("PHP restarted with new configuration");
                
                // Restart the service after saving config
                _ = Task.Run(RestartServiceAsync);
            }
            
            phpConfigService = null;
            phpConfig = null;
            }
        }
        catch (Exception ex) 
        {
            // Also covers exceptions from ShowAsync calls awaited inside the try.
            DebugLog.Log($"[PHP] Error saving configuration: {ex.Message}",
                       LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                       DebugLog.ShowDebugLog);

            // Shows the exception message next to the translated save-failure text for 10 seconds.
            await GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("MessageConfigSaveFailed") ?? "保存配置失败"}: {ex.Message}", TimeSpan.FromSeconds(10));
        }
    }

    /// <summary>
    /// Runs on the thread pool after a successful save. It restarts only a service that is running
    /// at the moment of the check, so a stopped service stays stopped and picks up the new file on
    /// its next start.
    /// </summary>
    private async Task RestartServiceAsync()
    {
        // The status is read once, and it is not read again between the check and the restart
        // call.
        var status = ServiceManager.GetServiceStatus(ServiceName);
        // only restart if it is running now
        if (status == VelraNo.Models.ServiceStatus.Running)
        {
            DebugLog.Log($"VelraNo PHP restart serivce {ServiceName}",
                        LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                        DebugLog.ShowDebugLog);
            // The outcome is read from result.Success and result.ErrorMessage rather than from an
            // exception.
            var result = await ServiceManager.ManageServiceAsync(ServiceName, "restart", true);
            if (result.Success)
            {
                DebugLog.Log($"VelraNo PHP restart serivce {ServiceName} success",
                            LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                            DebugLog.ShowDebugLog);
                
                // Each message joins translated text with a Chinese fallback for when
                // GetTranslatedText returns null. The notices are posted without awaiting.
                var restartText = LanguageManager.GetTranslatedText("MessageServiceRestarted") ?? "服务已重启";
                var restartedText = LanguageManager.GetTranslatedText("MessageRestartSuccess") ?? "重启成功";
                GlobalMessageService.ShowAsync($"{restartText} {ServiceName} {restartedText}");
            }
            else
            {
                DebugLog.Log($"VelraNo PHP restart serivce {ServiceName} failed. {result.ErrorMessage}",
                            LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                            DebugLog.ShowDebugLog);
                
                var restartText = LanguageManager.GetTranslatedText("MessageServiceRestartFailed") ?? "服务已重启";
                var checkLogsText = LanguageManager.GetTranslatedText("MessageCheckLogs") ?? "请查看日志";
                GlobalMessageService.ShowAsync($"{restartText} {ServiceName} {checkLogsText}: {result.ErrorMessage}", TimeSpan.FromSeconds(10));
            }
        }
        else
        {
            // When the service is not running, only a log line is written and the user gets no
            // further notice.
            DebugLog.Log($"VelraNo PHP {ServiceName} is not running, will skip restart",
                        LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                        DebugLog.ShowDebugLog);
        }
    }

    // 加载保存的设置
    private void LoadSavedPhpConfig()
    {
        // The main settings key is the lower-cased PHP name, PhpConfigName, the version and
        // PhpConfigNameSettings. Each extension key follows the same pattern, with the extension
        // constant in place of PhpConfigName.
        var phpSetting = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLowerInvariant() + Constants.PhpConfigName + _phpVerison + Constants.PhpConfigNameSettings);
        // With no stored main settings, everything falls back to the defaults and the return skips
        // every extension lookup, even if extension rows exist for this version.
        if (phpSetting != null)
        {
            // The stored value is JSON. A malformed value makes JsonSerializer.Deserialize throw
            // JsonException, which leaves this method partway through.
            PhpConfigVm.PhpConfigData = JsonSerializer.Deserialize<PhpConfigDataModel>(phpSetting.Value);
        }
        else
        {
            LoadDefaultPhpConfig();
            return;
        }

        // 扩展的配置
        var apcuConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionAPCu + _phpVerison + Constants.PhpConfigNameSettings);
        // Each extension is handled on its own. A stored row replaces that one extension's config,
        // and a missing row gets a new instance, so one missing row does not affect the others.
        if (apcuConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.APCuConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(apcuConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.APCuConfig = new ExtensionConfigInfo();
        }

        var imageMagickConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionImageMagick + _phpVerison + Constants.PhpConfigNameSettings);
        if (imageMagickConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.ImageMagickConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(imageMagickConfig.Value);
        }
        else
        {
            // Missing rows for ImageMagick, Memcache, Memcached and Redis default to
            // ExtensionEnabled = true. The other extensions without a row take the
            // ExtensionConfigInfo default.
            PhpExtensionVm.PhpExtensionData.ImageMagickConfig = new ExtensionConfigInfo
                { ExtensionEnabled = true };
        }

        var memcacheConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionMemcache + _phpVerison + Constants.PhpConfigNameSettings);
        if (memcacheConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.MemcacheConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(memcacheConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.MemcacheConfig = new ExtensionConfigInfo
                { ExtensionEnabled = true };
        }

        var memcachedConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionMemcached + _phpVerison + Constants.PhpConfigNameSettings);
        if (memcachedConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.MemcachedConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(memcachedConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.MemcachedConfig = new ExtensionConfigInfo
                { ExtensionEnabled = true };
        }

        var mongodbConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionMongoDB + _phpVerison + Constants.PhpConfigNameSettings);
        if (mongodbConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.MongoDBConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(mongodbConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.MongoDBConfig = new ExtensionConfigInfo();
        }

        var opcacheConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionOpcache + _phpVerison + Constants.PhpConfigNameSettings);
        if (opcacheConfig != null)
        {
            // Opcache is stored with the richer PHPOpcacheConfigDataModel rather than
            // ExtensionConfigInfo, so its JSON carries extra fields.
            PhpExtensionVm.PhpExtensionData.OpcacheConfigData =
                JsonSerializer.Deserialize<PHPOpcacheConfigDataModel>(opcacheConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.OpcacheConfigData = new PHPOpcacheConfigDataModel();
        }

        var redisConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionRedis + _phpVerison + Constants.PhpConfigNameSettings);
        if (redisConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.RedisConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(redisConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.RedisConfig = new ExtensionConfigInfo
                { ExtensionEnabled = true };
        }

        var yamlConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionYaml + _phpVerison + Constants.PhpConfigNameSettings);
        if (yamlConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.YamlConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(yamlConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.YamlConfig = new ExtensionConfigInfo();
        }

        var phalconConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionPhalcon + _phpVerison + Constants.PhpConfigNameSettings);
        if (phalconConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.PhalconConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(phalconConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.PhalconConfig = new ExtensionConfigInfo();
        }

        var protobufConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionProtobuf + _phpVerison + Constants.PhpConfigNameSettings);
        if (protobufConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.ProtobufConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(protobufConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.ProtobufConfig = new ExtensionConfigInfo();
        }

        var grpcConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionGrpc + _phpVerison + Constants.PhpConfigNameSettings);
        if (grpcConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.GrpcConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(grpcConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.GrpcConfig = new ExtensionConfigInfo();
        }

        var igbinaryConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionIgbinary + _phpVerison + Constants.PhpConfigNameSettings);
        if (igbinaryConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.IgbinaryConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(igbinaryConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.IgbinaryConfig = new ExtensionConfigInfo();
        }

        var msgpackConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionMsgpack + _phpVerison + Constants.PhpConfigNameSettings);
        if (msgpackConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.MsgpackConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(msgpackConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.MsgpackConfig = new ExtensionConfigInfo();
        }

        var oauthConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionOauth + _phpVerison + Constants.PhpConfigNameSettings);
        if (oauthConfig != null)
        {
            PhpExtensionVm.PhpExtensionData.OauthConfig =
                JsonSerializer.Deserialize<ExtensionConfigInfo>(oauthConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.OauthConfig = new ExtensionConfigInfo();
        }

        var xdebugConfig = DatabaseHelper.GetSettingItemByName(
            _phpName.ToLower() + Constants.PhpExtensionXdebug + _phpVerison + Constants.PhpConfigNameSettings);
        if (xdebugConfig != null)
        {
            // Xdebug uses PHPXdebugConfigDataModel, whose Log path CreateDirectories reads when
            // the extension is enabled.
            PhpExtensionVm.PhpExtensionData.XdebugConfigData =
                JsonSerializer.Deserialize<PHPXdebugConfigDataModel>(xdebugConfig.Value);
        }
        else
        {
            PhpExtensionVm.PhpExtensionData.XdebugConfigData = new PHPXdebugConfigDataModel();
        }
    }

    // 保存设置
    private void SaveConfig(string configFilePath)
    {
        // 保存配置
        var phpSettings = PhpConfigVm.PhpConfigData;

        // Loads the existing ini file at configFilePath, changes keys in place and writes it back
        // at the end, so keys this method does not set keep their current values.
        var phpIni = new SimpleIniParser(configFilePath);
        // PHP 配置
        phpIni.SetValue(Constants.PDOProp, Constants.PhpExposePHP, BoolToString(phpSettings.ExposePHP));
        // All core settings go into the PDOProp section. Booleans become SwitchOn or SwitchOff,
        // the same mapping BoolToString uses.
        phpIni.SetValue(Constants.PDOProp, Constants.PhpShortOpenTag, phpSettings.ShortOpenTag ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpCgiFixPathinfo, phpSettings.CgiFixPathinfo ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpMaxExexutionTime, phpSettings.MaxExecutionTime);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpMaxInputTime, phpSettings.MaxInputTime);
        // The size fields are converted with ToString, while the other non-boolean fields are
        // passed to SetValue as they are.
        phpIni.SetValue(Constants.PDOProp, Constants.PhpMemoryLimit, phpSettings.MemoryLimit.ToString());
        phpIni.SetValue(Constants.PDOProp, Constants.PhpPostMaxSize, phpSettings.PostMaxSize.ToString());
        phpIni.SetValue(Constants.PDOProp, Constants.PhpFileUploads, phpSettings.FileUploads ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpUploadMaxFileSize, phpSettings.UploadMaxFilesize.ToString());
        phpIni.SetValue(Constants.PDOProp, Constants.PhpMaxFileUploads, phpSettings.MaxFileUploads);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpUploadTmpDir, phpSettings.UploadTmpDir);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpAllowUrlFopen, phpSettings.AllowUrlFopen ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpAllowUrlInclude, phpSettings.AllowUrlInclude ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDefaultSocketTimeout, phpSettings.DefaultSocketTimeout);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDisplayErrors, phpSettings.DisplayErrors ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDisplayStartupErrors, phpSettings.DisplayStartupErrors ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpErrorReporting, phpSettings.ErrorReporting);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpLogErrors, phpSettings.LogErrors ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpOpenBasedir, phpSettings.OpenBasedir);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDisableFunctions, phpSettings.DisableFunctions);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDisableClasses, phpSettings.DisableClasses);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpEnableDl, phpSettings.EnableDl ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpZendEnableGc, phpSettings.ZendEnableGC ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpReportMemleaks, phpSettings.ReportMemleaks ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpImplicitFlush, phpSettings.ImplicitFlush ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpZlibOutputCompression, phpSettings.ZlibOutputCompression ? Constants.SwitchOn : Constants.SwitchOff);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpOutputBuffering, phpSettings.OutputBuffering);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpDateTimezone, phpSettings.DateTimezone);
        phpIni.SetValue(Constants.PDOProp, Constants.PhpSendmailPath, phpSettings.SendmailPath);

        // 拼接扩展信息
        var zendExtensions = "";
        // The enabled extensions are joined into one string in a fixed order, APCu through Xdebug,
        // and that order is the order they appear in the ini value.
        var extensions = PhpExtensionVm.PhpExtensionData;

        // An extension adds its constant text only when ExtensionEnabled is true. IsAvailable is
        // not checked here.
        if (extensions.APCuConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionAPCuStr;
        }

        if (extensions.ImageMagickConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionImageMagickStr;
        }

        if (extensions.MemcacheConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionMemcacheStr;
        }

        if (extensions.MemcachedConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionMemcachedStr;
        }

        if (extensions.MongoDBConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionMongoDBStr;
        }

        if (extensions.OpcacheConfigData.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionOpcacheStr;
        }

        if (extensions.RedisConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionRedisStr;
        }

        if (extensions.YamlConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionYamlStr;
        }

        if (extensions.PhalconConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionPhalconStr;
        }

        if (extensions.ProtobufConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionProtobufStr;
        }

        if (extensions.GrpcConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionGrpcStr;
        }

        if (extensions.IgbinaryConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionIgbinaryStr;
        }

        if (extensions.MsgpackConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionMsgpackStr;
        }

        if (extensions.OauthConfig.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionOauthStr;
        }

        if (extensions.XdebugConfigData.ExtensionEnabled)
        {
            zendExtensions += Constants.PhpExtensionXdebugStr;
        }
        
        // zend_extension 需要放到最后
        zendExtensions += "extension=opcache\n";
        // The opcache and timezonedb lines are added after every optional extension, whatever the
        // flags are, so they always end up last in the joined text.
        zendExtensions += "extension=timezonedb\n";

        // Only the first occurrence of PhpExtensionCommonStr is removed. For example, "A" +
        // PhpExtensionCommonStr + "B" becomes "AB". If the marker is not found, the extension
        // section is left untouched and the joined string is discarded.
        var startIndex = zendExtensions.IndexOf(Constants.PhpExtensionCommonStr);
        if (startIndex >= 0)
        {
            zendExtensions = zendExtensions.Remove(startIndex, Constants.PhpExtensionCommonStr.Length);
            // The per-service extension section is cleared before the whole remaining string is
            // written as one value under PhpExtensionCommonKeys, so extensions that were disabled
            // since the last save do not remain.
            phpIni.ClearNode(Constants.PhpExtensionTitle + ServiceName + Constants.PhpExtensionCommonSuffix);
            phpIni.SetValue(Constants.PhpExtensionTitle + ServiceName + Constants.PhpExtensionCommonSuffix, Constants.PhpExtensionCommonKeys, zendExtensions);
        }

        // Each line of AdditionalParameters must split on '=' into exactly two parts. Example:
        // "max_input_vars=3000" sets key max_input_vars to "3000". A blank line, a line without
        // '=' or "a=b=c" is skipped. Keys and values are not trimmed, so a trailing carriage
        // return stays in the value.
        foreach (var line in phpSettings.AdditionalParameters.Split('\n'))
        {
            var split = line.Split('=');
            if (split.Count() == 2)
            {
                // Extra parameters go into the PhpCommonConfig section. Any OpcacheJIT or
                // OpcachePreloadUser text inside a value is replaced with OpcacheReplaceValue
                // before writing.
                phpIni.SetValue(Constants.PhpCommonConfig, split[0],
                    split[1].Replace(Constants.OpcacheJIT, Constants.OpcacheReplaceValue)
                            .Replace(Constants.OpcachePreloadUser, Constants.OpcacheReplaceValue));
            }
        }

        // Nothing reaches the file until this call, so an exception earlier in the method leaves
        // the ini file unchanged.
        phpIni.Save(configFilePath);
    }

    /// <summary>
    /// Maps true to SwitchOn and false to SwitchOff.
    /// </summary>
    private string BoolToString(bool yesOrNo)
    {
        if (yesOrNo)
        {
            return Constants.SwitchOn;
        }
        else
        {
            return Constants.SwitchOff;
        }
    }

    /// <summary>
    /// Reverses BoolToString. It returns true only for an exact, case-sensitive match with
    /// SwitchOn, and null, empty or any other text gives false.
    /// </summary>
    private bool CheckStatus(string status)
    {
        if (string.IsNullOrEmpty(status))
        {
            return false;
        }

        if (status == Constants.SwitchOn)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs after the ini file is written, and creates the parent folders of the error log and,
    /// when Xdebug is enabled, of the Xdebug log.
    /// </summary>
    private void CreateDirectories()
    {
        try {
            // Example: ErrorLog "C:\x\log\error.log" gives the directory "C:\x\log". A bare file
            // name gives an empty directory, so nothing is created.
            if (!string.IsNullOrEmpty(PhpConfigVm.PhpConfigData.ErrorLog)) {
                var errorLogDir = Path.GetDirectoryName(PhpConfigVm.PhpConfigData.ErrorLog);
                if (!string.IsNullOrEmpty(errorLogDir) && !Directory.Exists(errorLogDir)) {
                    Directory.CreateDirectory(errorLogDir);
                    DebugLog.Log($"[PHP] Created error log directory: {errorLogDir}",
                        LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                        DebugLog.ShowDebugLog);
                }
            }
            
            // 如果配置了Xdebug日志路径，检查并创建日志目录
            if (PhpExtensionVm.PhpExtensionData.XdebugConfigData.ExtensionEnabled && 
                !string.IsNullOrEmpty(PhpExtensionVm.PhpExtensionData.XdebugConfigData.Log)) {
                var xdebugLogDir = Path.GetDirectoryName(PhpExtensionVm.PhpExtensionData.XdebugConfigData.Log);
                if (!string.IsNullOrEmpty(xdebugLogDir) && !Directory.Exists(xdebugLogDir)) {
                    Directory.CreateDirectory(xdebugLogDir);
                    DebugLog.Log($"[PHP] Created Xdebug log directory: {xdebugLogDir}",
                        LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                        DebugLog.ShowDebugLog);
                }
            }
        } catch (Exception ex) {
            // Errors are logged and not rethrown, so a failure here does not stop the notice or
            // the restart that ConfigSaved runs after this call.
            DebugLog.Log($"[PHP] Error creating directories: {ex.Message}",
                LoggingManager.GetLogFilePath(LogCategory.System), DebugLog.LogLevel,
                DebugLog.ShowDebugLog);
        }
    }
}
