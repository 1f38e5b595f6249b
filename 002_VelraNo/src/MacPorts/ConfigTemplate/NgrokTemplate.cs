/*
 * Builds an ngrok configuration file from an NgrokConfigModel. A fixed header with the current
 * local time and the auth token comes first. After it comes one block of lines for each entry in
 * NgrokDomainInfoList, in list order. The result is a ConfigFile whose path comes from
 * PathConvertor.CreateAndGetFullPath.
 */
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate
{
    public class NgrokTemplate
    {
        public static ConfigFile NgrokConfTemplate(string serverName, string majorVersion, NgrokConfigModel? model)
        {
            // A null model is replaced by a default NgrokConfigModel; the loop below then walks
            // that model's list.
            if (model == null)
                model = new NgrokConfigModel();

            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.NgrokTemplate.Template1);
            conf.AppendLine(Lang.NgrokTemplate.Template2);
            conf.AppendLine(Lang.NgrokTemplate.Template3);
            conf.AppendLine(Lang.NgrokTemplate.Template4 + DateTime.Now.ToLocalTime());
            conf.AppendLine(Lang.NgrokTemplate.Template5);
            conf.AppendLine(Lang.NgrokTemplate.Template6);
            conf.AppendLine(Lang.NgrokTemplate.Template7);
            conf.AppendLine($"{Lang.NgrokTemplate.Template8}{model.AuthToken}");
            conf.AppendLine(Lang.NgrokTemplate.Template9);
            // Each domain entry adds its own block, so an empty list leaves only the header and
            // auth lines.
            foreach (var item in model.NgrokDomainInfoList)
            {
                conf.AppendLine($"{Lang.NgrokTemplate.Template10}{item.LocalDomain}");
                // IsNullOrEmpty lets a whitespace-only ExternalDomain through, so such a value is
                // still written.
                if (!string.IsNullOrEmpty(item.ExternalDomain))
                {
                    conf.AppendLine($"{Lang.NgrokTemplate.Template11}{item.ExternalDomain}");
                }
                conf.AppendLine(Lang.NgrokTemplate.Template12);
                // LocalDomain is used three times in one block: on the first line, here between
                // Template13 and Template14, and on the last line.
                conf.AppendLine($"{Lang.NgrokTemplate.Template13}{item.LocalDomain}{Lang.NgrokTemplate.Template14}");
                conf.AppendLine(Lang.NgrokTemplate.Template15);
                conf.AppendLine(Lang.NgrokTemplate.Template16);
                conf.AppendLine(Lang.NgrokTemplate.Template17);
                conf.AppendLine(Lang.NgrokTemplate.Template18);
                conf.AppendLine(Lang.NgrokTemplate.Template19);
                conf.AppendLine(Lang.NgrokTemplate.Template22);
                conf.AppendLine($"{Lang.NgrokTemplate.Template20}{item.LocalDomain}");

            }
            // The path is resolved from Template23 when the file object is built.
            var configFile = new ConfigFile()
            {
                FileName = Lang.NgrokTemplate.Template21,
                FilePath = PathConvertor.CreateAndGetFullPath(Lang.NgrokTemplate.Template23),
                FileContent = conf.ToString()
            };
            return configFile;
        }
    }
}
