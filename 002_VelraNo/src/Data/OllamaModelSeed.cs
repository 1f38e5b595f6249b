using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNo.Data
{
    /// <summary>
    /// One line of the predefined AI model list (OllamaModelData): Ollama library name, description,
    /// parameter size and the model's page. The ai_models table keeps platform, name, tag and size.
    /// </summary>
    public sealed class OllamaModelSeed
    {
        //  模型所在平台：这些模型都从 Ollama 镜像库拉取。
        public const string Platform = "ollama";

        public string ModelName { get; }
        public string Description { get; }
        public string Parameter { get; }
        public string Url { get; }

        public OllamaModelSeed(string modelName, string description, string parameter, string url)
        {
            ModelName = modelName;
            Description = description;
            Parameter = parameter;
            Url = url;
        }

        /// <summary>
        /// Ollama tag of the parameter size: lower case ("1.5B" → "1.5b"); Ollama writes half a billion as "0.5b".
        /// </summary>
        public string Tag => Parameter.Equals("500M", StringComparison.OrdinalIgnoreCase) ? "0.5b" : Parameter.ToLowerInvariant();

        /// <summary>
        /// Rows for the ai_models table, one per name and tag (the table is unique on both).
        /// The size is not known until the registry's manifest is read, so it starts at 0 bytes.
        /// </summary>
        public static List<OllamaModelEntity> ToEntities(List<OllamaModelSeed> seeds)
        {
            return seeds
                .DistinctBy(s => (s.ModelName, s.Tag))
                .Select(s => new OllamaModelEntity(Platform, s.ModelName, s.Tag, "0"))
                .ToList();
        }
    }
}
