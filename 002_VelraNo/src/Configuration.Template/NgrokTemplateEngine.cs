/*
 * Renders an ngrok configuration file from an embedded Scriban template. RenderAsync makes sure
 * the shared static template is loaded, then exposes the auth token and a list of local and
 * external domain pairs from NgrokConfigModel under one top-level key. It renders the template and
 * returns a ConfigFile whose directory comes from PathConvertor.CreateAndGetFullPath.
 */
using Scriban;
using Scriban.Runtime;
using VelraNo;
using VelraNo.Services;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;
using System;
using System.Threading.Tasks;
using static VelraNo.t;

namespace VelraNo.Configuration.Template
{
    public class NgrokTemplateEngine
    {
        // Static Template Instance - load once and reuse
        private static readonly object _ngrokTemplateLock = new();
        /// <summary>
        /// Shared across calls and threads; it is assigned only through LoadNgrokTemplate.
        /// </summary>
        private static Scriban.Template _ngrokTemplate;

        // Render method
        public static async Task<ConfigFile> RenderAsync(NgrokConfigModel config)
        {
            // Lazy load template (only on first call, thread-safe)
            LoadNgrokTemplate();

            var scriptObject = new ScriptObject();
            scriptObject[e.a(106401)] = BuildConfigDataScriptObject(config);
            
            var context = new TemplateContext();
            context.PushGlobal(scriptObject);
            
            // Use RenderAsync instead of Render
            var templateContent = await _ngrokTemplate.RenderAsync(context);
            
            var configFile = new ConfigFile
            {
                FileName = e.a(70370),
                FilePath = PathConvertor.CreateAndGetFullPath(e.a(9388)),
                FileContent = templateContent
            };

            return configFile;
        }

        // Load Ngrok template (called only once)
        private static void LoadNgrokTemplate()
        {
            // The field goes to the loader by reference along with its lock, and the returned
            // template is written back to the same field.
            _ngrokTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(
                ref _ngrokTemplate,
                _ngrokTemplateLock,
                e.a(43027)
            );
        }

        // Get Ngrok Configuration Data
        private static ScriptObject BuildConfigDataScriptObject(NgrokConfigModel config)
        {
            var scriptObject = new ScriptObject();
            scriptObject[e.a(23160)] = config.AuthToken;

            // Build domain mapping array
            var domainArray = new ScriptArray();
            // Each domain entry becomes its own ScriptObject, so the template can loop over the
            // array. An empty list yields an empty array, and nothing here checks the list itself
            // for null.
            foreach (var domainInfo in config.NgrokDomainInfoList)
            {
                var domainObj = new ScriptObject();
                domainObj[e.a(16525)] = domainInfo.LocalDomain;
                // Only ExternalDomain is coalesced to empty; LocalDomain is passed as it is, so a
                // null there reaches the template.
                domainObj[e.a(44485)] = domainInfo.ExternalDomain ?? string.Empty;
                domainArray.Add(domainObj);
            }
            
            scriptObject[e.a(62264)] = domainArray;
            
            return scriptObject;
        }
    }
}
