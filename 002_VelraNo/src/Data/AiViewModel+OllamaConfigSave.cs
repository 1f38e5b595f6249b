using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using VelraNo.ConfigHelper;
using VelraNo.ModelInterfaces;

namespace VelraNo.ViewModels;

//  Ollama 设置页的按钮：启动/停止由配置框架按服务名 "Ollama" 完成，保存后重新生成 etc/ollama 下的配置文件。
public partial class AiViewModel : IEditConfigViewModel
{
    public bool CanDelete => false;
    public bool CanAdd => false;
    public bool CanStart => true;
    public bool CanStop => true;
    public bool CanRefresh => false;
    public bool CanReset => false;
    public bool CanSave => true;

    //  配置框架的 OnSavedCommand 是 RelayCommand（同步）：在后台写文件。
    [RelayCommand]
    private void ConfigSaved()
    {
        Task.Run(() => ConfHelper.OllamaConfGenerate(Constants.OLLAMA, null, this.OllamaConfig));
    }
}
