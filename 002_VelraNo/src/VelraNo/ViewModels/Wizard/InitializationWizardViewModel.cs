using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using VelraNo.Models.Wizard;
using VelraNo.Utils;
using VelraNo.ViewModels.Wizard.Steps;

namespace VelraNo.ViewModels.Wizard
{
    /// <summary>
    /// Initialization wizard main view model - manages first-time setup workflow for new users
    /// </summary>
    public partial class InitializationWizardViewModel : ObservableObject
    {
        #region Observable Properties

        /// <summary>
        /// All wizard steps
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<WizardStepViewModel> _steps = new();

        /// <summary>
        /// Current step index
        /// </summary>
        [ObservableProperty]
        private int _currentStepIndex;

        /// <summary>
        /// ViewModel for the current step
        /// </summary>
        [ObservableProperty]
        private WizardStepViewModel? _currentStep;

        /// <summary>
        /// Wizard state
        /// </summary>
        [ObservableProperty]
        private WizardState _wizardState = new();

        /// <summary>
        /// Whether Next button can be clicked
        /// </summary>
        [ObservableProperty]
        private bool _canGoNext = true; // Enable by default

        /// <summary>
        /// Whether Back button can be clicked
        /// </summary>
        [ObservableProperty]
        private bool _canGoBack = false;

        /// <summary>
        /// Whether operation is in progress
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        [NotifyCanExecuteChangedFor(nameof(PreviousCommand))]
        private bool _isNavigating = false;

        /// <summary>
        /// Progress percentage
        /// </summary>
        [ObservableProperty]
        private double _progressPercentage = 0;

        #endregion

