/*
 * Holds one model record whose platform, name, parameter, size and Id are fixed at construction;
 * only Installed can change later.
 */
namespace VelraNo.Data
{
    public class OllamaModelEntity
    {
        public int? Id { get; }
        public string Platform { get; }
        public string ModelName { get; }
        public string ModelParameter { get; }
        public string ModelSize { get; }
        public bool Installed { get; set; }

        /// <summary>
        /// Installed defaults to false and Id to null when they are not passed.
        /// </summary>
        public OllamaModelEntity(string platform, string modelName, string modelParameter, string modelSize, bool installed = false, int? id = null)
        {
            Platform = platform;
            ModelName = modelName;
            ModelParameter = modelParameter;
            ModelSize = modelSize;
            Installed = installed;
            Id = id;
        }
    }
}
