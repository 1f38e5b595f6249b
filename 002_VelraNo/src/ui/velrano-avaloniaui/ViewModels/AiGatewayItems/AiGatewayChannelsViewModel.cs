/*
 * Edits and saves AI gateway channels, tests a new channel's credentials, and saves per-model
 * pricing rows. Each write takes a write-gate lease and sends it with the admin client call.
 * UI-bound flags and results are set on the Avalonia UI thread. Editing runs in a fixed order:
 * validate the fields, confirm any base URL change, update the channel, update the quota only if
 * it changed, then reload the channel list.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    /// <summary>
    /// Multiplies a USD amount into the integer unit the daily-cap quota is sent in. For example,
    /// 2.5 USD becomes 2,500,000.
    /// </summary>
    private const double MicrosToUsd = 1000000.0;

    /// <summary>
    /// Sends the provider type, base URL and API key with no model. Blank fields go as empty
    /// strings and other fields are trimmed. The outcome is stored in TestResult, which
    /// SaveChannelEditAsync later reads for its base URL check.
    /// </summary>
    private async Task TestNewChannelAsync(CancellationToken cancellationToken)
    {
        var provider = SelectedProvider?.Provider;
        // With no provider selected there is nothing to test, so IsTesting is never set.
        if (provider == null) return;
        await Dispatcher.UIThread.InvokeAsync(() => IsTesting = true);
        try
        {
            // The inner try handles failures and the outer finally clears IsTesting on every exit,
            // including cancellation.
            try
            {
                var request = new TestChannelRequest
                {
                    ChannelType = provider.ChannelType,
                    BaseUrl = string.IsNullOrWhiteSpace(NewChannelBaseUrl) ? string.Empty : NewChannelBaseUrl.Trim(),
                    ApiKey = string.IsNullOrWhiteSpace(NewChannelApiKey) ? string.Empty : NewChannelApiKey.Trim(),
                    Model = null
                };
                var result = await AiGatewayAdminClient.TestChannelAsync(request, AiGatewayWriteGate.CaptureLease());
                // Cancellation is only checked after the request returns. A cancelled test
                // finishes the call but drops its result, and the empty catch below swallows it
                // without showing an error.
                cancellationToken.ThrowIfCancellationRequested();
                await Dispatcher.UIThread.InvokeAsync(() => TestResult = result);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The user sees a translated message chosen from the exception. Only the log gets
                // the raw exception text.
                await Dispatcher.UIThread.InvokeAsync(() => ErrorMessage = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(ex)));
                DebugLog.Log($"{Strings.AiGateway_Channel_TestFailed}: {ex.Message}", Strings.AiGateway_LogTagAuth, Strings.AiGateway_LogKindError);
            }
        }
        finally
        {
            await Dispatcher.UIThread.InvokeAsync(() => IsTesting = false);
        }
    }

    private async Task RunChannelOperationAsync()
    {
        // Guards against re-entry. A call made while a save is running returns at once without
        // saving.
        if (IsChannelOperationBusy) return;
        IsChannelOperationBusy = true;
        try
        {
            await SaveChannelEditAsync();
        }
        finally
        {
            IsChannelOperationBusy = false;
        }
    }

    [RelayCommand]
    private async Task SaveChannelEditAsync()
    {
        // Clears the previous error so that a successful save shows none.
        ErrorMessage = null;
        if (string.IsNullOrWhiteSpace(EditName))
        {
            ErrorMessage = LanguageManager.GetTranslatedText(Strings.AiGateway_Channel_NameRequired);
            return;
        }

        var name = EditName.Trim();
        if (string.IsNullOrWhiteSpace(EditBaseUrl))
        {
            ErrorMessage = LanguageManager.GetTranslatedText(Strings.AiGateway_Channel_BaseUrlRequired);
            return;
        }

        // Save-time intent confirmation: destination drift requires an explicit
        // second confirmation before the host ever sees the base URL.
        var normalizedTestUrl = TestResult?.NormalizedBaseUrl;
        // The comparison ignores case, so a URL that differs from the tested one only in letter
        // case raises no prompt.
        if (!string.IsNullOrEmpty(normalizedTestUrl)
            && !string.Equals(normalizedTestUrl, EditBaseUrl, StringComparison.OrdinalIgnoreCase))
        {
            var title = LanguageManager.GetTranslatedText(Strings.AiGateway_Channel_DestinationChanged);
            var message = string.Format(
                LanguageManager.GetTranslatedText(Strings.AiGateway_Channel_UseTestedBaseUrlExplain),
                EditBaseUrl, normalizedTestUrl);
            var useTested = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText(Strings.AiGateway_Channel_UseTestedBaseUrl),
                message,
                title);
            // Only an explicit yes switches to the tested URL. A no or a dismissed dialog keeps
            // the typed URL and the save goes on.
            if (useTested == true)
                EditBaseUrl = normalizedTestUrl;
        }

        try
        {
            List<string> models;
            if (EditUseAllModels)
            {
                // In all-models mode an empty model list is sent, and no models are added to the
                // index later.
                models = new List<string>();
            }
            else
            {
                models = EditDiscoveredModels.Where(c => c.IsSelected).Select(c => c.Name).ToList();
                // Nothing explicitly selected: persist the complete loaded
                // candidate set rather than an empty allow-list.
                IEnumerable<string> candidates = models.Count <= 0 ? GetEffectiveModelSelection() : models;
                // Removes duplicates before the empty check. If both the selection and the
                // fallback are empty, the save stops with an error.
                models = candidates.Distinct().ToList();
                if (models.Count == 0)
                {
                    ErrorMessage = LanguageManager.GetTranslatedText(Strings.AiGateway_Model_NoneSelected);
                    return;
                }
            }

            // The API key is trimmed and sent as null when blank. The base URL is sent untrimmed.
            // The OSS billing kind and the subscription expiry are only filled in when their
            // balance source or billing structure applies.
            var updateRequest = new UpdateChannelRequest
            {
                Name = name,
                ApiKey = string.IsNullOrWhiteSpace(EditApiKey) ? null : EditApiKey.Trim(),
                BaseUrl = string.IsNullOrWhiteSpace(EditBaseUrl) ? null : EditBaseUrl,
                Models = models,
                Priority = EditPriority,
                Weight = EditWeight,
                Enabled = EditEnabled,
                RateMultiplier = EditRateMultiplier,
                BillingStructure = EditBillingStructure,
                BalanceSource = EditBalanceSource,
                // Oss sub-kind.
                OssBillingKind = EditBalanceSource == BalanceSources.Oss ? EditOssBillingKind : null,
                // Subscription expiry — valid only for token_subscription and coding.
                SubscriptionExpiresAt = (EditBillingStructure == BillingStructures.TokenSubscription
                    || EditBillingStructure == BillingStructures.Coding)
                    ? (string.IsNullOrWhiteSpace(EditSubscriptionExpiresAt)
                        ? null : EditSubscriptionExpiresAt)
                    : null
            };

            // The runtime check runs before the lease is captured, so the lease reflects its
            // result. If CommitLease refuses, the method returns with no error message and the
            // editor stays open.
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            var lease = AiGatewayWriteGate.CaptureLease();
            if (!CommitLease(lease)) return;
            // An injected delegate, when set, replaces the admin client call, for example in
            // tests. EditingChannelId is assumed to be set while editing.
            await (_updateChannel ?? ((id, request) => AiGatewayAdminClient.UpdateChannelAsync(id, request, lease)))(EditingChannelId!, updateRequest);

            var quotaType = EditQuotaType;
            // The quota is only sent when its type, limit or period differs from the saved values.
            if (quotaType != _savedQuotaType || EditQuotaLimitUsd != _savedQuotaLimitUsd || EditQuotaPeriod != _savedQuotaPeriod)
            {
                // Only DailyCap is scaled by MicrosToUsd. FiveHour and Weekly cast the entered
                // value directly, dropping any fraction, so 3.7 becomes 3. Balance, Unlimited and
                // any other type send no limit.
                long? microLimit = quotaType switch
                {
                    QuotaTypes.DailyCap => (long)(EditQuotaLimitUsd * MicrosToUsd),
                    QuotaTypes.FiveHour => (long)EditQuotaLimitUsd,
                    QuotaTypes.Weekly => (long)EditQuotaLimitUsd,
                    QuotaTypes.Balance => null,
                    QuotaTypes.Unlimited => null,
                    _ => null
                };
                var quotaRequest = new SetQuotaRequest
                {
                    QuotaType = quotaType,
                    QuotaLimit = microLimit,
                    QuotaPeriod = quotaType == QuotaTypes.Balance ? null : EditQuotaPeriod
                };
                try
                {
                    // A refused lease here returns after the channel itself was updated, so the
                    // editor stays open and the list is not reloaded.
                    if (!CommitLease(lease)) return;
                    await (_setAdminQuota ?? ((id, request) => AiGatewayAdminClient.SetQuotaAsync(id, request, lease)))(EditingChannelId!, quotaRequest);
                }
                catch (AiGatewayAdminException qex) when (qex.Kind is AiGatewayAdminErrorKind.VipRequired or AiGatewayAdminErrorKind.FeatureRequiresUpgrade or AiGatewayAdminErrorKind.WriteGateBlocked)
                {
                    // Quota errors caused by tier or write-gate limits are only logged. The
                    // channel save still counts as successful and the editor closes.
                    DebugLog.Log($"{Strings.AiGateway_Channel_QuotaSkipped}: {qex.Kind}{Strings.AiGateway_Channel_QuotaSkipped_Suffix}{qex.WriteBlockReason}{Strings.AiGateway_Channel_QuotaSkipped_Suffix2}", Strings.AiGateway_LogTagGrant, Strings.AiGateway_LogKindError);
                }
                catch (AiGatewayAdminException cap) when (cap.Kind is AiGatewayAdminErrorKind.ChannelLimitReached or AiGatewayAdminErrorKind.KeyLimitReached)
                {
                    // A limit error is shown to the user, but the save still continues: the editor
                    // closes and the list reloads.
                    ErrorMessage = cap.Message;
                }
            }

            // Only reached once the update succeeded. Any other exception goes to the outer catch
            // and leaves the editor open.
            IsEditingChannel = false;
            await LoadChannelsAsync();
            if (models.Count > 0)
            {
                // This call is not awaited. When there is no channel id, a pending resource name
                // is used in its place.
                AddModelsToIndexAsync(EditingChannelId ?? Strings.Common_PendingResourceName, models);
            }
        }
        catch (Exception ex)
        {
            // Unlike the test path, this shows the raw exception message rather than a translated
            // key.
            ErrorMessage = ex.Message;
            DebugLog.Log($"{Strings.AiGateway_Channel_UpdateFailed}{EditingChannelId}{Strings.Common_KeyDetails}{ex.Message}", Strings.AiGateway_LogTagGrant, Strings.AiGateway_LogKindError);
        }
    }

    [RelayCommand]
    private async Task SaveModelPricingRowAsync(AiModelPricingRowViewModel? row)
    {
        // Ignores null rows, rows already saving, and rows from a channel other than the one being
        // edited. The channel ids are compared by ordinal.
        if (row == null
            || row.IsSaving
            || !string.Equals(row.ChannelId, EditingChannelId, StringComparison.Ordinal))
            return;

        // Costs are parsed before the editability check, so a row that cannot be edited inline can
        // still show a parse error.
        if (!AiGatewayModelPricingPresentation.TryParseCost(row.InputText, out var input)
            || !AiGatewayModelPricingPresentation.TryParseCost(row.OutputText, out var output))
        {
            row.ErrorText = LanguageManager.GetTranslatedText(Strings.AiGateway_Pricing_Invalid);
            return;
        }
        if (!row.IsInlineEditable) return;

        row.IsSaving = true;
        row.ErrorText = null;
        ModelPricingNotice = null;

        try
        {
            var lease = AiGatewayWriteGate.CaptureLease();
            // A row with no pricing record creates one with new components. Otherwise the existing
            // components are updated with the new input and output costs.
            if (row.Pricing == null)
            {
                await (_createPricing ?? AiGatewayAdminClient.CreatePricingAsync)(new CreateAiPricingRequest
                {
                    Provider = row.Provider,
                    Model = row.Model,
                    InputCostPer1M = input,
                    OutputCostPer1M = output,
                    Components = AiGatewayModelPricingPresentation.BuildNewComponents(input, output)
                }, lease);
            }
            else
            {
                await (_updatePricing ?? AiGatewayAdminClient.UpdatePricingAsync)(row.Pricing.Id, new UpdateAiPricingRequest
                {
                    InputCostPer1M = input,
                    OutputCostPer1M = output,
                    Components = AiGatewayModelPricingPresentation.BuildComponentUpdate(
                        row.Pricing.Components, input, output)
                }, lease);
            }

            await RefreshModelPricingForCurrentChannelAsync();
            // The success notice only appears when the refresh reported no pricing error.
            if (ModelPricingError == null)
                ModelPricingNotice = LanguageManager.GetTranslatedText(Strings.AiGateway_ModelMapping_Updated);
        }
        catch (Exception ex)
        {
            row.ErrorText = LanguageManager.GetTranslatedText(AiGatewayUiSafety.AdminErrorKey(ex));
            // Only the exception type name is logged, not its message.
            DebugLog.Log($"{Strings.AiGateway_ModelMapping_UpdateFailed}{row.Model}{Strings.Common_KeyDetails}{ex.GetType().Name}", Strings.AiGateway_LogTagAuth, Strings.AiGateway_LogKindError);
        }
        finally
        {
            // Clears the saving flag on every path so the row can be saved again.
            row.IsSaving = false;
        }
    }
}
