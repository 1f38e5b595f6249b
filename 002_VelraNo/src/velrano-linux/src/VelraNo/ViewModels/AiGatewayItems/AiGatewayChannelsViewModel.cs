/*
 * Manages gateway channels: it checks whether a channel edit is allowed under a write lease,
 * retries onboarding completion, resets a channel's quota, and probes a new channel's credentials.
 * Network work runs off the UI thread, and every change to form state goes through
 * Dispatcher.UIThread. A probe builds its request from the form fields and captures a write lease
 * before sending. The result and that same lease then go to the form validator. A probe refresh
 * eases a provider's progress value into a percentage, then sets a flash deadline and drops that
 * provider's tracking entries.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using SkiaSharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using VelraNo.Models;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    /// <summary>
    /// Ensures the runtime fact first. Unless the VIP gate is allowed or login is required,
    /// isSingle is true when the channel list holds three or more channels; for example, a count of
    /// 3 gives true and 2 gives false. The lease evaluation then goes to ApplyWriteDecision, whose
    /// result is returned.
    /// </summary>
    private async Task<bool> EditChannelCoreAsync(string id, AiGatewayWriteGate.Lease lease)
    {
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        bool isSingle = false;
        if (!(AiGatewayUiSafety.IsVipGateAllowed || AiGatewayUiSafety.IsLoginRequired))
        {
            // The injected _listChannels delegate takes precedence over the admin client when it
            // is set.
            try { isSingle = (await (_listChannels ?? AiGatewayAdminClient.GetChannelsAsync)()).Count >= 3; }
            catch (Exception ex)
            {
                DebugLog.Log(s_aiGatewayChannelsViewModelStrings.MjvubDCEzweEL + ex.Message,
                    s_aiGatewayChannelsViewModelStrings.MjvubJdOuRG,
                    s_aiGatewayChannelsViewModelStrings.MjvubBAvrYQKYrYoDaxyvodfBt);
            }
        }
        return ApplyWriteDecision(AiGatewayWriteGate.EvaluateLease(lease, false, false, isSingle), s_aiGatewayChannelsViewModelStrings.BfhapVjeCvDqAYcZr);
    }

    private async Task<bool> RetryOnboardingCompletionCoreAsync()
    {
        // The null-conditional check returns false when there is no gate or a retry is not
        // allowed, without calling RetryAsync.
        if (_completionGate?.CanRetry != true) return false;
        var outcome = await _completionGate.RetryAsync();
        ErrorMessage = outcome.Succeeded ? null : outcome.DisplayMessage;
        // Raises change notifications on two bound properties whether or not the retry succeeded.
        OnPropertyChanged(s_aiGatewayChannelsViewModelStrings.CWO);
        OnPropertyChanged(s_aiGatewayChannelsViewModelStrings.CEL);
        return outcome.Succeeded;
    }

    [RelayCommand]
    private async Task ResetQuota()
    {
        // Does nothing when no channel is being edited or a reset is already running, so two
        // resets cannot overlap.
        if (string.IsNullOrEmpty(EditingChannelId) || IsResettingQuota) return;
        IsResettingQuota = true;
        QuotaResetError = string.Empty;
        try
        {
            await AiGatewayAdminClient.ResetQuotaAsync(EditingChannelId);
            // Reloads the channels so the view shows the quota after the reset.
            await LoadChannelsAsync();
        }
        catch (Exception ex)
        {
            QuotaResetError = ex.Message;
        }
        finally
        {
            // The flag is cleared in finally, so the command becomes usable again on both success
            // and failure.
            IsResettingQuota = false;
        }
    }

    [RelayCommand]
    private async Task SaveNewChannel()
    {
        await CreateChannelAsync();
    }

    private async Task ScheduleProbeAsync()
    {
        await TestNewChannelCoreAsync(CancellationToken.None);
    }

    private async Task TestNewChannelCoreAsync(CancellationToken ct)
    {
        var provider = SelectedProvider?.Provider;
        // Missing provider, API key or base URL returns quietly before any form status is set.
        if (provider == null) return;
        if (string.IsNullOrWhiteSpace(NewChannelApiKey)) return;
        if (string.IsNullOrWhiteSpace(NewChannelBaseUrl)) return;

        await Dispatcher.UIThread.InvokeAsync(SetChannelFormStatusWorking);
        try
        {
            var req = new ChannelProbeRequest
            {
                ChannelType = provider.ChannelType,
                BaseUrl = NewChannelBaseUrl.Trim(),
                ApiKey = NewChannelApiKey.Trim(),
                PaygBaseUrl = provider.PaygBaseUrl,
            };
            // The lease is captured before the call, so the result is validated against the lease
            // in force when the request was sent.
            var lease = AiGatewayWriteGate.CaptureLease();
            // ProbeAction replaces the admin client when it is set.
            var result = await (ProbeAction?.Invoke(req) ?? AiGatewayAdminClient.ProbeChannelAsync(req, lease)!);
            // Cancellation after the response arrives discards the result, and the
            // OperationCanceledException handler swallows it.
            ct.ThrowIfCancellationRequested();
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                ValidateChannelFormTestResult(result, lease);
            });
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            await Dispatcher.UIThread.InvokeAsync(() => ShowChannelFormErrorOrToast(ex));
            DebugLog.Log(s_aiGatewayChannelsViewModelStrings.MjvObDCEzweEL + ex.GetType().Name,
                s_aiGatewayChannelsViewModelStrings.MjvObJdOuRG,
                    s_aiGatewayChannelsViewModelStrings.MjvObBAvrYQKYrYoDaxyvodfBt);
        }
        finally
        {
            // Clears the form's action lease on every path once the working status has been shown.
            await Dispatcher.UIThread.InvokeAsync(ClearChannelFormActionLease);
        }
    }

    private async Task RefreshProbeStateAsync(string providerKey)
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
            !_probeProgress.TryGetValue(providerKey, out double value)
                ? -1d
                : value);
        await Task.Delay(250);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            const double max = 0.95;
            double val = _probeProgress.TryGetValue(providerKey, out double v) ? v : -1;
            if (val < 0) return -1d;
            // Saturating curve: a value of 40 gives 0.5 (50), 0 is raised to 0.05 (5), and 1000
            // gives about 0.96, which is capped at 0.95 (95). A missing entry returns -1.
            double eased = val / (val + 40);
            if (eased > max) eased = max;
            if (eased < 0.05) eased = 0.05;
            return (eased * 100);
        });
        await Task.Delay(1150);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            _probeDomains.TryGetValue(providerKey, out var kind);
            // Scheduled tests flash for BuildFlashDwellMs; every other domain uses BuildFlashMs.
            int flashMs = kind == AiGatewayExecutionDomain.ScheduledTest
                ? BuildFlashDwellMs
                : BuildFlashMs;
            _probeFlashUntil[providerKey] = Environment.TickCount64 + flashMs;
            // Removes the provider's progress and domain entries before the rows are refreshed,
            // leaving only the flash deadline.
            _probeProgress.Remove(providerKey);
            _probeDomains.Remove(providerKey);
            UpdateProbeRowsForProvider(providerKey);
        });
    }
}
