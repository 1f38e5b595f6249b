/*
 * Handles the testing and login side of the gateway channels screen: starting a provider OAuth
 * login in the browser, testing saved channels one row at a time or a draft channel built from the
 * entry fields, expanding a row to load its recent health probes, and finishing onboarding with a
 * generation check. Write-side admin calls take a lease from AiGatewayWriteGate. Each operation
 * sets a busy flag and clears it in finally, so the UI resets even when the call throws. Failures
 * in the OAuth, test and expand paths are caught and then logged or shown as text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    private async Task StartOAuthAsync()
    {
        if (SelectedProvider == null || !SelectedProvider.IsOAuthAvailable)
        {
            // Falls back to the generic translated message when no provider is selected or the
            // provider gives no reason.
            OAuthError = SelectedProvider?.OAuthUnavailableReason
                     ?? LanguageManager.GetTranslatedText("channels.oauth.status.unavailable");
            return;
        }
        // The same lease is used for the admin-session check and for OAuthStartAsync, so both
        // steps run under one gate lease.
        AiGatewayWriteGate.Lease lease = AiGatewayWriteGate.CaptureLease();
        // Returning here happens before IsOAuthBusy is set, so there is nothing to reset.
        if (!await CaptureAdminSessionForProtectedProviderAsync(lease)) return;

        IsOAuthBusy = true;
        OAuthError = null;
        OAuthSuccess = null;
        try
        {
            var result = await AiGatewayAdminClient.OAuthStartAsync(
                SelectedProvider.Provider.ChannelType, "openid,email,profile", lease);
            // Recorded before the browser launch, so the pending session survives if opening the
            // browser fails below.
            OAuthPendingState = result.SessionId;
            try
            {
                // UseShellExecute hands the URL to the operating system, which opens it in the
                // default browser. A launch failure is only logged, and the panel is still shown.
                Process.Start(new ProcessStartInfo(result.AuthorizationUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                DebugLog.Log("[AiGateway] failed to open browser: " + ex.Message);
            }
            IsOAuthPanelVisible = true;
        }
        catch (Exception ex)
        {
            OAuthError = LanguageManager.GetTranslatedText("channels.oauth.error.startFailed") ?? "Failed to start login.";
            DebugLog.Log("[AiGateway] oauth start failed: " + ex.Message);
        }
        finally
        {
            IsOAuthBusy = false;
        }
    }

    /// <summary>
    /// This is async void, so an exception that escaped would not reach any caller; the catch keeps
    /// a failed reload to a log line.
    /// </summary>
    private async void ReloadInBackground()
    {
        try
        {
            await LoadChannelsAsync();
        }
        catch (Exception ex)
        {
            DebugLog.Log("[AiGateway] reload failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Run "Test connection" against every channel row, one after another.
    /// </summary>
    [RelayCommand]
    private async Task TestAllAsync()
    {
        // Returns before IsTestingAll is set, so an empty list never flashes the busy state.
        if (Channels == null || Channels.Count == 0) return;
        IsTestingAll = true;
        try
        {
            // Rows run strictly in sequence. TestSavedChannelRowAsync catches its own errors, so
            // one failing row does not stop the rest.
            foreach (var channel in Channels)
                await TestSavedChannelRowAsync(channel);
        }
        finally
        {
            IsTestingAll = false;
        }
    }

    [RelayCommand]
    private async Task TestSavedChannelRowAsync(AiChannelViewModel channel)
    {
        if (channel == null) return;
        channel.IsTestingRow = true;
        try
        {
            var r = await AiGatewayAdminClient.TestSavedChannelAsync(channel.Id, AiGatewayWriteGate.CaptureLease());
            channel.RowTestSucceeded = r.Success;
            // the gateway records the test as the channel's health: the row shows it without a reload
            channel.HealthStatus = r.Success ? Common.AiGatewayChannelDerivedStatusHealthy : Common.AiGatewayChannelDerivedStatusUnhealthy;
            // For example, a success with LatencyMs 120 shows "120 ms". A failure shows Error
            // first, then ErrorMessage, then the generic failure text.
            channel.RowTestDisplay = r.Success
                ? r.LatencyMs.HasValue
                    ? $"{r.LatencyMs.Value} ms"
                    : LanguageManager.GetTranslatedText("channels.test.success")
                : r.Error ?? r.ErrorMessage ?? LanguageManager.GetTranslatedText("channels.test.result.failure");
        }
        catch (Exception ex)
        {
            // HealthStatus is left as it was, because only a completed test response updates it.
            channel.RowTestSucceeded = false;
            channel.RowTestDisplay = ex.Message;
        }
        finally
        {
            channel.IsTestingRow = false;
        }
    }

    /// <summary>
    /// Test the selected provider with the entered base URL, API key and the first model option.
    /// </summary>
    [RelayCommand]
    private async Task TestChannelAsync()
    {
        var provider = SelectedProvider?.Provider;
        if (provider == null) return;
        IsTesting = true;
        TestResult = null;
        try
        {
            // Blank fields are sent as empty strings and other values are trimmed. Model is the
            // first option, or null when there are no options.
            var result = await AiGatewayAdminClient.TestChannelAsync(new TestChannelRequest
            {
                ChannelType = provider.ChannelType,
                BaseUrl = string.IsNullOrWhiteSpace(NewChannelBaseUrl) ? string.Empty : NewChannelBaseUrl.Trim(),
                ApiKey = string.IsNullOrWhiteSpace(NewChannelApiKey) ? string.Empty : NewChannelApiKey.Trim(),
                Model = ChannelModelOptions.FirstOrDefault()
            }, AiGatewayWriteGate.CaptureLease());
            TestResult = result;
        }
        catch (Exception ex)
        {
            // A thrown error becomes a failed result, so the view shows it in the same place as a
            // gateway-reported failure.
            TestResult = new TestChannelResult { Success = false, Error = ex.Message };
            DebugLog.Log("[AiGateway] test channel failed: " + ex.Message);
        }
        finally
        {
            IsTesting = false;
        }
    }

    /// <summary>
    /// Toggle a channel row; when it opens, load its timeseries and the last few
    /// health-probe rows onto the <see cref="AiChannelViewModel"/>.
    /// </summary>
    [RelayCommand]
    private async Task ToggleExpandAsync(AiChannelViewModel? row)
    {
        if (row == null) return;
        row.IsExpanded = !row.IsExpanded;
        // Collapsing a row loads nothing.
        if (!row.IsExpanded) return;

        // This is awaited outside the try, so an exception here ends the command before the health
        // history is requested.
        await row.Timeseries.EnsureLoadedAsync();

        try
        {
            var history = await AiGatewayAdminClient.GetChannelHealthHistoryAsync(row.Id, 5);
            // The list is cleared only after the fetch succeeds, so a failed fetch keeps the
            // previous rows. Reopening replaces the rows rather than appending.
            row.HealthHistory.Clear();
            foreach (var h in history)
            {
                row.HealthHistory.Add(new AiChannelHealthHistoryItemViewModel
                {
                    Status = h.Status,
                    LatencyMs = h.LatencyMs,
                    ProbeKind = h.ProbeKind,
                    CheckedAt = h.CheckedAt,
                    Detail = h.UpstreamDetail ?? h.ErrorMessage
                });
            }
            row.RefreshHealthHistoryState();
        }
        catch (Exception ex)
        {
            DebugLog.Log($"[AiGateway] channel health history failed for {row.Id}: {ex.Message}");
        }
    }

    private async Task<bool> CompleteOnboardingAsync(
        string? model,
        string channelId,
        AiGatewayWriteGate.Lease lease,
        string? protocol)
    {
        LastCreatedChannelId = channelId;
        // The gate is created once, on first use, and reused for later verifications.
        _completionGate ??= new AiGatewayOnboardingCompletionGate(EnqueueOnboardingSnapshotAfterCurrentChanges);
        var outcome = await _completionGate.VerifyAsync(new AiGatewayOnboardingVerifyRequest
        {
            ChannelId = channelId,
            Model = string.IsNullOrWhiteSpace(model) ? null : model.Trim(),
            Protocol = protocol,
            PerformGeneration = true,
        }, lease);
        ErrorMessage = outcome.Succeeded ? null : outcome.DisplayMessage;
        // These two notifications are raised by hand because neither property is assigned in this
        // method.
        OnPropertyChanged(nameof(ShowValidationPanel));
        OnPropertyChanged(nameof(ManualVerificationSucceeded));
        return outcome.Succeeded;
    }

    private async Task AddChannelAsync()
    {
        // This guard ignores a second request while a channel operation is still running.
        if (IsChannelOperationBusy) return;
        IsChannelOperationBusy = true;
        try
        {
            await CreateChannelAsync();
        }
        finally
        {
            IsChannelOperationBusy = false;
        }
    }
}
