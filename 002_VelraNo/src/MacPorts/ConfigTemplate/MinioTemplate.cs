/*
 * Renders a MinIO configuration file from a MinioConfigModel into a ConfigFile. It writes a header
 * with the current local time, then the root credentials, then the optional TLS paths, data path,
 * listen address with API port, console port and one config-folder path. The content is built in
 * memory, and the target path comes from PathConvertor.
 */
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate
{
    public class MinioTemplate
    {
        public static ConfigFile MinioConfTemplate(string serverName, string majorVersion, MinioConfigModel? model)
        {
            // A null model becomes a default MinioConfigModel, so every property below reads that
            // model's defaults.
            if (model == null)
                model = new MinioConfigModel();

            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.MinioTemplate.Template1);
            conf.AppendLine(Lang.MinioTemplate.Template2);
            conf.AppendLine(Lang.MinioTemplate.Template3);
            conf.AppendLine(Lang.MinioTemplate.Template4 + DateTime.Now.ToLocalTime());
            conf.AppendLine(Lang.MinioTemplate.Template5);
            conf.AppendLine(Lang.MinioTemplate.Template6);
            // User and password are written as they are; a null property gives an empty value
            // after the prefix.
            conf.AppendLine($"{Lang.MinioTemplate.Template7}{model.RootUser}");
            conf.AppendLine($"{Lang.MinioTemplate.Template8}{model.RootPassword}");
            conf.AppendLine(Lang.MinioTemplate.Template9);
            conf.AppendLine(Lang.MinioTemplate.Template5);
            // The certificate and key lines appear only when TLS is on, and EnableTls is always
            // true when it is passed to the path methods here.
            if (model.EnableTls)
            {
                conf.AppendLine($"{Lang.MinioTemplate.Template10}{model.TlsCertPath(model.EnableTls)}");
                conf.AppendLine($"{Lang.MinioTemplate.Template11}{model.TlsKeyPath(model.EnableTls)}");
            }
            conf.AppendLine($"{Lang.MinioTemplate.Template12}{model.DataPath}");
            conf.AppendLine($"{Lang.MinioTemplate.Template13}{model.Listen}:{model.ApiPort}");
            conf.AppendLine($"{Lang.MinioTemplate.Template14}{model.ConsolePort}");
            // This path is resolved through PathConvertor.CreateAndGetFullPathForConfig when the
            // content is built, not when the file is saved.
            conf.AppendLine($"{Lang.MinioTemplate.Template15}{PathConvertor.CreateAndGetFullPathForConfig(Lang.MinioTemplate.Template17)}");
            conf.AppendLine(Lang.MinioTemplate.Template5);

            var configFile = new ConfigFile()
            {
                FileName = Lang.MinioTemplate.Template16,
                FilePath = PathConvertor.GetFullPath(Lang.MinioTemplate.Template18),
                FileContent = conf.ToString()
            };
            return configFile;
        }
    }
}
