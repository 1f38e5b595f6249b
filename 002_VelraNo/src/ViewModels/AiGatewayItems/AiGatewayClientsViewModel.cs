/*
 * Helpers for the setup page of a partial view model. They probe saved channels one at a time and
 * reload the channel list into jpx. They also check the write gate before setup writes, reconcile
 * a token's client mappings, retry onboarding steps or completion, and run a short two-phase
 * refresh pulse on the UI thread. SetupIsProbing and SetupErrorMessage carry status between these
 * methods, and the onboarding retry moves a cursor job through joa.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    // ── Setup page helpers ──────────────────────────────────────

    private async Task ProbeSetupChannelsAsync()
    {
        // The loop runs over a copy of jpz. An empty list, or a probe already in progress, returns
        // at once, so SetupIsProbing acts as a re-entry guard.
        List<string> list = jpz.ToList();
        if (list.Count == 0 || SetupIsProbing) return;
        SetupIsProbing = true;
        SetupErrorMessage = null;
        int num = 0;
        try
        {
            foreach (string item in list)
            {
                try
                {
                    // Each channel is probed with a freshly captured lease. A failing probe only
                    // increments num, so the remaining channels are still probed.
                    await AiGatewayAdminClient.ProbeSavedChannelAsync(item, AiGatewayWriteGate.CaptureLease());
                }
                catch (Exception ex) { num++; VelraNo.Utils.DebugLog.Log("[SetupProbe] " + item + "探测异常: " + ex.Message, "ERROR", "AI"); }
            }
            // If fetching the list throws, the outer catch replaces any message with A(ex2).
            List<AiChannel> list2 = await AiGatewayAdminClient.GetChannelsAsync();
            jpx = list2.Select((AiChannel ch) => A(ch)).ToList();
            k();
            i();
            // For example, if 2 of 5 probes throw, num is 2 and the formatted message carries 2.
            if (num > 0)
            {
                SetupErrorMessage = string.Format(B("以下渠道测试失败: {0}"), num);
            }
        }
        catch (Exception ex2) { SetupErrorMessage = A(ex2); VelraNo.Utils.DebugLog.Log("[SetupProbe] 测试异常: " + ex2.Message, "ERROR", "AI"); }
        finally
        {
            // The flag is cleared even after an exception, so a later probe is not blocked.
            SetupIsProbing = false;
        }
    }

    private async Task<bool> CheckSetupWriteGateAsync(AiGatewayWriteGate.Lease? lease, int requestedCount)
    {
        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        // A passed lease is used as given; otherwise a new one is captured. Either way, it is
        // stored in jpw.
        AiGatewayWriteGate.Lease currentLease = ((!lease.HasValue) ? AiGatewayWriteGate.CaptureLease() : lease.GetValueOrDefault());
        jpw = currentLease;
        bool exceedsQuota = false;
        // The quota is only checked when something is requested and neither the VIP gate nor login
        // is required; otherwise exceedsQuota stays false.
        if (requestedCount > 0 && !AiGatewayUiSafety.IsVipGateAllowed && !AiGatewayUiSafety.IsLoginRequired)
        {
            exceedsQuota = await A(requestedCount);
        }
        AiGatewayWriteBlockReason aiGatewayWriteBlockReason = AiGatewayWriteGate.EvaluateLease(currentLease, false, false, exceedsQuota);
        if (aiGatewayWriteBlockReason == AiGatewayWriteBlockReason.None)
        {
            return true;
        }
        // QuotaReached gets its own message; every other reason takes its text from
        // AiGatewayGatePrompt.
        SetupErrorMessage = ((aiGatewayWriteBlockReason == AiGatewayWriteBlockReason.QuotaReached) ? B("额度已用完") : AiGatewayGatePrompt.Text(aiGatewayWriteBlockReason));
        AiGatewayGatePrompt.Send(aiGatewayWriteBlockReason, this, ae_);
        return false;
    }

    private static async Task<bool> ReconcileSetupClientAsync(TokenInfo token, string? clientName)
    {
        try
        {
            // One lease is shared by the key update and the routing-policy update.
            AiGatewayWriteGate.Lease lease = AiGatewayWriteGate.CaptureLease();
            await AiGatewayAdminClient.UpdateKeyAsync(token.Id, A(token), lease);
            if (token.RoutingPolicy == null)
            {
                await AiGatewayAdminClient.UpdateKeyRoutingPolicyAsync(token.Id, null, lease);
            }
            // Returns true only when the reconcile call returns null. Empty or null
            // AllowedChannels are replaced by a single-item list from aab.ifD().
            bool reconciled = (await AiGatewayConnectService.ReconcileClientMappingsForChannelsAsync(token.Id, clientName, (token.AllowedChannels is { Count: > 0 }) ? token.AllowedChannels : new List<string>
            {
                aab.ifD()
            })) == null;
            return reconciled;
        }
        catch (Exception ex) { VelraNo.Utils.DebugLog.Log("[SetupReconcile] Client " + token.Id + " 联动异常: " + ex.Message, "ERROR", "AI"); return false; }
    }

    private async Task<bool> RetryOnboardingStepAsync()
    {
        // Retrying needs jnw to report CanRetry and job to point inside joa.
        if (jnw?.CanRetry != true || joa == null || job >= joa.Count)
        {
            return false;
        }
        A.E item = joa[job];
        AiGatewayOnboardingCompletionOutcome aiGatewayOnboardingCompletionOutcome = await jnw.RetryAsync();
        A(aiGatewayOnboardingCompletionOutcome);
        if (!aiGatewayOnboardingCompletionOutcome.Succeeded)
        {
            return false;
        }
        // The outcome is recorded under item.a() and the cursor advances before G continues. A
        // failed retry leaves job unchanged, so the same step is retried.
        joc[item.a()] = aiGatewayOnboardingCompletionOutcome;
        job++;
        return await G();
    }

    private async Task<bool> RetryOnboardingCompletionAsync()
    {
        if (jnw?.CanRetry != true)
        {
            return false;
        }
        AiGatewayOnboardingCompletionOutcome aiGatewayOnboardingCompletionOutcome = await jnw.RetryAsync();
        // Success clears the error; failure shows the outcome's DisplayMessage.
        SetupErrorMessage = (aiGatewayOnboardingCompletionOutcome.Succeeded ? null : aiGatewayOnboardingCompletionOutcome.DisplayMessage);
        OnPropertyChanged(aab.GCQ());
        OnPropertyChanged(aab.GCk());
        return aiGatewayOnboardingCompletionOutcome.Succeeded;
    }

    private async Task RunRefreshPulseAsync()
    {
        // r and S run on the UI thread, 250 ms apart.
        await Dispatcher.UIThread.InvokeAsync<double>(r);
        await Task.Delay(250);
        await Dispatcher.UIThread.InvokeAsync<double>(S);
    }
}
