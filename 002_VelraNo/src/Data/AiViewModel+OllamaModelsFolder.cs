using VelraNo.Models;

namespace VelraNo.ViewModels;

public partial class AiViewModel : ViewModelBase
{
    /// <summary>
    /// Folder of the Ollama models (blobs/ and the saved manifests): the Models setting of the Ollama configuration.
    /// </summary>
    public static string GetOllamaModesFolder()
    {
        return (OllamaConfigDataModel.ReadSettings() ?? new OllamaConfigDataModel()).Models;
    }
}
