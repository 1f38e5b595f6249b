using System.Threading.Tasks;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// AI Gateway 渠道 Provider 视图模型。
    /// 对接后端 /channels：填 Base URL + API Key 即可添加一个服务商渠道，可全局/按 Key 设置配额。
    /// </summary>
    public partial class AiGatewayChannelsViewModel : ViewModelBase
    {
        /// <summary>
        /// 引导流 Step 2 → Step 3，业务成功后调用。具体产品判定集中在 host 层。
        /// </summary>
        private async Task AdvanceDestinationAfterSuccessAsync()
        {
            // Outside the destination apply step this does nothing.
            if (!IsDestinationApplyStep)
            {
                return;
            }

            // The pending flag is cleared before either command runs, and it stays cleared even
            // when neither command can execute.
            _destinationApplyPending = false;
            if (IsClientDestination && DestinationClientsViewModel is { } clients)
            {
                if (clients.ConfirmSetupClientCommand.CanExecute(null))
                {
                    await clients.ConfirmSetupClientCommand.ExecuteAsync(null);
                }

                // The client destination always stops here, so the project key save never runs for
                // it.
                return;
            }

            if (IsProjectDestination
                && DestinationProjectViewModel is { } project
                && project.SaveKeyCommand.CanExecute(null))
            {
                await project.SaveKeyCommand.ExecuteAsync(null);
            }
        }
    }
}
