/*
 * Builds the npm and Yarn configuration files for a Node.js server as in-memory ConfigFile
 * objects; nothing is written to disk here. Each method follows the same steps: it substitutes a
 * default model when none is given, writes a header with the current local time, then a registry
 * line and a cache-path line, then fixed trailing lines. A blank or whitespace-only registry URL
 * or cache path falls back to a default line or a path under AppSettings.basePath. The two methods
 * share no state, so they can be called in any order.
 */
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate
{
    public class NodejsTemplate
    {
        /// <summary>
        /// Returns the npmrc-style file for the given server name and major version, with the
        /// content fully rendered as a string.
        /// </summary>
        public static ConfigFile NpmrcTemplate(string serverName, string majorVersion, NodejsConfigModel? configModel)
        {
            // A null model is replaced by a fresh NodejsConfigModel, so the property reads below
            // never see a null model and get its default values instead.
            if (configModel == null)
            {
                configModel = new NodejsConfigModel();
            }
            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.NodejsTemplate.Template1);
            conf.AppendLine(Lang.NodejsTemplate.Template2);
            conf.AppendLine(Lang.NodejsTemplate.Template3);
            // Because the header carries the time of the call, two calls with the same inputs give
            // different FileContent.
            conf.AppendLine(Lang.NodejsTemplate.Template4 + DateTime.Now.ToLocalTime());
            conf.AppendLine();

            //https://docs.npmjs.com/cli/v10/configuring-npm/npmrc/?v=true#registry
            if (!string.IsNullOrWhiteSpace(configModel.NpmRegistryUrl))
            {
                // IsNullOrWhiteSpace sends "" and "   " to the Template6 line instead of writing
                // an empty registry value.
                conf.AppendLine($"{Lang.NodejsTemplate.Template5}{configModel.NpmRegistryUrl}");
            }
            else
            {
                conf.AppendLine(Lang.NodejsTemplate.Template6);
            }

            //https://docs.npmjs.com/cli/v10/configuring-npm/npmrc/?v=true#cache
            if (!string.IsNullOrWhiteSpace(configModel.NpmCachesPath))
            {

                // Every occurrence of Template7 in the user path is replaced with Template8; the
                // default path below gets the same replacement, so both branches write paths in
                // one form.
                var cachePath = configModel.NpmCachesPath.Replace(Lang.NodejsTemplate.Template7, Lang.NodejsTemplate.Template8);
                conf.AppendLine($"{Lang.NodejsTemplate.Template9}{cachePath}");
            }
            else
            {
                // The default cache folder is built from basePath, Template10, Template30 and the
                // major version, so each major version gets its own cache folder.
                var cachePath = PathConvertor.GetFullPath(AppSettings.basePath, Lang.NodejsTemplate.Template10, Lang.NodejsTemplate.Template30, majorVersion).Replace(Lang.NodejsTemplate.Template7, Lang.NodejsTemplate.Template8);
                conf.AppendLine($"{Lang.NodejsTemplate.Template9}{cachePath}");
            }
            conf.AppendLine();
            conf.AppendLine(Lang.NodejsTemplate.Template11);
            conf.AppendLine(Lang.NodejsTemplate.Template12);
            conf.AppendLine(Lang.NodejsTemplate.Template13);
            conf.AppendLine(Lang.NodejsTemplate.Template14);
            conf.AppendLine(Lang.NodejsTemplate.Template15);
            // With serverName "node" and majorVersion "20", FilePath is
            // basePath/Template17/node/20/Template31/Template30.
            var configFile = new ConfigFile()
            {
                FileName = Lang.NodejsTemplate.Template16,
                FilePath = Path.Combine(AppSettings.basePath, Lang.NodejsTemplate.Template17, serverName, majorVersion, Lang.NodejsTemplate.Template31, Lang.NodejsTemplate.Template30),
                FileContent = conf.ToString()
            };
            return configFile;
        }

        /// <summary>
        /// Yarn counterpart of NpmrcTemplate, with the same null, blank-value and separator rules.
        /// </summary>
        public static ConfigFile YarnrcTemplate(string serverName, string majorVersion, NodejsConfigModel? configModel)
        {
            if (configModel == null)
            {
                configModel = new NodejsConfigModel();
            }
            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.NodejsTemplate.Template18);
            conf.AppendLine(Lang.NodejsTemplate.Template29);
            conf.AppendLine(Lang.NodejsTemplate.Template19);
            conf.AppendLine(Lang.NodejsTemplate.Template20 + DateTime.Now.ToLocalTime());
            conf.AppendLine();
            if (!string.IsNullOrWhiteSpace(configModel.YarnRegistryUrl))
            {
                // The registry value sits between Template21 and the Template22 suffix, the same
                // wrapping the cache line uses.
                conf.AppendLine($"{Lang.NodejsTemplate.Template21}{configModel.YarnRegistryUrl}{Lang.NodejsTemplate.Template22}");
            }
            else
            {
                conf.AppendLine(Lang.NodejsTemplate.Template23);
            }
            //yarn config set cache-folder /path/to/caches
            if (!string.IsNullOrWhiteSpace(configModel.YarnCachesPath))
            {
                var cachePath = configModel.YarnCachesPath.Replace(Lang.NodejsTemplate.Template7, Lang.NodejsTemplate.Template8);
                conf.AppendLine($"{Lang.NodejsTemplate.Template24}{cachePath}{Lang.NodejsTemplate.Template22}");
            }
            else
            {
                // Unlike npm, the default Yarn cache path uses Template25 as its third segment.
                var cachePath = PathConvertor.GetFullPath(AppSettings.basePath, Lang.NodejsTemplate.Template10, Lang.NodejsTemplate.Template25, majorVersion).Replace(Lang.NodejsTemplate.Template7, Lang.NodejsTemplate.Template8);
                conf.AppendLine($"{Lang.NodejsTemplate.Template24}{cachePath}{Lang.NodejsTemplate.Template22}");
            }
            conf.AppendLine();
            conf.AppendLine(Lang.NodejsTemplate.Template26);
            conf.AppendLine(Lang.NodejsTemplate.Template27);
            // The Yarn file sits directly in the server/version folder, two segments above where
            // the npm file is placed.
            var configFile = new ConfigFile()
            {
                FileName = Lang.NodejsTemplate.Template28,
                FilePath = Path.Combine(AppSettings.basePath, Lang.NodejsTemplate.Template17, serverName, majorVersion),
                FileContent = conf.ToString()
            };
            return configFile;
        }

    }
}
