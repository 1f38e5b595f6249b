/*
 * Renders Ollama settings from one embedded Scriban template in two variants, which differ only in
 * the host value and the output file name. RenderAsync builds the host from Listen and Port, while
 * RenderServerAsync passes a fixed host string. Both copy the same OllamaConfigDataModel fields
 * into a nested ScriptObject and render with the shared static template. Both place the file under
 * the base path, a fixed segment and serverName.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using static VelraNo.t;

namespace VelraNo.Configuration.Template
{
    public class OllamaTemplateEngine
    {
        // Static Template Instance - load once and reuse
        private static readonly object _ollamaTemplateLock = new();
        /// <summary>
        /// Both render methods read this one field after calling LoadOllamaTemplate, so both
        /// variants come from the same template text.
        /// </summary>
        private static Scriban.Template _ollamaTemplate;

        // Render method
        public static async Task<ConfigFile> RenderAsync(string serverName, OllamaConfigDataModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadOllamaTemplate();

            var scriptObject = new ScriptObject();
            scriptObject[e.a(106401)] = BuildConfigDataScriptObject(config, config.Listen + e.a(57341) + config.Port);
            
            var context = new TemplateContext();
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _ollamaTemplate.RenderAsync(context);
            
            var configFile = new ConfigFile
            {
                FileName = e.a(8335),
                FilePath = Path.Combine(AppSettings.basePath, e.a(3420), serverName ?? string.Empty),
                FileContent = templateContent
            };

            return configFile;

        }
        
        // Render method
        public static async Task<ConfigFile> RenderServerAsync(string serverName, OllamaConfigDataModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadOllamaTemplate();

            var scriptObject = new ScriptObject();
            // Only the host differs from RenderAsync, so the two files share every other setting.
            scriptObject[e.a(106401)] = BuildConfigDataScriptObject(config, e.a(18013));
            
            var context = new TemplateContext();
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _ollamaTemplate.RenderAsync(context);
            
            var configFile = new ConfigFile
            {
                FileName = e.a(36632),
                FilePath = Path.Combine(AppSettings.basePath, e.a(3420), serverName ?? string.Empty),
                FileContent = templateContent
            };

            return configFile;
        }

        // Load Ollama template (called only once)
        private static void LoadOllamaTemplate()
        {
            // The field goes to the loader by reference with its lock, and the returned template
            // is assigned back to it.
            _ollamaTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _ollamaTemplate,
                _ollamaTemplateLock,
                e.a(65100)
            );
        }

        // Get Ollama Configuration Data
        private static ScriptObject BuildConfigDataScriptObject(OllamaConfigDataModel config, string host)
        {
            // Apart from the host, every value is copied from the model unchanged, with no
            // empty-string substitution, so null reference values reach the template as null.
            return new ScriptObject
            {
                // Basic Parameters
                [e.a(21003)] = config.Debug,

                // Performance Parameters
                [e.a(49182)] = config.FlashAttention,
                [e.a(46917)] = config.KvCacheType,
                [e.a(17164)] = config.GpuOverhead,

                // Network Parameters
                [e.a(2400)] = host,
                [e.a(45438)] = config.KeepAlive,

                // Model Loading Parameters
                [e.a(37143)] = config.LlmLibrary,
                [e.a(13346)] = config.LoadTimeout,
                [e.a(16908)] = config.MaxLoadedModels,
                [e.a(32239)] = config.MaxQueue,
                [e.a(20981)] = config.Models,

                // Other Parameters
                [e.a(16330)] = config.Nohistory,
                [e.a(50366)] = config.Noprune,
                [e.a(2417)] = config.NumParallel,
                [e.a(8667)] = config.Domain,
                [e.a(16333)] = config.Origins,
                [e.a(50367)] = config.SchedSpread,
                [e.a(16329)] = config.MultiuserCache,

                [e.a(30795)] = config.HttpProxy,
                [e.a(30796)] = config.HttpsProxy,
                [e.a(18034)] = config.NoProxy,
            };
        }
    }
}
