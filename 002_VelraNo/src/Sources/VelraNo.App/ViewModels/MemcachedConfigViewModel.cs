/*
 * Backs the Memcached settings page: it loads the form model from a stored JSON setting or from
 * defaults, and on save renders a config file from it, writes that file and stores the model as
 * JSON under the Memcached engine key. It then rebuilds the service's start arguments from the
 * stored settings and, in the background, restarts the service if it is running. Saving must store
 * the model before the arguments are read, because those arguments come from the stored settings.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// Memcached 配置页 ViewModel：承载 UI 表单与数据，渲染→写文件→存库→重启。
/// </summary>
public partial class MemcachedConfigViewModel : ViewModelBase
{
    /// <summary>
    /// Settings key shared by the constructor's read and the save path's write, so the form reloads
    /// what was last saved.
    /// </summary>
    private readonly string engineKey = ConfigFileEngine.EngineKeys.Memcached;

    /// <summary>reset=true 时使用全新默认模型且不尝试回读数据库。</summary>
    public MemcachedConfigViewModel(string serviceName = "Memcached", string majorVersion = "", bool isReset = false)
    {
        // A reset skips the database, so the form shows defaults even when saved settings exist.
        if (isReset)
        {
            ConfigModel = new MemcachedConfigModel();
            return;
        }
        // 1. 优先从数据库回填（保留用户之前保存的全部字段）。
        var settingContent = DatabaseHelper.GetSettingByKeyName(engineKey);
        // An empty or missing setting falls through to the default model below.
        if (!string.IsNullOrEmpty(settingContent))
        {
            ConfigModel = JsonSerializer.Deserialize<MemcachedConfigModel>(settingContent);

            return;
        }

        // 2. 兜底：默认模型
        ConfigModel = new MemcachedConfigModel();
    }

    /// <summary>
    /// The model the form binds to. It is replaced whole by the constructor, and the save path
    /// reads it at save time.
    /// </summary>
    [ObservableProperty] private MemcachedConfigModel _configModel;

    /// <summary>
    /// Returns true once the file is written, the settings are stored and a restart is queued. It
    /// returns false only when one of those steps throws.
    /// </summary>
    public async Task<bool> ValidAndSaveConfFile()
    {
        DebugLog.Log($"开始保存 Memcached 配置", "SETTINGS", "M.Configuration.Load");
        try
        {
            var file = await MemcachedTemplateEngine.RenderAsync(ConfigModel);
            await ConfFileWriter.SaveConfFile(file);
            DebugLog.Log($"成功更新配置文件：{file.GetFullFilePath()}", "SETTINGS", "M.Configuration.Load");

            // 必须序列化为字符串先行存储
            var modelJson = JsonSerializer.Serialize(ConfigModel);
            DebugLog.Log($"准备存储 Memcached 配置到数据库，内容长度: {modelJson.Length}", "SETTINGS", "M.Configuration.Load");
            DatabaseHelper.UpsertSettingByKeyName(engineKey, modelJson);

            // The setting is read back only to log the result. A failed store does not change the
            // return value.
            if (!string.IsNullOrEmpty(DatabaseHelper.GetSettingByKeyName(engineKey)))
            {
                DebugLog.Log($"更新 Memcached 配置到数据库成功", "SETTINGS", "M.Configuration.Load");
            }
            else
            {
                DebugLog.Log($"更新 Memcached 配置到数据库失败！", "SETTINGS", "M.Configuration.Load");
            }

            // Memcached 启动参数
            // built from the settings just stored, as the service list builds it (with -u when running as root)
            var argString = ServiceConfigData.GetMemcachedArguments();
            DebugLog.Log($"Memcached 启动参数: {argString}", "SETTINGS", "M.Configuration.Load");
            // Arguments are updated before the restart is queued, so a restart picks them up.
            ServiceManager.EditServiceArguments("Memcached", argString);

            DebugLog.Log($"调用 ServiceManager 尝试重启 Memcached", "SETTINGS", "M.Configuration.Load");

            var sName = "Memcached";

            // 把服务重启逻辑放入后台线程执行，避免阻塞 SaveConfFile 的返回，让顶部 Toast 立刻弹出
            _ = Task.Run(async () =>
            {
                // A stopped service is left alone. The new file and arguments apply at its next
                // start.
                if (ServiceManager.GetServiceStatus(sName) == ServiceStatus.Running)
                {
                    DebugLog.Log($"尝试重启：{sName}", "SETTINGS", "M.Configuration.Load");
                    var result = await ServiceManager.ManageServiceAsync(sName, "restart", true);

                    if (result.Success)
                    {
                        DebugLog.Log($"成功重新启动服务 {sName}", "SETTINGS", "M.Configuration.Load");
                        var okTitle = LanguageManager.GetTranslatedText(LanguageKeys.OperationSuccess) ?? "Operation Successful";
                        var okLabel = LanguageManager.GetTranslatedText(LanguageKeys.ServiceRestarted) ?? "Service restarted";
                        _ = GlobalMessageService.ShowAsync($"{okTitle}\n{sName} {okLabel}");
                    }
                    else
                    {
                        DebugLog.Log($"重新启动 {sName} 失败: {result.ErrorMessage}", "SETTINGS", "M.Configuration.Load");
                        var failTitle = LanguageManager.GetTranslatedText(LanguageKeys.ServiceRestartFailed) ?? "Service Restart Failed";
                        var failLabel = LanguageManager.GetTranslatedText(LanguageKeys.DetailedError) ?? "Detailed error";
                        // Failure messages stay up for ten seconds so the error text can be read.
                        // The success message uses the default duration.
                        _ = GlobalMessageService.ShowAsync($"{failTitle}\n{sName}\n{failLabel}: {result.ErrorMessage}", TimeSpan.FromSeconds(10));
                    }
                }
                else
                {
                    DebugLog.Log($"{sName} 不在运行状态中！", "SETTINGS", "M.Configuration.Load");
                }
            });

            DebugLog.Log($"配置保存已触发，后台正在尝试重启服务...", "SETTINGS", "M.Configuration.Load");

            // This reports that the save succeeded, not that the restart succeeded. The restart
            // outcome only reaches the user through the messages above.
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"更新配置文件时出错：{ex.Message}", "SETTINGS", "M.Configuration.Load");
            DebugLog.Log($"堆栈轨迹: {ex.StackTrace}", "SETTINGS", "M.Configuration.Load");
            return false;
        }
    }
}
