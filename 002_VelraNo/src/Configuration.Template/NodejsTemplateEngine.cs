/*
 * Renders two Node.js package-manager settings files, one npmrc-style and one yarnrc-style, each
 * from its own embedded Scriban template. Each template has its own static field and lock. Both
 * render methods make sure their template is loaded, build a nested ScriptObject from
 * NodejsConfigModel and the version, render, and return a ConfigFile. Both outputs share the base
 * path, a fixed segment, serverName and majorVersion, but the npmrc file sits two segments deeper.
 * Registry URLs and cache paths that are null, empty or whitespace are passed on as empty strings.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using static VelraNo.t;

namespace VelraNo.Configuration.Template
{
    public class NodejsTemplateEngine
    {
        private static readonly object _nodejsNpmrcTemplateLock = new();
        private static Scriban.Template _nodejsNpmrcTemplate;

        /// <summary>
        /// This second field and lock pair holds the template that RenderYarnrcAsync renders.
        /// </summary>
        private static readonly object _nodejsUvrcTemplateLock = new();
        private static Scriban.Template _nodejsUvrcTemplate;

        // Render npmrc
        public static async Task<ConfigFile> RenderNpmrcAsync(string serverName, string majorVersion, NodejsConfigModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadNodejsNpmrcTemplate();

            var scriptObject = new ScriptObject();
            scriptObject[e.a(106401)] = BuildConfigDataScriptObject(config, majorVersion);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _nodejsNpmrcTemplate.RenderAsync(context);
            
            var configFile = new ConfigFile
            {
                FileName = e.a(34131),
                FilePath = Path.Combine(VelraNo.Services.AppSettings.basePath, e.a(36510), serverName, majorVersion, e.a(15962), daa.eqy.aqN()),
                FileContent = templateContent
            };

            return configFile;
        }
        
        // Render yarnrc
        public static async Task<ConfigFile> RenderYarnrcAsync(string serverName, string majorVersion, NodejsConfigModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadNodejsUvrcTemplate();

            var scriptObject = new ScriptObject();
            // This uses its own builder, so the yarnrc template receives different keys from the
            // npmrc one.
            scriptObject[e.a(106401)] = BuildYarnrcConfigDataScriptObject(config, majorVersion);

            var context = new TemplateContext();
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _nodejsUvrcTemplate.RenderAsync(context);
            
            var configFile = new ConfigFile
            {
                FileName = e.a(42501),
                FilePath = Path.Combine(VelraNo.Services.AppSettings.basePath, e.a(36510), serverName, majorVersion),
                FileContent = templateContent
            };

            return configFile;
        }

        // Load Nodejs template (called only once)
        private static void LoadNodejsNpmrcTemplate()
        {
            _nodejsNpmrcTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _nodejsNpmrcTemplate,
                _nodejsNpmrcTemplateLock,
                e.a(34657)
            );
        }
        
        /// <summary>
        /// Supplies the template used by RenderYarnrcAsync, in the same way as the npmrc loader.
        /// </summary>
        private static void LoadNodejsUvrcTemplate()
        {
            _nodejsUvrcTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _nodejsUvrcTemplate,
                _nodejsUvrcTemplateLock,
                e.a(56533)
            );
        }

        // Get Nodejs npmrc Configuration Data
        private static ScriptObject BuildConfigDataScriptObject(NodejsConfigModel config, string version)
        {
            return new ScriptObject
            {
                [e.a(42845)] = string.IsNullOrWhiteSpace(config.NpmRegistryUrl) ? string.Empty : config.NpmRegistryUrl,
                [e.a(7019)] = string.IsNullOrWhiteSpace(config.NpmCachesPath) ? string.Empty : config.NpmCachesPath.Replace(e.a(43962), e.a(102)),
                [e.a(53972)] = VelraNo.Utils.PathConvertor.GetFullPath([VelraNo.Services.AppSettings.basePath, daa.eqy.bIJ(), daa.eqy.aqN(), version]).Replace(e.a(43962), e.a(102))
            };
        }
        
        // Get Nodejs yarnrc Configuration Data
        private static ScriptObject BuildYarnrcConfigDataScriptObject(NodejsConfigModel config, string version)
        {
            return new ScriptObject
            {
                [e.a(1713)] = string.IsNullOrWhiteSpace(config.YarnRegistryUrl) ? string.Empty : config.YarnRegistryUrl,
                [e.a(55963)] = string.IsNullOrWhiteSpace(config.YarnCachesPath) ? string.Empty : config.YarnCachesPath.Replace(e.a(43962), e.a(102)),
                [e.a(49162)] = VelraNo.Utils.PathConvertor.GetFullPath([VelraNo.Services.AppSettings.basePath, daa.eqy.bIJ(), daa.eqy.bIL(), version]).Replace(e.a(43962), e.a(102))
            };
        }
    }
}
