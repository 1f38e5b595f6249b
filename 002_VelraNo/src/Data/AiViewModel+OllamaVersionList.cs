using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Data;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels;

public partial class AiViewModel : ViewModelBase
{
    /// <summary>
    /// The page was opened: refresh the installed state from Ollama, then show it.
    /// </summary>
    public async Task LoadData()
    {
        await this.RefreshService.RefreshAsync();

        this.LoadVersionList();
    }

    /// <summary>
    /// The model catalogue (ai_models) with each model's versions. Once the list is shown, only the installed state
    /// of its rows is read again, so that a running download keeps its row.
    /// </summary>
    public void LoadVersionList()
    {
        if (this.FilteredModelList is not null)
        {
            var rows = DatabaseHelper.GetAllAiModelEntities().Where(e => e.Id.HasValue).ToDictionary(e => e.Id!.Value);
            foreach (var version in this.FilteredModelList.SelectMany(m => m.ModelVersionList))
            {
                if (!version.IsDownloading && rows.TryGetValue(version.Id, out var row))
                {
                    version.Installed = row.Installed;
                }
            }

            return;
        }

        var models = OllamaModelData.ModelList;
        foreach (var model in models)
        {
            model.ModelVersionList = DatabaseHelper.GetAiModelVersionList(model.Platform, model.ModelName);
        }

        this.FilteredModelList = new ObservableCollection<OllamaModelModel>(models);
        this.SelectAiModel(this.FilteredModelList.FirstOrDefault());
    }
}