        /// <summary>
        /// Initialize wizard
        /// </summary>
        public InitializationWizardViewModel()
        {
            InitializeSteps();
            // CurrentStep was already assigned during InitializeSteps. This call sets the final
            // button state once all steps exist.
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Initialize all wizard steps
        /// </summary>
        private void InitializeSteps()
        {
            // Create 5 steps and wire up callbacks
            var step0 = new WelcomeStepViewModel { WizardState = WizardState };
            Steps.Add(step0);

            var step1 = new PackageSelectionStepViewModel { WizardState = WizardState };
            Steps.Add(step1);

            var step2 = new InstallationStepViewModel { WizardState = WizardState };
            Steps.Add(step2);

            var step3 = new ServiceInitializationStepViewModel { WizardState = WizardState };
            Steps.Add(step3);

            var step4 = new CompletionStepViewModel { WizardState = WizardState };
            Steps.Add(step4);

            // Wire up callbacks for each step
            foreach (var stepViewModel in Steps)
            {
                // The returned task is discarded on purpose. NextAsync and PreviousAsync catch
                // their own exceptions, and a request made while IsNavigating is true is silently
                // dropped.
                stepViewModel.RequestNext = () => _ = NextAsync();
                stepViewModel.RequestPrevious = () => _ = PreviousAsync();
            }

            // Set initial current step
            if (Steps.Count > 0)
            {
                CurrentStep = Steps[0];
                DebugLog.Log($"Initialization wizard created, total {Steps.Count} steps", DebugLogCategories.Wizard, "InitializationWizardViewModel");

                // Trigger OnEnterAsync for the first step (use UI thread dispatcher)
                var firstStep = CurrentStep;
                if (firstStep != null)
                {
                    // The constructor cannot await, so the first step's enter hook is queued on
                    // the UI thread and runs after construction returns. Other steps only get
                    // OnEnterAsync through navigation.
                    Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                    {
                        try
                        {
                            // The lambda is async void, so the catch below is what keeps an
                            // exception here from being rethrown on the dispatcher.
                            await firstStep.OnEnterAsync();
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Log($"First step OnEnterAsync failed: {ex.Message}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Switch to specified step
        /// </summary>
        public async Task GoToStepAsync(int stepIndex)
        {
            // Out-of-range indexes and the current index are ignored without logging.
            if (stepIndex < 0 || stepIndex >= Steps.Count || stepIndex == CurrentStepIndex)
                return;

            // Unlike NextAsync, no ValidateAsync check runs here, so jumping forward does not
            // consult the current step's validation.
            if (IsNavigating || CurrentStep == null)
                return;

            // Set before the first await so that a second click, or a step callback, arriving
            // mid-transition is rejected by the guard above. The NotifyCanExecuteChangedFor
            // attributes also grey out both commands meanwhile.
            IsNavigating = true;

            try
            {
                // Leave current step
                await CurrentStep.OnLeaveAsync();

                // Switch step
                CurrentStepIndex = stepIndex;
                // WizardState is the one object shared by every step, so its CurrentStep is kept
                // equal to CurrentStepIndex on every move.
                WizardState.CurrentStep = CurrentStepIndex;
                // Assigning CurrentStep fires OnCurrentStepChanged, which refreshes the buttons
                // before the new step's OnEnterAsync runs. They are refreshed again after it.
                CurrentStep = Steps[CurrentStepIndex];

                // Enter new step
                await CurrentStep.OnEnterAsync();

                // Update UI
                UpdateNavigationButtons();
                UpdateProgress();

                DebugLog.Log($"Switched to step {CurrentStepIndex}: {CurrentStep.Title}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to switch to step {stepIndex}: {ex.Message}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }
            finally
            {
                // Always cleared, even after an exception in a step hook, so navigation never
                // stays locked.
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Go to next step command
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecuteNext))]
        private async Task NextAsync()
        {
            if (IsNavigating || CurrentStep == null)
                return;

            IsNavigating = true;

            try
            {
                // Verify if current step can proceed
                bool canProceed = await CurrentStep.ValidateAsync();
                if (!canProceed)
                {
                    DebugLog.Log("Current step validation failed, cannot proceed to next step", DebugLogCategories.Wizard, "InitializationWizardViewModel");
                    // The finally block still clears IsNavigating, so a failed validation leaves
                    // the buttons usable.
                    return;
                }

                // Leave current step
                await CurrentStep.OnLeaveAsync();

                // Go to next step
                if (CurrentStepIndex < Steps.Count - 1)
                {
                    // Only reached below the last index. On the last step the leave hook has
                    // already run, yet the step stays current and is not re-entered.
                    CurrentStepIndex++;
                    WizardState.CurrentStep = CurrentStepIndex;
                    CurrentStep = Steps[CurrentStepIndex];

                    // Enter new step
                    await CurrentStep.OnEnterAsync();

                    // Update UI
                    UpdateNavigationButtons();
                    UpdateProgress();

                    DebugLog.Log($"Moved to step {CurrentStepIndex}: {CurrentStep.Title}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to proceed to next step: {ex.Message}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Go to previous step command
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanExecutePrevious))]
        private async Task PreviousAsync()
        {
            if (IsNavigating || CurrentStep == null)
                return;

            IsNavigating = true;

            try
            {
                // Leave current step
                await CurrentStep.OnLeaveAsync();

                // Return to previous step
                if (CurrentStepIndex > 0)
                {
                    // Only reached above index 0. On the first step the leave hook has already
                    // run, yet the step stays current.
                    CurrentStepIndex--;
                    WizardState.CurrentStep = CurrentStepIndex;
                    CurrentStep = Steps[CurrentStepIndex];

                    // Enter new step
                    await CurrentStep.OnEnterAsync();

                    // Update UI
                    UpdateNavigationButtons();
                    UpdateProgress();

                    DebugLog.Log($"Returned to step {CurrentStepIndex}: {CurrentStep.Title}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to return to previous step: {ex.Message}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Cancel wizard command
        /// </summary>
        [RelayCommand]
        private void Cancel()
        {
            DebugLog.Log("First start wizard cancelled by user", DebugLogCategories.Wizard, "InitializationWizardViewModel");
        }

        /// <summary>
        /// Complete wizard command
        /// </summary>
        [RelayCommand]
        private async Task CompleteAsync()
        {
            try
            {
                DebugLog.Log("Marking first-time initialization as complete", DebugLogCategories.Wizard, "InitializationWizardViewModel");

                // The in-memory flags are set first. If a database call below throws, the
                // remaining writes are skipped and the failure is only logged.
                WizardState.IsCompleted = true;
                WizardState.CompletedAt = DateTime.Now;

                // Mark as completed in database
                Helpers.DatabaseHelper.MarkVelraNoInitialized();

                // Persist user selected role preference
                Helpers.DatabaseHelper.SetAppMetadataByKey("onboarding_selected_role", WizardState.SelectedRoleKey);

                // Record initialization completion time
                Helpers.DatabaseHelper.SetAppMetadataByKey("initialization_completed", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                DebugLog.Log("First-time initialization marked as complete", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to mark initialization as complete: {ex.Message}", DebugLogCategories.Wizard, "InitializationWizardViewModel");
            }

            // Nothing above awaits. This keeps the Task-returning signature the command generator
            // expects.
            await Task.CompletedTask;
        }

        #region Private Methods

        /// <summary>
        /// Update navigation button state
        /// </summary>
        private void UpdateNavigationButtons()
        {
            CanGoBack = CurrentStepIndex > 0;
            // Next is disabled on the last step, and also whenever the current step reports
            // CanGoNext false or no step is set.
            CanGoNext = CurrentStepIndex < Steps.Count - 1 && (CurrentStep?.CanGoNext ?? false);

            // Notify commands to re-evaluate
            NextCommand.NotifyCanExecuteChanged();
            PreviousCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Update progress bar
        /// </summary>
        private void UpdateProgress()
        {
            if (Steps.Count > 0)
            {
                // Index over the last index, e.g. with 5 steps, index 2 gives 2 / 4 * 100 = 50,
                // and the last step gives 100. With a single step this is 0.0 / 0, which yields
                // NaN.
                ProgressPercentage = ((double)CurrentStepIndex / (Steps.Count - 1)) * 100;
            }
        }

        /// <summary>
        /// Determine if Next can be executed
        /// </summary>
        private bool CanExecuteNext()
        {
            // IsNavigating changes re-notify the command through its attribute, while CanGoNext
            // changes are pushed by UpdateNavigationButtons.
            return !IsNavigating && CanGoNext;
        }

        /// <summary>
        /// Determine if Previous can be executed
        /// </summary>
        private bool CanExecutePrevious()
        {
            return !IsNavigating && CanGoBack;
        }

        #endregion

        #region Property Changed Handlers

        partial void OnCurrentStepChanged(WizardStepViewModel? value)
        {
            UpdateNavigationButtons();
        }

        #endregion
    }
}
