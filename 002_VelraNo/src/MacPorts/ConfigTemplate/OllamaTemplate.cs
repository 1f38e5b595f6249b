/*
 * Renders Ollama settings as key-value lines, one line per OllamaConfigDataModel property, into a
 * ConfigFile. Both methods use the same header and the same property lines and store the file at
 * the same path. The only differences are the host line and the FileName. OllamaConfTemplate takes
 * the host from the model's Listen and Port. OllamaServerConfTemplate writes a fixed host. A null
 * model is replaced by a default OllamaConfigDataModel. Nothing is written to disk, and neither
 * method reads majorVersion.
 */
using System.Text;
using VelraNo.Models;
using VelraNo.ConfigHelper;
using VelraNo.Utils;
using VelraNo.Services;

namespace VelraNo.ConfigTemplate
{
    public class OllamaTemplate
    {
        /// <summary>
        /// The model parameter is optional, so callers may pass only the server name and version
        /// and get the defaults.
        /// </summary>
        public static ConfigFile OllamaConfTemplate(string serverName, string majorVersion, OllamaConfigDataModel? model = null)
        {
            // After this check the model is non-null, which is why the next line can use the
            // null-forgiving model! safely under the compiler's flow analysis.
            if (model == null)
            {
                model = new OllamaConfigDataModel();
            }
            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.Ollama.Template24);
            // Each value uses its default string form: bools appear as True or False, and null
            // properties leave an empty value after the prefix.
            conf.AppendLine($"{Lang.Ollama.Template1}{model!.Debug}");
            conf.AppendLine($"{Lang.Ollama.Template2}{model.FlashAttention}");
            conf.AppendLine($"{Lang.Ollama.Template3}{model.KvCacheType}");
            conf.AppendLine($"{Lang.Ollama.Template4}{model.GpuOverhead}");
            // The host line joins Listen and Port with Template6 between them, so changing either
            // model field changes this one line.
            conf.AppendLine($"{Lang.Ollama.Template7}{model.Listen}{Lang.Ollama.Template6}{model.Port}");
            conf.AppendLine($"{Lang.Ollama.Template8}{model.KeepAlive}");
            conf.AppendLine($"{Lang.Ollama.Template9}{model.LlmLibrary}");
            conf.AppendLine($"{Lang.Ollama.Template10}{model.LoadTimeout}");
            conf.AppendLine($"{Lang.Ollama.Template11}{model.MaxLoadedModels}");
            conf.AppendLine($"{Lang.Ollama.Template12}{model.MaxQueue}");
            conf.AppendLine($"{Lang.Ollama.Template13}{model.Models}");
            conf.AppendLine($"{Lang.Ollama.Template14}{model.Nohistory}");
            conf.AppendLine($"{Lang.Ollama.Template15}{model.Noprune}");
            conf.AppendLine($"{Lang.Ollama.Template16}{model.NumParallel}");
            conf.AppendLine($"{Lang.Ollama.Template17}{model.Domain}");
            conf.AppendLine($"{Lang.Ollama.Template18}{model.Origins}");
            conf.AppendLine($"{Lang.Ollama.Template19}{model.SchedSpread}");
            conf.AppendLine($"{Lang.Ollama.Template20}{model.MultiuserCache}");
            conf.AppendLine($"{Lang.Ollama.Template21}{model.HttpProxy}");
            conf.AppendLine($"{Lang.Ollama.Template22}{model.HttpsProxy}");
            conf.AppendLine($"{Lang.Ollama.Template23}{model.NoProxy}");
            // The content ends with Template5, the same string used below as the fallback folder
            // name.
            conf.AppendLine(Lang.Ollama.Template5);
            // This variant takes its FileName from the window-title text, not from the server-name
            // text the server variant uses.
            var configFile = new ConfigFile()
            {
                FileName = Lang.AppWindowTitles.Ollama + Lang.ConfWindow.ConfigFile,
                FilePath = Path.Combine(AppSettings.basePath, Lang.ServerNames.Ollama, serverName??Lang.Ollama.Template5),
                FileContent = conf.ToString()
            };
            return configFile;
        }

        /// <summary>
        /// Server variant, identical to OllamaConfTemplate apart from the host line and FileName;
        /// the two produce the same FilePath, so a caller storing both at their FilePath would
        /// overwrite one with the other if the FileNames matched.
        /// </summary>
        public static ConfigFile OllamaServerConfTemplate(string serverName, string majorVersion, OllamaConfigDataModel? model = null)
        {
            if (model == null)
            {
                model = new OllamaConfigDataModel();
            }
            StringBuilder conf = new StringBuilder();
            conf.AppendLine(Lang.Ollama.Template24);
            conf.AppendLine($"{Lang.Ollama.Template1}{model!.Debug}");
            conf.AppendLine($"{Lang.Ollama.Template2}{model.FlashAttention}");
            conf.AppendLine($"{Lang.Ollama.Template3}{model.KvCacheType}");
            conf.AppendLine($"{Lang.Ollama.Template4}{model.GpuOverhead}");
            // This host line is a fixed literal, so the model's Listen and Port have no effect on
            // this variant.
            conf.AppendLine("OLLAMA_HOST=ollama_llm:7799");
            conf.AppendLine($"{Lang.Ollama.Template8}{model.KeepAlive}");
            conf.AppendLine($"{Lang.Ollama.Template9}{model.LlmLibrary}");
            conf.AppendLine($"{Lang.Ollama.Template10}{model.LoadTimeout}");
            conf.AppendLine($"{Lang.Ollama.Template11}{model.MaxLoadedModels}");
            conf.AppendLine($"{Lang.Ollama.Template12}{model.MaxQueue}");
            conf.AppendLine($"{Lang.Ollama.Template13}{model.Models}");
            conf.AppendLine($"{Lang.Ollama.Template14}{model.Nohistory}");
            conf.AppendLine($"{Lang.Ollama.Template15}{model.Noprune}");
            conf.AppendLine($"{Lang.Ollama.Template16}{model.NumParallel}");
            conf.AppendLine($"{Lang.Ollama.Template17}{model.Domain}");
            conf.AppendLine($"{Lang.Ollama.Template18}{model.Origins}");
            conf.AppendLine($"{Lang.Ollama.Template19}{model.SchedSpread}");
            conf.AppendLine($"{Lang.Ollama.Template20}{model.MultiuserCache}");
            conf.AppendLine($"{Lang.Ollama.Template21}{model.HttpProxy}");
            conf.AppendLine($"{Lang.Ollama.Template22}{model.HttpsProxy}");
            conf.AppendLine($"{Lang.Ollama.Template23}{model.NoProxy}");
            conf.AppendLine(Lang.Ollama.Template5);
            var configFile = new ConfigFile()
            {
                FileName = Lang.ServerNames.Ollama + Lang.ConfWindow.ConfigFile,
                FilePath = Path.Combine(AppSettings.basePath, Lang.ServerNames.Ollama, serverName??Lang.Ollama.Template5),
                FileContent = conf.ToString()
            };
            return configFile;
        }
    }
}
