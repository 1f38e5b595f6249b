/*
 * Runs the last onboarding step. On entry it builds a bulleted text of the packages held in the
 * shared WizardState. Its finish command records completion, opens the main window and asks the
 * wizard window to close. WizardState is assigned from outside, so OnEnterAsync and FinishAsync
 * read or update it only when it is non-null. Finishing follows a fixed order: two awaited pings,
 * database writes, a ServiceChangedMessage, main window creation on the UI thread, and last the
 * CloseWizardWindowMessage. Failures after the pings are not rethrown; they are reported through a
 * background ping and a ten-second on-screen message.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ApiClient;
using VelraNo.Helpers;
using VelraNo.Models.Wizard;
using VelraNo.ReferenceMessages;
using VelraNo.Utils;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace VelraNo.ViewModels.Wizard.Steps
{
    /// <summary>
    /// 完成步骤视图模型
    /// </summary>
    public partial class CompletionStepViewModel : WizardStepViewModel
    {
        /// <summary>
        /// 完成标题
        /// </summary>
        [ObservableProperty]
        private string _completionTitle = string.Empty;
        
        /// <summary>
        /// 完成消息
        /// </summary>
        [ObservableProperty]
        private string _completionMessage = string.Empty;
        
        /// <summary>
        /// 后续步骤说明
        /// </summary>
        [ObservableProperty]
        private string _nextSteps = string.Empty;
        
        /// <summary>
        /// 是否显示详细信息
        /// </summary>
        [ObservableProperty]
        private bool _showDetails = false;
        
        /// <summary>
        /// 安装的软件包信息
        /// </summary>
        [ObservableProperty]
        private string _installedPackages = string.Empty;
        
        /// <summary>
        /// 选择状态
        /// </summary>
        public WizardState? WizardState { get; set; }
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public CompletionStepViewModel()
        {
            // Each text falls back to a fixed English string when the translation lookup returns
            // null, except Description, which falls back to an empty string.
            Title = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionTitle) ?? "All Set!";
            Description = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionDescription) ?? "";
            // Back and next navigation is switched off on this last step, so leaving it goes
            // through the finish command instead.
            CanGoBack = false;
            CanGoNext = false;
            
            // 设置完成信息
            CompletionTitle = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionThankYou) ?? "Thank you for choosing VelraNo";
            // This uses the same translation key as Description, so both show the same text.
            CompletionMessage = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionDescription) ?? "";
            NextSteps = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionNextSteps) ?? "VelraNo is running in the system menu bar for quick access.";
        }
        
        /// <summary>
        /// InstalledPackages is rebuilt every time the step is entered, so a selection changed
        /// before re-entry shows up here.
        /// </summary>
        public override Task OnEnterAsync()
        {
            DebugLog.Log("Completion step entered", nameof(CompletionStepViewModel));
            
            // 显示安装的软件包
            if (WizardState != null && WizardState.SelectedPackages.Count > 0)
            {
                // For two packages the result is a header line, an empty line, then one line per
                // package such as "• Name 1.2.0", in SelectedPackages order.
                var sb = new StringBuilder();
                sb.AppendLine(LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionInstalledSoftware) ?? "Installed Software:");
                sb.AppendLine();
                
                foreach (var pkg in WizardState.SelectedPackages)
                {
                    sb.AppendLine($"• {pkg.DisplayName} {pkg.Version}");
                }
                
                InstalledPackages = sb.ToString();
                DebugLog.Log($"Displaying {WizardState.SelectedPackages.Count} installed packages", nameof(CompletionStepViewModel));
            }
            else
            {
                // This text is used both when no state was assigned and when the selection is
                // empty.
                InstalledPackages = LanguageManager.GetTranslatedText(Constants.Translations.Onboarding.CompletionAllServicesRunning) ?? "All selected services are now running.";
            }
            
            return base.OnEnterAsync();
        }
        
        /// <summary>
        /// 切换详细信息显示
        /// </summary>
        [RelayCommand]
        private void ToggleDetails()
        {
            // This only flips the flag; the view decides what showing details means.
            ShowDetails = !ShowDetails;
            DebugLog.Log($"Toggle details: {ShowDetails}", nameof(CompletionStepViewModel));
        }
        
        /// <summary>
        /// 完成向导并启动应用
        /// </summary>
        [RelayCommand]
        private async Task FinishAsync()
        {
            DebugLog.Log("Finishing wizard...", nameof(CompletionStepViewModel));
            // This outer try catches failures from the database writes, messaging and window
            // creation. Ping errors never reach it because each ping has its own catch.
            try
            {
                // 发送安装完成埋点（忽略错误）
                DebugLog.Log("Sending installation success ping...", nameof(CompletionStepViewModel));
                try
                {
                    // The ping is awaited, so finishing waits for the request to return or fail
                    // before anything is written. A failed or throwing ping is only logged.
                    var response = await ApiRequestManager.Shared.PingAsync("OnBoarding Success");
                    if (response.IsSuccess)
                    {
                        DebugLog.Log("Installation success ping sent successfully", nameof(CompletionStepViewModel));
                    }
                    else
                    {
                        DebugLog.Log($"Installation success ping failed: {response.Message}", nameof(CompletionStepViewModel));
                    }
                }
                catch (Exception pingEx)
                {
                    DebugLog.Log($"Installation success ping exception: {pingEx.Message}", nameof(CompletionStepViewModel));
                }

                // 发送 GitHub Actions 埋点
                DebugLog.Log("Sending GitHub Actions ping...", nameof(CompletionStepViewModel));
                try
                {
                    // A second ping with a different label is handled the same way as the first.
                    var response = await ApiRequestManager.Shared.PingAsync("Onboarding Success step");
                    if (response.IsSuccess)
                    {
                        DebugLog.Log("GitHub Actions ping sent successfully", nameof(CompletionStepViewModel));
                    }
                    else
                    {
                        DebugLog.Log($"GitHub Actions ping failed: {response.Message}", nameof(CompletionStepViewModel));
                    }
                }
                catch (Exception pingEx)
                {
                    DebugLog.Log($"GitHub Actions ping exception: {pingEx.Message}", nameof(CompletionStepViewModel));
                }

                // The initialized flag is written whether or not WizardState is set.
                DatabaseHelper.MarkVelraNoInitialized();
                DebugLog.Log("VelraNo initialized flag marked in database", nameof(CompletionStepViewModel));
                
                if (WizardState != null)
                {
                    WizardState.IsCompleted = true;
                    // CompletedAt uses local time. LastUpdate below stores local time as text in
                    // 24-hour year-month-day hour:minute:second form.
                    WizardState.CompletedAt = DateTime.Now;
                    // The selected role key is stored under the UserRole metadata key.
                    DatabaseHelper.SetAppMetadataByKey(Constants.BannerMetadataKeys.UserRole, WizardState.SelectedRoleKey);
                    DatabaseHelper.SetAppMetadataByKey(Constants.BannerMetadataKeys.LastUpdate, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                }
                
                // This is sent before the main window exists. The sender is wrapped in a
                // WeakReference so the message does not keep this view model alive.
                WeakReferenceMessenger.Default.Send(new ServiceChangedMessage() { Sender = new WeakReference(this) });
                DebugLog.Log("ServiceChangedMessage sent", nameof(CompletionStepViewModel));
                
                // Ensure MainWindow is created on UI thread to avoid threading errors.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // A new MainWindowViewModel is created here rather than an existing one being
                    // reused.
                    var mainWindow = new Views.MainWindowView()
                    {
                        DataContext = new MainWindowViewModel()
                    };
                    mainWindow.Show();
                    DebugLog.Log("MainWindow started successfully", nameof(CompletionStepViewModel));
                });

                // This is sent last, after the main window has been shown. If any earlier step
                // throws, this message is never sent and the wizard window stays open showing the
                // error.
                WeakReferenceMessenger.Default.Send(new CloseWizardWindowMessage() { Sender = new WeakReference(this) });
                DebugLog.Log("CloseWizardWindowMessage sent", nameof(CompletionStepViewModel));
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to finish wizard: {ex}", nameof(CompletionStepViewModel));
                // 告知 GitHub Actions 此步骤失败
                SendPing("Onboarding Error", ex.Message);

                // SendPing above returns at once, so the error ping runs in the background while
                // this message is awaited for its ten-second display.
                await GlobalMessageService.ShowAsync(
                    $"Failed to start main application: {ex.Message}",
                    TimeSpan.FromSeconds(10));
            }
        }
        
        /// <summary>
        /// 验证方法
        /// </summary>
        public override Task<bool> ValidateAsync()
        {
            // The step has no input to check, so it always reports valid.
            return Task.FromResult(true);
        }
    }
}
