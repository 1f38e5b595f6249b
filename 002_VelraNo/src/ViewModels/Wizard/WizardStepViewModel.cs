/*
 * Provides the base class for wizard steps, with the observable title, description, navigation
 * flags, loading flag and error text. It also defines virtual hooks for entering, leaving,
 * validating and resetting a step. RequestNext and RequestPrevious are plain settable delegates
 * that a step can invoke to move through the wizard. SendPing lets derived steps report progress
 * on a background task without waiting for the result or failing on it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.ApiClient;
using VelraNo.Utils;

namespace VelraNo.ViewModels.Wizard
{
    /// <summary>
    /// 向导步骤视图模型的抽象基类
    /// 定义了所有向导步骤的通用属性和行为
    /// </summary>
    public abstract partial class WizardStepViewModel : ObservableObject
    {
        /// <summary>
        /// 步骤标题
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string _title = string.Empty;
        
        /// <summary>
        /// 步骤描述
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string _description = string.Empty;
        
        /// <summary>
        /// 是否可以进入下一步
        /// </summary>
        [ObservableProperty]
        private bool _canGoNext = true;
        
        /// <summary>
        /// 是否可以返回上一步
        /// </summary>
        [ObservableProperty]
        private bool _canGoBack = true;
        
        /// <summary>
        /// 是否正在加载
        /// </summary>
        [ObservableProperty]
        private bool _isLoading = false;
        
        /// <summary>
        /// 错误消息
        /// </summary>
        [ObservableProperty]
        [NotNull]
        private string _errorMessage = string.Empty;
        
        /// <summary>
        /// 进入下一步的回调（由向导容器设置）
        /// </summary>
        public System.Action? RequestNext { get; set; }
        
        /// <summary>
        /// 返回上一步的回调（由向导容器设置）
        /// </summary>
        public System.Action? RequestPrevious { get; set; }
        
        /// <summary>
        /// 步骤进入时调用
        /// </summary>
        public virtual Task OnEnterAsync()
        {
            // The default does nothing. The completion step's override does its own work and then
            // returns this call.
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// 从当前步骤发起埋点（fire-and-forget）
        /// step 格式："Onboarding xxx step"
        /// </summary>
        protected static void SendPing(string step, string? detail = null)
        {
            // The discarded Task.Run lets callers return at once. Every exception inside is caught
            // and logged, so none goes unobserved.
            _ = Task.Run(async () =>
            {
                try
                {
                    var label = step;
                    if (!string.IsNullOrEmpty(detail))
                    {
                        // Line breaks become spaces and the detail is cut to 180 characters, which
                        // keeps the label on one line. For example, step "Onboarding Error" with
                        // detail "a\nb" gives "Onboarding Error - a b".
                        var cleaned = detail.Replace('\r', ' ').Replace('\n', ' ');
                        if (cleaned.Length > 180)
                        {
                            cleaned = cleaned.Substring(0, 180);
                        }
                        label = step + " - " + cleaned;
                    }
                    DebugLog.Log($"Sending GitHub Actions ping: {label}", nameof(WizardStepViewModel));
                    var response = await ApiRequestManager.Shared.PingAsync(label);
                    if (response.IsSuccess)
                    {
                        DebugLog.Log($"Ping sent successfully: {label}", nameof(WizardStepViewModel));
                    }
                    else
                    {
                        DebugLog.Log($"Ping request failed: {label} - {response.Message}", nameof(WizardStepViewModel));
                    }
                }
                catch (System.Exception ex)
                {
                    // This log uses the raw step rather than the built label.
                    DebugLog.Log($"Ping exception: {step} - {ex.Message}", nameof(WizardStepViewModel));
                }
            });
        }

        /// <summary>
        /// 步骤离开时调用
        /// </summary>
        public virtual Task OnLeaveAsync()
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// 验证当前步骤的数据是否有效
        /// </summary>
        public virtual Task<bool> ValidateAsync()
        {
            // By default any state is accepted.
            return Task.FromResult(true);
        }
        
        /// <summary>
        /// 重置步骤状态
        /// </summary>
        public virtual void Reset()
        {
            // Only error and loading state are cleared; title, description, navigation flags and
            // callbacks keep their values.
            ErrorMessage = string.Empty;
            IsLoading = false;
        }
    }
}
