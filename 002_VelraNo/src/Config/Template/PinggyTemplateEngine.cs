/*
 * Renders the two Pinggy files from templates embedded in the assembly: a .env file filled from a
 * PinggyConfigModel, and a pinggy.conf rendered without any model data. ScribanTemplateLoader
 * parses each template once. Each parsed template is kept in its own static field with its own
 * lock, so later renders reuse it. For the .env file, the auth token and the first domain entry
 * become a ScriptObject nested under one key of the global object, and the template reaches them
 * through that key. Both methods return the rendered text in a ConfigFile together with its name
 * and directory.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;
using System;
using System.Threading.Tasks;

namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// Pinggy 配置模板引擎，负责渲染 Pinggy 隧道配置。
    /// </summary>
    public class PinggyTemplateEngine
    {
        /// <summary>模板内容的缓存，避免重复读取。</summary>
        private static Scriban.Template? _cachedTemplateForEnv;
        /// <summary>模板内容的缓存，避免重复读取。</summary>
        private static Scriban.Template? _cachedTemplateForConf;

        /// <summary>.env 模板加载使用的同步锁。</summary>
        private static readonly object _templateLock = new object();
        /// <summary>pinggy.conf 模板加载使用的同步锁。</summary>
        private static readonly object _templateLockConf = new object();

        /// <summary>
        /// 异步渲染 .env 配置内容。
        /// </summary>
        /// <param name="config">Pinggy 配置模型</param>
        /// <returns>渲染后的配置文件对象</returns>
        public static async Task<ConfigFile> RenderEnvAsync(PinggyConfigModel config)
        {
            // 提前加载模板
            LoadTemplateForEnv();

            // 创建一个基本的上下文
            var context = new TemplateContext();

            // 将配置转成脚本对象
            var scriptObject = PinggyTemplateEngine.MakeScriptObjectForEnv(config);

            // 添加全局对象（包含配置信息）
            var globalObject = new ScriptObject
            {
                [PinggyConstants.PARENT_OBJ_KEY_ITEM] = scriptObject,
            };
            
            // Values pushed here become the template's global scope, so the template reads the
            // model fields as members of the object stored under PARENT_OBJ_KEY_ITEM rather than
            // as top-level names.
            context.PushGlobal(globalObject);

            // 渲染模板
            var renderedContent = await _cachedTemplateForEnv!.RenderAsync(context);

            // 构建并返回
            var configFile = new ConfigFile
            {
                FileName = PinggyConstants.CONFIG_PINGGY_DOT_ENV,
                FilePath = PathConvertor.CreateAndGetFullPath(PinggyConstants.BIN_PINGGY),
                FileContent = renderedContent
            };

            // Both Pinggy files get their directory from BIN_PINGGY, so they differ only in
            // FileName and FileContent.
            return configFile;
        }

        /// <summary>
        /// 异步渲染 pinggy.conf 配置内容。
        /// </summary>
        /// <returns>渲染后的配置文件对象</returns>
        public static async Task<ConfigFile> RenderConfAsync()
        {
            // 提前加载模板
            LoadTemplateForConf();

            // 创建一个基本的上下文
            var context = new TemplateContext();

            // 渲染模板
            var renderedContent = await _cachedTemplateForConf!.RenderAsync(context);

            // 构建并返回
            var configFile = new ConfigFile
            {
                FileName = PinggyConstants.CONFIG_PINGGY_DOT_CONF,
                FilePath = PathConvertor.CreateAndGetFullPath(PinggyConstants.BIN_PINGGY),
                FileContent = renderedContent
            };

            // No global object is pushed for pinggy.conf, so this template renders from a context
            // to which this method adds nothing.
            return configFile;
        }

        /// <summary>
        /// 加载 .env 模板。
        /// </summary>
        private static void LoadTemplateForEnv()
        {
            // The loader writes the parsed template into the field through the ref argument and
            // returns that same instance, so on a cache hit this assignment changes nothing. After
            // this call the field is non-null or an exception has been thrown, which is what lets
            // RenderEnvAsync use the null-forgiving operator.
            _cachedTemplateForEnv = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _cachedTemplateForEnv,
                _templateLock,
                PinggyConstants.I_READ_THE_ENV_TEMPLATE_FILE);
        }

        /// <summary>
        /// 加载 pinggy.conf 模板。
        /// </summary>
        private static void LoadTemplateForConf()
        {
            // Uses _templateLockConf rather than _templateLock, so the first loads of the two
            // templates don't wait on each other.
            _cachedTemplateForConf = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _cachedTemplateForConf,
                _templateLockConf,
                PinggyConstants.I_READ_THE_CONF_TEMPLATE_FILE);
        }

        /// <summary>
        /// 将 Pinggy 配置模型转换为 .env 脚本对象（只取第一个转换规则）。
        /// </summary>
        /// <param name="config">Pinggy 配置模型</param>
        /// <returns>脚本对象</returns>
        private static ScriptObject MakeScriptObjectForEnv(PinggyConfigModel config)
        {
            // Keys come from PinggyConstants and must match the names the .env template looks up
            // under the item object.
            var scriptObject = new ScriptObject
            {
                [PinggyConstants.ENV_MAP_KEY_AUTH_TOKEN] = config.AuthToken,
            };

            // Only the first domain entry is used and later entries are ignored; the list needs at
            // least one entry for this index to succeed.
            var domainInfo = config.PinggyDomainInfoList[0];
            scriptObject[PinggyConstants.ENV_MAP_KEY_LOCAL_PROTOCOL] = domainInfo.LocalProtocol;
            scriptObject[PinggyConstants.ENV_MAP_KEY_LOCAL_DOMAIN] = domainInfo.LocalDomain;
            scriptObject[PinggyConstants.ENV_MAP_KEY_LOCAL_PORT] = domainInfo.LocalPort;

            return scriptObject;
        }

    }
}
