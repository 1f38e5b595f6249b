/*
 * Renders the cloudflared tunnel configuration from an embedded Scriban template into a ConfigFile
 * object. RenderAsync loads the template into a static field guarded by a shared lock, flattens
 * the model through PrepareTemplateData, exposes the result to the template as the global variable
 * config, and wraps the rendered text with the name config.yaml and a folder built from etc and
 * cloudflared.
 */
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;
using Scriban;
using Scriban.Runtime;

namespace VelraNo.Configuration.Template;

public class CloudflareTemplateEngine
{
    private static readonly object _cloudflareTemplateLock = new();
    private static Scriban.Template _cloudflareTemplate;
    
    public static async Task<ConfigFile> RenderAsync(CloudflaredConfigModel config)
    {
        // The static field and its lock are shared by every call, so both are passed to the loader
        // and its result is written back to the same field before rendering.
        _cloudflareTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(ref _cloudflareTemplate, _cloudflareTemplateLock, "cloudflare.yaml.scriban");

        var templateData = new ScriptObject();
        templateData["config"] = PrepareTemplateData(config);

        var context = new TemplateContext();
        context.PushGlobal(templateData);
        
        var content = await _cloudflareTemplate.RenderAsync(context);

        var configFile = new ConfigFile()
        {
            FileName = "config.yaml",
            FilePath = PathConvertor.CreateAndGetFullPath(new[] { "etc", "cloudflared" }),
            FileContent = content
        };

        return configFile;
    }
    
    private static ScriptObject PrepareTemplateData(CloudflaredConfigModel config)
    {
        var scriptObject = new ScriptObject();
        
        scriptObject["TunnelId"] = config.TunnelId;
        scriptObject["PrimaryDomain"] = config.PrimaryDomain;
        
        var domainListArray = new ScriptArray();
        // Each tunnel domain becomes its own ScriptObject, kept in model order, so a template loop
        // over config.CloudflaredTunnelDomainList sees four fields per entry; an empty list yields
        // an empty array.
        foreach (var domain in config.CloudflaredTunnelDomainList)
        {
            var domainObj = new ScriptObject
            {
                ["SubDomain"] = domain.SubDomain,
                ["LocalProtocol"] = domain.LocalProtocol,
                ["LocalPort"] = domain.LocalPort,
                ["LocalDomain"] = domain.LocalDomain,
            };
            domainListArray.Add(domainObj);
        }
        scriptObject["CloudflaredTunnelDomainList"] = domainListArray;

        return scriptObject;
    }
}
