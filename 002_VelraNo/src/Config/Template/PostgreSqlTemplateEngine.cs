/*
 * Renders the PostgreSQL config file for one major version from an embedded template that
 * ScribanTemplateLoader parses once and caches in a static field. The global object handed to the
 * template carries the version string and two opposite platform flags. It also carries the model's
 * settings under one key and a set of computed paths under another. The major version feeds both
 * the path values and the output directory, which is built from AppSettings.basePath, DIR_ETC,
 * DIR_POSTGRESQL and the version. As a result, each version gets its own file location.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VelraNo.Configuration.Template
{
    /// <summary>
    /// PostgreSQL 配置模板引擎，负责渲染 PostgreSQL 配置文件。
    /// </summary>
    public class PostgreSqlTemplateEngine
    {
        /// <summary>模板内容的缓存，避免重复读取。</summary>
        private static Scriban.Template? _cachedTemplate;

        /// <summary>模板加载使用的同步锁。</summary>
        private static readonly object _templateLock = new object();

        /// <summary>
        /// 异步渲染 PostgreSQL 配置内容。
        /// </summary>
        /// <param name="majorVersion">PostgreSQL 主版本号。</param>
        /// <param name="config">PostgreSQL 配置模型。</param>
        /// <returns>渲染后的配置文件对象。</returns>
        public static async Task<ConfigFile> RenderAsync(string majorVersion, PostgreSQLConfigModel config)
        {
            // 提前加载模板
            LoadTemplate();

            // 创建一个基本的上下文
            var context = new TemplateContext();

            // 将配置转成脚本对象
            var scriptObject = PostgreSqlTemplateEngine.MakeScriptObject(config);

            // 添加全局对象（包含配置信息）
            var globalObject = new ScriptObject
            {
                [PostgreSQLConstants.OBJ_KEY_MAJOR_VERSION] = majorVersion,
                [PostgreSQLConstants.OBJ_KEY_IS_WINDOWS] = RuntimeInformation.IsOSPlatform(OSPlatform.Windows),
                [PostgreSQLConstants.OBJ_KEY_IS_UNIX] = !RuntimeInformation.IsOSPlatform(OSPlatform.Windows),
                [PostgreSQLConstants.PARENT_OBJ_KEY_ITEM] = scriptObject,
                [PostgreSQLConstants.PARENT_OBJ_KEY_PATHS] = MakeScriptObjectForPath(majorVersion),
            };
            
            // The version and platform flags are top-level names, while settings and paths are
            // reached through the PARENT_OBJ_KEY_ITEM and PARENT_OBJ_KEY_PATHS members. IS_UNIX is
            // just the negation of the Windows check, so any non-Windows OS counts as Unix.
            context.PushGlobal(globalObject);

            // 渲染模板
            var renderedContent = await _cachedTemplate!.RenderAsync(context);

            // 构建并返回
            var configFile = new ConfigFile
            {
                FileName = PostgreSQLConstants.FILE_NAME_FULL_POSTGRESQL_CONF,
                FilePath = System.IO.Path.Combine(AppSettings.basePath, VelraNoConstants.DIR_ETC, VelraNoConstants.DIR_POSTGRESQL, majorVersion),
                FileContent = renderedContent
            };

            // Because majorVersion is part of FilePath, rendering for 16 and then for 17 yields
            // two different directories for the same FileName.
            return configFile;
        }

        /// <summary>
        /// 加载 PostgreSQL 模板。
        /// </summary>
        private static void LoadTemplate()
        {
            // A missing resource or a template with parse errors throws InvalidOperationException
            // from here, before any context or path is built.
            _cachedTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _cachedTemplate,
                _templateLock,
                PostgreSQLConstants.I_READ_THE_TEMPLATE_FILE);
        }

        /// <summary>
        /// 将 PostgreSQL 配置模型转换为普通配置脚本对象。
        /// </summary>
        /// <param name="config">PostgreSQL 配置模型。</param>
        /// <returns>普通配置脚本对象。</returns>
        private static ScriptObject MakeScriptObject(PostgreSQLConfigModel config)
        {
            // DataDir, UnixSocketDirectories and AdditionalParameters are replaced by empty
            // strings when null, so the template sees an empty value instead of null. The other
            // settings pass through as they come from the model. DATA_DIR_KEY_IN_PATH_GROUP also
            // appears in the paths object, but the two objects sit under different parent keys, so
            // the two data-dir values don't overwrite each other.
            return new ScriptObject
            {
                [PostgreSQLConstants.ROOT_USER_KEY_IN_ITEM_GROUP] = config.RootUser,
                [PostgreSQLConstants.ROOT_PASSWORD_KEY_IN_ITEM_GROUP] = config.RootPassword,
                [PostgreSQLConstants.LISTEN_ADDRESSES_KEY_IN_ITEM_GROUP] = config.ListenAddresses,
                [PostgreSQLConstants.PORT_KEY_IN_ITEM_GROUP] = config.Port,
                [PostgreSQLConstants.DATA_DIR_KEY_IN_PATH_GROUP] = config.DataDir ?? string.Empty,
                [PostgreSQLConstants.UNIX_SOCKET_DIRECTORIES_KEY_IN_ITEM_GROUP] = config.UnixSocketDirectories ?? string.Empty,
                [PostgreSQLConstants.MAX_CONNECTIONS_KEY_IN_ITEM_GROUP] = config.MaxConnections,
                [PostgreSQLConstants.SHARED_BUFFERS_KEY_IN_ITEM_GROUP] = config.SharedBuffers,
                [PostgreSQLConstants.WORK_MEM_KEY_IN_ITEM_GROUP] = config.WorkMem,
                [PostgreSQLConstants.WAL_BUFFERS_KEY_IN_ITEM_GROUP] = config.WalBuffers,
                [PostgreSQLConstants.MAX_WAL_SIZE_KEY_IN_ITEM_GROUP] = config.MaxWalSize,
                [PostgreSQLConstants.MIN_WAL_SIZE_KEY_IN_ITEM_GROUP] = config.MinWalSize,
                [PostgreSQLConstants.ADDITIONAL_PARAMETERS_KEY_IN_ITEM_GROUP] = config.AdditionalParameters ?? string.Empty,
            };
        }

        /// <summary>
        /// 将 PostgreSQL 配置模型转换为路径脚本对象。
        /// </summary>
        /// <param name="majorVersion">PostgreSQL 主版本号。</param>
        /// <returns>路径脚本对象。</returns>
        private static ScriptObject MakeScriptObjectForPath(string majorVersion)
        {
            // These paths depend only on the major version and fixed folder constants, not on the
            // model. For version 16, the data path is built from DIR_DB, DIR_POSTGRESQL and "16",
            // and the log file name is PREFIX_POSTGRESQL + "16" + SUFFIX_LOG. The PID entry points
            // at the DIR_RUN folder itself, with no file name added.
            return new ScriptObject
            {
                [PostgreSQLConstants.DATA_DIR_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullPathForConfig(VelraNoConstants.DIR_DB, VelraNoConstants.DIR_POSTGRESQL, majorVersion),
                [PostgreSQLConstants.POSTGRESQL_LOG_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullFilePathForConfig(VelraNoConstants.DIR_LOG, PostgreSQLConstants.PREFIX_POSTGRESQL + majorVersion + VelraNoConstants.SUFFIX_LOG),
                [PostgreSQLConstants.PID_FILE_KEY_IN_PATH_GROUP] = PathConvertor.CreateAndGetFullPathForConfig(VelraNoConstants.DIR_RUN)
            };
        }

    }
}
