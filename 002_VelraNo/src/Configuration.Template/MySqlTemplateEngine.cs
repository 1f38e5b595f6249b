/*
 * Renders a database server configuration file from one embedded Scriban template and returns it
 * as a ConfigFile holding a name, a target directory and the rendered text. RenderAsync first
 * makes sure the shared static template is loaded. It then fills one global ScriptObject with the
 * server name, the version, platform and server-kind flags, the current UTC offset and the
 * architecture setting. Two nested objects are added as well, one with values copied from
 * MySQLConfigModel and one with resolved paths. The template is rendered against that context, and
 * the output is placed under the base path, one fixed segment, the server name and the version.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo;
using VelraNo.Services;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using VelraNo.Helpers;
using static VelraNo.t;

namespace VelraNo.Configuration.Template
{
    public class MySqlTemplateEngine
    {
        // Static Template Instance - load once and reuse
        private static readonly object _mysqlTemplateLock = new();
        /// <summary>
        /// Shared by every call on every thread. Only LoadMysqlTemplate assigns it, and RenderAsync
        /// reads it right after making that call.
        /// </summary>
        private static Scriban.Template _mysqlTemplate;

        // Render method
        public static async Task<ConfigFile> RenderAsync(string serverName, string majorVersion, MySQLConfigModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadMysqlTemplate();

            var scriptObject = new ScriptObject();
            scriptObject[e.a(33313)] = serverName;
            scriptObject[e.a(70644)] = majorVersion;
            
            // Add OS detection
            var isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // This is true on every platform where isWindows is false, so it is simply the
            // negation of the first flag.
            var isMacOS = !isWindows;
            scriptObject[e.a(53250)] = isWindows;
            scriptObject[e.a(7637)] = isMacOS;
            
            // Add MySQL version detection
            var isMySQL57 = serverName.Equals("mysql", StringComparison.OrdinalIgnoreCase);
            var isMariaDB = serverName.Equals("mariadb", StringComparison.OrdinalIgnoreCase);
            // Both server-kind flags come from case-insensitive comparisons, so "MySQL" sets the
            // first one. Any name other than those two leaves both flags false, and a null
            // serverName throws at the first Equals.
            scriptObject[e.a(12307)] = isMySQL57;
            scriptObject[e.a(65000)] = isMariaDB;
            
            // Add special directives for specific MySQL versions
            var isMySQL57_NotLatest = !isMySQL57 || !majorVersion.Equals("5.7.44");
            // This is true in every case except serverName "mysql" with majorVersion exactly
            // "5.7.44". For example, "mysql" with "8.0.36" gives true, and "mariadb" with "5.7.44"
            // also gives true. The version check is ordinal and case-sensitive, and it only runs
            // when the first flag is true, because of short-circuiting.
            scriptObject[e.a(8763)] = isMySQL57_NotLatest;
            
            // Add timezone offset
            scriptObject[e.a(52392)] = MySqlTimeZoneConfigurator.GetCurrentUtcOffset();
            scriptObject[e.a(29977)] = AppSettings.arch;
            // Model values and computed paths go into separate nested objects, so the template
            // reaches them under two different top-level names.
            scriptObject[e.a(106401)] = BuildConfigDataScriptObject(config);
            scriptObject[e.a(70605)] = GetScriptObject(serverName, majorVersion);
            
            var context = new TemplateContext();
            // Pushing the object as a global makes each of its keys a top-level variable inside
            // the template.
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _mysqlTemplate.RenderAsync(context);
            
            // serverName and majorVersion become directory levels: "mysql" and "8.0" give
            // basePath, then the fixed segment, then mysql/8.0.
            var configFile = new ConfigFile
            {
                FileName = e.a(18072),
                FilePath = Path.Combine(AppSettings.basePath, e.a(3420), serverName, majorVersion),
                FileContent = templateContent
            };

            return configFile;
        }

        // Load MySQL template (called only once)
        private static void LoadMysqlTemplate()
        {
            // The field and its lock are passed to the loader, the field by reference, and the
            // returned template is assigned back to the same field.
            _mysqlTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _mysqlTemplate,
                _mysqlTemplateLock,
                e.a(27776)
            );
        }

        // Get MySQL Configuration Data
        private static ScriptObject BuildConfigDataScriptObject(MySQLConfigModel config)
        {
            // Socket, DataDir, SlowQueryLogFile and AdditionalParameters are coalesced to empty,
            // so the template always sees a string for them. Every other value is passed through
            // unchanged, with whatever type the model declares.
            return new ScriptObject
            {
                [e.a(21010)] = config.Port,
                [e.a(8304)] = config.BindAddress,
                [e.a(909)] = config.RootUser,
                [e.a(8351)] = config.RootPassword,
                [e.a(37470)] = config.Socket ?? string.Empty,
                [e.a(5318)] = config.DataDir ?? string.Empty,
                [e.a(44541)] = config.SlowQueryLogFile ?? string.Empty,

                // Performance parameters
                [e.a(18572)] = config.KeyBufferSize,
                [e.a(45963)] = config.MaxAllowedPacket,
                [e.a(4670)] = config.TableOpenCache,
                [e.a(45985)] = config.SortBufferSize,
                [e.a(4726)] = config.NetBufferLength,
                [e.a(45937)] = config.ReadBufferSize,
                [e.a(4698)] = config.ReadRndBufferSize,
                [e.a(45960)] = config.MyisamSortBufferSize,
                [e.a(4677)] = config.ThreadCacheSize,
                [e.a(45981)] = config.QueryCacheSize,
                [e.a(4688)] = config.TmpTableSize,
                [e.a(45941)] = config.BulkInsertBufferSize,
                [e.a(4679)] = config.MaxConnections,
                [e.a(45952)] = config.MaxConnectErrors,
                [e.a(4689)] = config.OpenFilesLimit,
                [e.a(45961)] = config.InnodbBufferPoolSize,
                [daa.eqy.bhw()] = config.InnodbLogFileSize,
                [e.a(45949)] = config.InnodbLogBufferSize,
                [e.a(4742)] = config.InnodbFlushLogAtTrxCommit,
                [e.a(45979)] = config.InnodbLockWaitTimeout,
                [e.a(4660)] = config.MyisamchkReadBuffer,
                [e.a(45964)] = config.MyisamchkWriteBuffer,

                // Logging
                [e.a(4690)] = config.SlowQueryLog,
                [e.a(45615)] = config.LongQueryTime,
                [e.a(45947)] = config.LogQueriesNotUsingIndexes,

                // Additional settings
                [e.a(38854)] = config.ServerID,
                [e.a(46030)] = config.SkipExternalLocking,
                [e.a(46136)] = config.ExplicitDefaultsForTimestamp,

                // Additional parameters
                [e.a(8548)] = config.AdditionalParameters ?? string.Empty
            };
        }

        // Get paths from Model
        private static ScriptObject GetScriptObject(string serverName, string majorVersion)
        {
            // Each value comes from a PathConvertor helper. The helper gets either a segment list
            // ending in serverName and majorVersion, or one segment plus a file name built as
            // serverName, a joining string, majorVersion and a suffix. Three of the keys pass
            // identical arguments, so they resolve to the same directory.
            var scriptObject = new ScriptObject
            {
                [e.a(28593)] = VelraNo.Utils.PathConvertor.CreateAndGetFullPathForConfig([e.a(36510), serverName, majorVersion]),
                [e.a(5318)] = VelraNo.Utils.PathConvertor.CreateAndGetFullPathForConfig([e.a(15086), serverName, majorVersion]),
                [e.a(46237)] = VelraNo.Utils.PathConvertor.CreateAndGetFullFilePathForConfig([e.a(63864), serverName + e.a(102) + majorVersion + e.a(46140)]),
                [e.a(50274)] = VelraNo.Utils.PathConvertor.CreateAndGetFullFilePathForConfig([e.a(60405), serverName + e.a(40332) + majorVersion + e.a(34248)]),

                [e.a(45416)] = VelraNo.Utils.PathConvertor.CreateAndGetFullPathForConfig([e.a(15086), serverName, majorVersion]),
                [e.a(50601)] = VelraNo.Utils.PathConvertor.CreateAndGetFullPathForConfig([e.a(15086), serverName, majorVersion])
            };

            return scriptObject;
        }
    }
}
