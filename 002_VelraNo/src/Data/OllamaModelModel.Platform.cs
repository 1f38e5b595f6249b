using System.Collections.ObjectModel;

namespace VelraNo.Models;

public partial class OllamaModelModel
{
    //  模型所在平台（ai_models.platform），与模型名称一起查询版本列表。
    public string Platform { get; }

    /// <summary>
    /// One model of the ai_models table (distinct platform and name); its versions are read by
    /// <c>DatabaseHelper.GetAiModelVersionList(Platform, ModelName)</c>.
    /// </summary>
    public OllamaModelModel(string platform, string modelName)
    {
        Platform = platform;
        ModelName = modelName;
        ModelVersionList = new ObservableCollection<OllamaModelVersionModel>();
    }
}
