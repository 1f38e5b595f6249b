/*
 * Builds the frpc.ini client configuration by rendering an embedded Scriban template with data
 * merged from the FRP model and the stored websites and certificates. RenderAsync follows the same
 * steps as the cloudflared renderer: it loads the template into a static field under a lock,
 * pushes the prepared data as the global config, renders, and wraps the text with a file name and
 * folder. PrepareTemplateData keeps only proxy entries whose local domain matches a stored website
 * name and whose certificate name matches a stored certificate's common name.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using Scriban;
using Scriban.Runtime;

namespace VelraNo.Configuration.Template;

public class FrpTemplateEngine
{
    private static readonly object _frpTemplateLock = new();
    private static Scriban.Template _frpTemplate;
    
    public static async Task<ConfigFile> RenderAsync(FrpConfigModel config)
    {
        _frpTemplate = ScribanTemplateLoader.LoadEmbeddedTemplate(ref _frpTemplate, _frpTemplateLock, "frp.ini.scriban");
        
        var templateData = new ScriptObject();
        templateData["config"] = PrepareTemplateData(config);

        var context = new TemplateContext();
        context.PushGlobal(templateData);
        
        var content = await _frpTemplate.RenderAsync(context);

        var configFile = new ConfigFile()
        {
            FileName = "frpc.ini",
            FilePath = PathConvertor.CreateAndGetFullPath(new[] { "etc", "frp" }),
            FileContent = content
        };

        return configFile;
    }
    
    private static ScriptObject PrepareTemplateData(FrpConfigModel config)
    {
        var scriptObject = new ScriptObject();

        scriptObject["ServerAddress"] = config.ServerAddress;
        scriptObject["ServerPort"] = config.ServerPort;
        scriptObject["AuthToken"] = config.AuthToken;
        
        // Websites and certificates are read once per render, and every proxy entry below is
        // matched against these two lists.
        var websites = new ObservableCollection<WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());
        var certificates = new ObservableCollection<SslModel>(DatabaseHelper.GetAllCertificates());
        
        var proxyList = new ScriptArray();
        foreach (var frpDomainInfo in config.FrpDomainInfoList)
        {
            // Example: an ExternalDomain of "a.example.com, b.example.com" becomes the JSON text
            // ["a.example.com","b.example.com"], which the template receives as a ready-made
            // string.
            var domains = frpDomainInfo.ExternalDomain.Split(',').Select(x => x.Trim()).ToArray();
            var externalDomainsStr = JsonSerializer.Serialize(domains);

            var website = websites.Where(x => x.Name == frpDomainInfo.LocalDomain).FirstOrDefault();
            if (website == null)
            {
                continue;
            }
            
            // Only the first comma-separated website domain is used, both as the remote host and
            // as the SNI name; the port follows the HTTPS flag, so an HTTPS site on port 8443
            // gives host:8443.
            var domain = website.Domains.Split(',')[0];
            var port = website.HttpPort;

            if (website.IsHttps)
            {
                port = website.HttpsPort;
            }
            
            var cert = certificates.Where(x => x.CommonName == frpDomainInfo.CertFile).FirstOrDefault();

            if (website is not null && cert is not null)
            {
                // Certificate paths have the localhost certificate folder replaced by a folder
                // derived from the application base path, with its logs segment swapped for certs
                // and certs appended.
                var domainObj = new ScriptObject
                {
                    ["LocalDomain"] = frpDomainInfo.LocalDomain,
                    ["LocalProtocol"] = website.IsHttps ? TypeConst.HTTPS : TypeConst.HTTP,
                    ["ExternalDomains"] = externalDomainsStr,
                    ["RemoteProtocol"] = website.IsHttps ? ProtocolConst.HTTPS : ProtocolConst.HTTP,
                    ["RemoteDomain"] = domain + ":" + port,
                    ["RemoteDomainSni"] = domain,
                    ["CertFile"] = cert.CertFile.Replace(CertificateConst.LOCALHOST_CERT_FOLDER, AppSettings.basePath.Replace(StringConst.LOGS, "certs") + "certs"),
                    ["CertKeyFile"] = cert.CertKeyFile.Replace(CertificateConst.LOCALHOST_CERT_FOLDER, AppSettings.basePath.Replace(StringConst.LOGS, "certs") + "certs"),
                };

                proxyList.Add(domainObj);
            }
        }
        scriptObject["ProxyList"] = proxyList;

        return scriptObject;
    }
}
