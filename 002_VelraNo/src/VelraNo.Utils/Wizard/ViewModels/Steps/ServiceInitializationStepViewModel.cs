/*
 * Runs a fixed, three-stage setup when the wizard enters this step: generating root certificates,
 * creating a demo website, then starting every enabled service. Each stage is a ServiceInitTask
 * that is added to the shared Progress object and run through ExecuteTask, which updates its
 * status and the overall percentage. Any failure stops the sequence and is turned into HasError
 * and ErrorMessage. Next becomes usable after a full success; after a failure, Retry reruns the
 * sequence. Skip is offered only when the service-start stage alone failed, and it accepts the
 * step anyway.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using VelraNo.ApiClient;
using VelraNo.Models;
using VelraNo.Models.Wizard;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.ViewModels.Wizard.Steps
{
    public partial class ServiceInitializationStepViewModel : WizardStepViewModel
    {
        /// <summary>
        /// Raising change notifications here makes the Next, Retry and Skip commands re-check their
        /// CanExecute methods whenever a run starts or ends.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand), nameof(RetryCommand), nameof(SkipCommand))]
        private bool _isInitializing;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        private bool _isCompleted;

        /// <summary>
        /// CanSkip depends on this flag, so its binding is refreshed too.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(RetryCommand), nameof(SkipCommand))]
        [NotifyPropertyChangedFor(nameof(CanSkip))]
        private bool _hasError;

        /// <summary>
        /// Set only when the service-start stage throws, so CanSkip stays false when an earlier
        /// stage fails.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanSkip))]
        private bool _onlyServiceStartFailed;

        public bool CanSkip => HasError && OnlyServiceStartFailed;
        /// <summary>
        /// This is computed from the collection count and has no notification of its own, so every
        /// Add below raises it by hand.
        /// </summary>
        public bool ShowInitTasks => Progress.InitTasks.Count > 0;


        /// <summary>
        /// Shared by StartInitializationAsync and ExecuteTask: TotalTasks, CompletedTasks,
        /// OverallProgress, CurrentTask and the InitTasks list are all written during a run.
        /// </summary>
        [ObservableProperty]
        private ServiceInitProgress _progress = new ServiceInitProgress();

        private WizardState? _wizardState;

        /// <summary>
        /// A plain field-backed property; setting it raises no change notification.
        /// </summary>
        public WizardState? WizardState
        {
            get => _wizardState;
            set => _wizardState = value;
        }

        // 添加取消令牌源
        private System.Threading.CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// CanGoNext stays false until a run succeeds or Skip is used.
        /// </summary>
        public ServiceInitializationStepViewModel()
        {
            Title = LanguageManager.GetTranslatedText("Service Initialization") ?? "Service Initialization";
            Description = LanguageManager.GetTranslatedText( "Initializing essential services and configurations...") ?? "Initializing essential services and configurations...";
            CanGoBack = false;
            CanGoNext = false; // 初始状态禁用下一步按钮，直到初始化完成
        }

        /// <summary>
        /// Awaits the whole initialization, so entering the step again reruns every stage from the
        /// beginning.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            DebugLog.Log("ServiceInitializationStep::OnEnterAsync --: Entering service initialization step");
            await StartInitializationAsync();
        }

        /// <summary>
        /// Task failures are caught here and recorded in HasError, ErrorMessage and
        /// Progress.CurrentTask, so they never reach the wizard. OnlyServiceStartFailed is not
        /// cleared here; Retry clears it before calling this method.
        /// </summary>
        private async Task StartInitializationAsync()
        {
            IsInitializing = true;
            IsCompleted = false;
            HasError = false;

            // 创建新的取消令牌源
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();

            try
            {
                DebugLog.Log("ServiceInitializationStep::StartInitializationAsync --: Starting service initialization");

                // 初始化进度
                Progress.TotalTasks = 3;
                // TotalTasks is fixed at 3 to match the three stages below. It is the divisor used
                // in ExecuteTask.
                Progress.CompletedTasks = 0;
                Progress.CurrentTask = LanguageManager.GetTranslatedText("Starting initialization...") ?? "Starting initialization...";
                // The task list is rebuilt on every run, so a retry does not show leftover
                // entries.
                Progress.InitTasks.Clear();

                // 添加根证书生成任务
                var rootCertTask = new ServiceInitTask
                {
                    Name = "root-certificate",
                    DisplayName = LanguageManager.GetTranslatedText("Generate Root Certificates") ?? "Generate Root Certificates",
                    Status = ServiceInitStatus.Pending
                };

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Progress.InitTasks.Add(rootCertTask);
                    OnPropertyChanged(nameof(ShowInitTasks));
                });

                // ExecuteTask rethrows on failure, so a failed stage ends the run before later
                // stages are added to the list.
                await ExecuteTask(rootCertTask, async () =>
                {
                    DebugLog.Log("ServiceInitializationStep::Running InitializeRootCertificates");
                    // A false return is turned into an exception so that ExecuteTask marks the
                    // task Failed and the outer catch reports it.
                    var result = await Task.Run(() => Helpers.AppInitializer.InitializeRootCertificates(), _cancellationTokenSource.Token);
                    if (!result)
                    {
                        throw new InvalidOperationException(LanguageManager.GetTranslatedText("Failed to generate root certificates")!);
                    }
                    DebugLog.Log("ServiceInitializationStep::InitializeRootCertificates completed successfully");
                });

                // 添加演示网站创建任务
                var demoWebsiteTask = new ServiceInitTask
                {
                    Name = "demo-website",
                    DisplayName = LanguageManager.GetTranslatedText("Create Demo Website") ?? "Create Demo Website",
                    Status = ServiceInitStatus.Pending
                };

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Progress.InitTasks.Add(demoWebsiteTask);
                    OnPropertyChanged(nameof(ShowInitTasks));
                });

                await ExecuteTask(demoWebsiteTask, async () =>
                {
                    DebugLog.Log("ServiceInitializationStep::Running InitializeDemoWebsite");
                    await Task.Run(() => Helpers.AppInitializer.InitializeDemoWebsite(), _cancellationTokenSource.Token);
                    DebugLog.Log("ServiceInitializationStep::InitializeDemoWebsite completed");
                });

                // 启动所有服务
                var startServicesTask = new ServiceInitTask
                {
                    Name = "start-services",
                    DisplayName = LanguageManager.GetTranslatedText("Start Core Services") ?? "Start Core Services",
                    Status = ServiceInitStatus.Pending
                };

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Progress.InitTasks.Add(startServicesTask);
                    OnPropertyChanged(nameof(ShowInitTasks));
                });

                // This inner try only flags OnlyServiceStartFailed before rethrowing. The outer
                // catch still sets HasError and the message.
                try
                {
                    await ExecuteTask(startServicesTask, async () =>
                    {
                        DebugLog.Log("ServiceInitializationStep::Starting all services via ProcessManager...");

                        var successCount = 0;
                        var failedServices = new List<string>();

                        // If AllServices is null, services is null and totalCount is 0, so the
                        // stage succeeds with nothing started. Services with an empty DisplayName
                        // are left out of the total.
                        var services = AppSettings.Instance.AllServices?.Where(static s => s.IsService && s.IsEnabled && !string.IsNullOrEmpty(s.DisplayName)).ToList();
                        var totalCount = services?.Count ?? 0;

                        if (services is not null)
                        {
                            // Services are started one after another. A failed start is recorded
                            // and the loop continues, so every service is tried.
                            foreach (var service in services)
                            {
                                DebugLog.Log("ServiceInitializationStep::Starting service: " + service.DisplayName);
                                var result = await ServiceManager.ManageServiceAsync(service.DisplayName, "start", true);
                                if (result.Success)
                                {
                                    successCount++;
                                    DebugLog.Log("ServiceInitializationStep::Started service: " + service.DisplayName);
                                }
                                else
                                {
                                    // Each entry reads as "name: message", or just the name when
                                    // no error message came back.
                                    var errorDetail = service.DisplayName;
                                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                                    {
                                        errorDetail += ": " + result.ErrorMessage;
                                    }
                                    failedServices.Add(errorDetail);
                                    DebugLog.Log("ServiceInitializationStep::Failed to start service: " + errorDetail);
                                }
                            }
                        }

                        DebugLog.Log("ServiceInitializationStep::Service startup summary - Success: " + successCount + "/" + totalCount);

                        // Example: with 3 matching services and 2 started, 2 < 3, so the stage
                        // throws with the count 1. With no matching services, 0 < 0 is false and
                        // the stage passes.
                        if (successCount < totalCount)
                        {
                            DebugLog.Log("ServiceInitializationStep::Some services failed to start: " + (totalCount - successCount) + " failures");
                            var errorMessageText = LanguageManager.GetTranslatedText("Services failed to start: {0}");
                            var errorMessage = string.Format(errorMessageText ?? "Services failed to start: {0}", (totalCount - successCount));
                            if (failedServices.Count > 0)
                            {
                                errorMessage += " (" + string.Join(", ", failedServices.Select(static s => "• " + s));
                            }
                            throw new Exception(errorMessage);
                        }

                        DebugLog.Log("ServiceInitializationStep::All services started successfully");
                    });
                }
                catch (Exception ex)
                {
                    OnlyServiceStartFailed = true;
                    DebugLog.Log("ServiceInitializationStep::Failed to start services: " + ex.Message);
                    throw;
                }

                // 完成所有初始化
                IsCompleted = true;
                // CanGoNext is set after IsCompleted has already notified NextCommand, so the
                // explicit notification below lets CanExecuteNext see the new value.
                CanGoNext = true;
                Progress.CurrentTask = LanguageManager.GetTranslatedText("Initialization completed successfully!") ?? "Initialization completed successfully!";
                Progress.OverallProgress = 100;

                // 关键：通知NextCommand可执行性发生变化
                NextCommand.NotifyCanExecuteChanged();

                DebugLog.Log("ServiceInitializationStep::Service initialization completed successfully");

                // ApiClient
                try
                {
                    DebugLog.Log("ServiceInitializationStep::Testing Core API connection...");
                    // The ping runs only after a full success. Its result or exception is only
                    // logged and changes no state.
                    var response = await ApiRequestManager.Shared.PingAsync("ServiceInitializationStep");
                    if (response.IsSuccess)
                    {
                        DebugLog.Log("ServiceInitializationStep::Core API connection established");
                    }
                    else
                    {
                        DebugLog.Log("ServiceInitializationStep::Core API connection failed: " + response.Message);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log("ServiceInitializationStep::Core API connection error: " + ex.Message);
                }
                
            }
            catch (OperationCanceledException)
            {
                DebugLog.Log("ServiceInitializationStep::Service initialization cancelled by user");
                HasError = true;
                ErrorMessage = LanguageManager.GetTranslatedText("Initialization cancelled by user") ?? "Initialization cancelled by user";
                Progress.CurrentTask = ErrorMessage;
            }
            catch (Exception ex)
            {
                DebugLog.Log("ServiceInitializationStep::Service initialization failed: " + ex.Message);
                HasError = true;
                // Example: if the certificate stage fails, ErrorMessage becomes the translated
                // "Initialization failed: " followed by that stage's exception message.
                ErrorMessage = string.Format(
                    LanguageManager.GetTranslatedText("Initialization failed: {0}") ?? "Initialization failed: {0}",
                    ex.Message
                );
                // Keeps only the text before the first colon of the translated template, so
                // "Initialization failed: {0}" shows as "Initialization failed".
                Progress.CurrentTask = LanguageManager.GetTranslatedText("Initialization failed: {0}")?.Split(':')[0] ?? "Initialization failed";

                SendPing(
                    "ServiceInitialization",
                    ex.Message
                );

                // 通知UI更新按钮状态
                SkipCommand.NotifyCanExecuteChanged();
            }
            finally
            {
                // Retry and Skip both require IsInitializing to be false, so they become usable
                // only once this line runs and re-notifies the commands.
                IsInitializing = false;
            }
        }

        /// <summary>
        /// Moves a task from Processing to Completed or Failed, setting its status fields on the UI
        /// thread. Progress advances only on success, and exceptions are rethrown so the caller
        /// stops the sequence.
        /// </summary>
        private async Task ExecuteTask(ServiceInitTask task, Func<Task> action)
        {
            try
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    task.Status = ServiceInitStatus.Processing;
                    task.StartedAt = DateTime.Now;
                });

                Progress.CurrentTask = task.DisplayName;
                await action();

                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    task.Status = ServiceInitStatus.Completed;
                    task.CompletedAt = DateTime.Now;
                });

                Progress.CompletedTasks++;
                // Example: after the second stage, CompletedTasks is 2 and TotalTasks is 3, so
                // OverallProgress is 2 / 3 * 100, about 66.7.
                Progress.OverallProgress = (double)Progress.CompletedTasks / Progress.TotalTasks * 100;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"ServiceInitializationStep::Task {task.Name} failed: {ex.Message}");
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    task.Status = ServiceInitStatus.Failed;
                    task.ErrorMessage = ex.Message;
                });
                throw;
            }
        }

        [RelayCommand(CanExecute = nameof(CanExecuteNext))]
        private void Next()
        {
            DebugLog.Log("ServiceInitializationStep::Next command executed - moving to next step");
            RequestNext?.Invoke();
        }

        /// <summary>
        /// All three must hold. A successful run sets IsCompleted and CanGoNext, and Skip sets both
        /// while also clearing HasError.
        /// </summary>
        private bool CanExecuteNext()
        {
            return IsCompleted && !HasError && CanGoNext;
        }

        /// <summary>
        /// Clearing HasError first also disables Retry and Skip while the new run is in progress.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteRetry))]
        private async Task Retry()
        {
            DebugLog.Log("ServiceInitializationStep::Retry command executed - restarting initialization");

            // 重置状态
            HasError = false;
            OnlyServiceStartFailed = false;
            IsCompleted = false;
            IsInitializing = false;
            ErrorMessage = string.Empty;
            // The new run sets these again, together with TotalTasks and the task list.
            Progress.CompletedTasks = 0;
            Progress.OverallProgress = 0;

            // 重新开始初始化
            await StartInitializationAsync();
        }

        /// <summary>
        /// Enabled only after a failed run has fully finished.
        /// </summary>
        private bool CanExecuteRetry()
        {
            return HasError && !IsInitializing;
        }

        [RelayCommand(CanExecute = nameof(CanExecuteSkip))]
        private void Skip()
        {
            DebugLog.Log("ServiceInitializationStep::Skip command executed - skipping failed services");

            // Clearing HasError makes CanSkip false again, so Skip cannot be used twice, while
            // IsCompleted and CanGoNext allow Next to proceed. OnlyServiceStartFailed stays true
            // until a retry.
            IsCompleted = true;
            CanGoNext = true;
            HasError = false;
            Progress.CurrentTask = LanguageManager.GetTranslatedText("Initialization completed with some services failed to start") ?? "Initialization completed with some services failed to start";
            Progress.OverallProgress = 100;

            // 通知NextCommand可执行性发生变化
            NextCommand.NotifyCanExecuteChanged();

            DebugLog.Log("ServiceInitializationStep::Skip completed - proceeding to next step");
        }

        /// <summary>
        /// True only when the failure came from the service-start stage and no run is active.
        /// </summary>
        private bool CanExecuteSkip()
        {
            return CanSkip && !IsInitializing;
        }

        /// <summary>
        /// Checks completion first, so a run still in progress or one that failed early reports
        /// "please wait". After Skip, both checks pass and validation succeeds.
        /// </summary>
        public override Task<bool> ValidateAsync()
        {
            if (!IsCompleted)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("Please wait for service initialization to complete.") ?? "Please wait for service initialization to complete.";
                return Task.FromResult(false);
            }

            if (HasError)
            {
                ErrorMessage = LanguageManager.GetTranslatedText("Please resolve the initialization issues before continuing.") ?? "Please resolve the initialization issues before continuing.";
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
