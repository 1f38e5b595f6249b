/*
 * Creates a gateway channel from the new-channel form, or, when a previous creation is still
 * awaiting onboarding verification, retries that completion instead. The create path validates the
 * provider and name, probes the upstream, and may adopt a normalised endpoint once the operator
 * confirms it. It then builds the request, captures a write lease, creates the channel, and stages
 * an optional quota. Last, it records the new channel and commits and verifies it before routing
 * it to its destination. The lease captured before creation is passed to each later write and
 * checked with CommitLease before the account binding and the quota write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    public async Task CreateChannelAsync()
    {
        // A channel that is still AwaitingOnboardingVerification is resolved through the
        // onboarding gate first instead of opening another creation flow on top of it.
        if (IsAwaitingOnboardingVerification && !string.IsNullOrWhiteSpace(LastCreatedChannelId))
        {
            if (await RetryOnboardingCompletionCoreAsync())
                ApplyChannelDestination(LastCreatedChannelId!, ChannelDestination);
            return;
        }

        var provider = SelectedProvider?.Provider;
        if (provider is null)
            return;

        await AiGatewayWriteGate.EnsureRuntimeFactAsync();
        if (!CanCreateChannel())
            return;

        ErrorMessage = null;

        // The trimmed name is what gets sent, so a name of only spaces fails the check below.
        var name = NewChannelName.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            ErrorMessage = LanguageManager.GetTranslatedText("Channel Name Required");
            return;
        }

        // Probe first and use the gateway's own answer for the endpoint. A correction is
        // only applied with the operator's say-so.
        await EnsureProbedAsync();

        var verifiedEndpoint = TestResult?.NormalizedBaseUrl ?? ProbeNormalizedBaseUrl;
        // The comparison ignores case, so an endpoint that differs only in letter case raises no
        // prompt and the typed URL is kept.
        if (!string.IsNullOrEmpty(verifiedEndpoint)
            && !string.Equals(verifiedEndpoint, NewChannelBaseUrl, StringComparison.OrdinalIgnoreCase))
        {
            var adopt = LanguageManager.GetTranslatedText("Adopt");
            var prompt = string.Format(
                LanguageManager.GetTranslatedText("The gateway normalised the endpoint from {0} to {1}. Save the normalised endpoint?"),
                NewChannelBaseUrl,
                verifiedEndpoint);
            var apply = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText("Endpoint Normalised"),
                prompt,
                adopt,
                isDestructive: false);
            // Any answer other than an explicit true keeps the URL the operator typed.
            if (apply == true)
                NewChannelBaseUrl = verifiedEndpoint;
        }

        try
        {
            List<string> models;
            if (NewChannelUseAllModels)
            {
                // An empty model list is how the request expresses all-models mode. It also makes
                // models.FirstOrDefault() null in the later verification call.
                models = new List<string>();
            }
            else
            {
                var selectedModels = DiscoveredModels
                    .Where(m => m.IsSelected)
                    .Select(m => m.Name)
                    .ToList();

                // Picked discovered models take precedence. ConfiguredOtherModels is consulted
                // only when none are ticked.
                var fallback = selectedModels.Count > 0
                    ? (IEnumerable<string>)selectedModels
                    : ConfiguredOtherModels();

                // Distinct uses the default string comparer, so names differing only in case both
                // survive.
                var source = fallback
                    .Distinct()
                    .ToList();

                if (source.Count == 0)
                {
                    ErrorMessage = LanguageManager.GetTranslatedText("Add at least one model or use all models mode.");
                    return;
                }

                models = source;
            }

            var createRequest = new CreateChannelRequest
            {
                Name = name,
                ChannelType = provider.ChannelType,
                ApiKey = string.IsNullOrWhiteSpace(NewChannelApiKey) ? string.Empty : NewChannelApiKey.Trim(),
                BaseUrl = string.IsNullOrWhiteSpace(NewChannelBaseUrl) ? null : NewChannelBaseUrl.Trim(),
                Models = models,
                Priority = NewChannelPriority,
                Weight = NewChannelWeight,
                Enabled = true,
                RateMultiplier = NewChannelRateMultiplier,
                BillingStructure = NewChannelBillingStructure,
                BalanceSource = NewChannelBalanceSource,
                OssBillingKind = NewChannelBalanceSource == AiGatewayEntities.BalanceSourceOfficialPlan
                    ? NewChannelOssBillingKind
                    : null,
                SubscriptionExpiresAt = string.IsNullOrWhiteSpace(NewChannelSubscriptionExpiresAt)
                    ? null
                    : NewChannelSubscriptionExpiresAt
            };

            // The lease is captured after the request is fully built. Any early return before this
            // point leaves no lease behind.
            var lease = AiGatewayWriteGate.CaptureLease();

            if (!await DiscardPendingDrafts(lease))
                return;

            // An injected create delegate, when set, replaces the admin client call.
            var created = await (_createChannel?.Invoke(createRequest) ?? AiGatewayAdminClient.CreateChannelAsync(createRequest, lease));

            // The account is bound only if the lease still commits. Creation itself has already
            // happened either way.
            if (CommitLease(lease))
                await BindAccountOnCreateAsync(created.Id, lease);

            // The quota is a separate write after creation. If it fails, it only sets
            // ChannelCreatedQuotaFailed and does not undo the channel.
            if (NewChannelQuotaType != AiGatewayEntities.QuotaTypeNone)
            {
                var quotaRequest = new SetQuotaRequest
                {
                    QuotaType = NewChannelQuotaType,
                    QuotaLimit = NewChannelQuotaType switch
                    {
                        AiGatewayEntities.QuotaTypeUsd => (long)(NewChannelQuotaLimitUsd * 1_000_000),
                        AiGatewayEntities.QuotaTypeTokens => (long)NewChannelQuotaLimitUsd,
                        AiGatewayEntities.QuotaTypeRequests => (long)NewChannelQuotaLimitUsd,
                        _ => null
                    },
                    QuotaPeriod = NewChannelQuotaType != AiGatewayEntities.QuotaTypeUnlimited
                        ? NewChannelQuotaPeriod
                        : null
                };

                try
                {
                    // Gate-checked: a lease the runtime has since replaced must not stage a limit
                    // on that replacement's channel.
                    if (!CommitLease(lease))
                        return;

                    await (_setAdminQuota?.Invoke(created.Id, quotaRequest)
                        ?? AiGatewayAdminClient.SetQuotaAsync(created.Id, quotaRequest, lease));
                }
                catch (AiGatewayAdminException exception)
                    when (exception.Kind is AiGatewayAdminErrorKind.VipRequired
                          or AiGatewayAdminErrorKind.FeatureRequiresUpgrade
                          or AiGatewayAdminErrorKind.WriteGateBlocked)
                {
                    // The channel above already exists and cannot be rolled back.
                    ChannelCreatedQuotaFailed = exception.WriteBlockReason is { } reason
                        ? AiGatewayGatePrompt.Text(reason)
                        : LanguageManager.GetTranslatedText("Sign in to VelraNo Pro before changing gateway configuration.");
                }
                catch (Exception exception)
                {
                    ChannelCreatedQuotaFailed = exception.Message;
                    DebugLog.Log($"[AI Gateway] Post-create quota save failed: {exception.Message}");
                }
            }

            // These are recorded before verification. A later failed verification still leaves
            // them set for the onboarding retry path at the top of this method.
            LastCreatedChannelId = created.Id;
            LastCreatedChannelName = created.Name;
            IsChannelCreatedBannerVisible = false;

            await ApplyAdvancedImageChannelOptionAsync();

            // A false result stops here without applying the destination.
            if (!await CommitAndVerifyChannelAsync(created.Id, models.FirstOrDefault(), provider.PrimaryProtocol, lease))
                return;

            ApplyChannelDestination(created.Id, ChannelDestination);
        }
        catch (AiGatewayAdminException exception)
        {
            // Only admin-client failures are caught here. Other exception types propagate to the
            // caller.
            ErrorMessage = IsEndpointUnverified(exception)
                ? LanguageManager.GetTranslatedText("The endpoint could not be verified - retest the upstream and adjust the base URL, then try again.")
                : exception.Message;
            DebugLog.Log("[AI Gateway] Create channel failed: " + exception.Message);
        }
    }

    /// <summary>
    /// The explicit values make Untested the default (zero) state.
    /// </summary>
    public enum AuthState
    {
        Untested = 0,
        Valid = 1,
        Invalid = 2,
    }
}
