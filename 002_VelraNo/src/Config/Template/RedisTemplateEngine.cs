/*
 * Renders the Redis config file from an embedded Scriban template that ScribanTemplateLoader
 * parses once and caches in a static field. The global object given to the template has two
 * members: the connection and auth settings copied from a RedisConfigModel, and log, PID and data
 * paths computed from fixed folder constants. There is no version or platform input, so every
 * render targets the same file name and the same directory under AppSettings.basePath.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.IO;
using System.Threading.Tasks;

namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// Redis 配置模板引擎，负责渲染 Redis 配置文件。
    /// </summary>
    public class RedisTemplateEngine
    {
        /// <summary>模板内容的缓存，避免重复读取。</summary>
        private static Scriban.Template? _cachedTemplate;

        /// <summary>模板加载使用的同步锁。</summary>
        private static readonly object _templateLock = new object();

        /// <summary>
        /// 异步渲染 Redis 配置内容。
        /// </summary>
        /// <param name="config">Redis 配置模型。</param>
        /// <returns>渲染后的配置文件对象。</returns>
        public static async Task<ConfigFile> RenderAsync(RedisConfigModel config)
        {
            // 提前加载模板
            LoadTemplate();

            // 创建一个基本的上下文
            var context = new TemplateContext();

            // 将配置转成脚本对象
            var scriptObject = RedisTemplateEngine.MakeScriptObject(config);

            // 添加全局对象（包含配置信息）
            var globalObject = new ScriptObject
            {
                [RedisConstants.REDIS_PARENT_OBJ_KEY_ITEM] = scriptObject,
                [RedisConstants.REDIS_PARENT_OBJ_KEY_PATHS] = MakeScriptObjectForPath(),
            };
            
            // Template names resolve through the two parent keys: REDIS_PARENT_OBJ_KEY_ITEM for
            // settings and REDIS_PARENT_OBJ_KEY_PATHS for paths.
            context.PushGlobal(globalObject);

            // 渲染模板
            var renderedContent = await _cachedTemplate!.RenderAsync(context);

            // 构建并返回
            var configFile = new ConfigFile
            {
                FileName = RedisConstants.REDIS_FILE_NAME_FULL_REDIS_CONFIG,
                FilePath = Path.Combine(AppSettings.basePath, VelraNoConstants.DIR_ETC, VelraNoConstants.DIR_ETC_REDIS),
                FileContent = renderedContent
            };

            return configFile;
        }

        /// <summary>
        /// 加载 Redis 模板。
        /// </summary>
        private static void LoadTemplate()
        {
            // After this call _cachedTemplate holds the parsed template or the call has thrown,
            // which is why RenderAsync can dereference it with the null-forgiving operator.
            _cachedTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _cachedTemplate,
                _templateLock,
                RedisConstants.REDIS_I_READ_THE_TEMPLATE_FILE);
        }

        /// <summary>
        /// 将 Redis 配置模型转换为普通配置脚本对象。
        /// </summary>
        /// <param name="config">Redis 配置模型。</param>
        /// <returns>普通配置脚本对象。</returns>
        private static ScriptObject MakeScriptObject(RedisConfigModel config)
        {
            // Values are copied as they are, with no null replacement, so a null Password or
            // Requirepass reaches the template as null. The model's Ip is what fills the bind key.
            return new ScriptObject
            {
                [RedisConstants.REDIS_BIND_KEY_IN_ITEM_GROUP] = config.Ip,
                [RedisConstants.REDIS_PROTECTED_MODE_KEY_IN_ITEM_GROUP] = config.ProtectedMode,
                [RedisConstants.REDIS_PORT_KEY_IN_ITEM_GROUP] = config.Port,
                [RedisConstants.REDIS_REQUIRE_PASS_KEY_IN_ITEM_GROUP] = config.Requirepass,
                [RedisConstants.REDIS_PASSWORD_KEY_IN_ITEM_GROUP] = config.Password,
                [RedisConstants.REDIS_LOG_LEVEL_KEY_IN_ITEM_GROUP] = config.Loglevel,
            };
        }

        /// <summary>
        /// 将 Redis 路径配置转换为脚本对象。
        /// </summary>
        /// <returns>路径脚本对象。</returns>
        private static ScriptObject MakeScriptObjectForPath()
        {
            // Every entry here comes from constants only, so the paths are identical on every
            // call.
            var scriptObject = new ScriptObject();

            scriptObject[RedisConstants.REDIS_LOG_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullFilePathForConfig(VelraNoConstants.DIR_LOG, RedisConstants.REDIS_FILE_NAME_REDIS_LOG);
            scriptObject[RedisConstants.REDIS_PID_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullFilePathForConfig(VelraNoConstants.DIR_RUN_REDIS, RedisConstants.REDIS_FILE_NAME_REDIS_PID);
            // Unlike the log and PID entries, which name files inside a folder, the data entry
            // names the directory itself.
            scriptObject[RedisConstants.REDIS_DIR_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullPathForConfig(VelraNoConstants.DIR_DB_REDIS);

            return scriptObject;
        }

    }
}
