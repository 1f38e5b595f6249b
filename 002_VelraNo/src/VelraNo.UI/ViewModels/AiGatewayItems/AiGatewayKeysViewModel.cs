/*
 * View model logic for the AI gateway keys page. It rebuilds the key list from token, channel and
 * subscription-account sources, then enriches it with usage and trends, and ends by restoring the
 * selection through UpdateAccessKeysState. WaitForCreatedTokenAsync relies on RefreshKeysAsync to
 * find a newly created key by exact name. RecomputeGateLeaseAsync decides whether creation is
 * blocked by counting non-system tokens. RevokeKeyAsync asks for confirmation, revokes, then
 * refreshes. Failures in the secondary lookups are logged and swallowed, so the list still loads
 * with less detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>
    /// Keys management page.
    /// </summary>
    public partial class AiGatewayKeysViewModel : ViewModelBase
    {
        /// <summary>
        /// Loads key usage and trends in parallel. Failures are only logged and do not set
        /// <see cref="ErrorMessage"/>; the key list state is refreshed afterwards either way.
        /// </summary>
        private async Task EnrichAccessKeyBreakdownsAsync(List<string> stored, List<string> channels, AiRoutingPolicy policy, string selectedTokenId)
        {
            try
            {
                // Both tasks run at the same time; awaiting WhenAll rethrows one inner exception,
                // and the other task may already have applied its data.
                await Task.WhenAll(
                    ApplyAccessKeyTokenUsageAsync(stored, channels, policy),
                    ApplyAccessKeyTrendsAsync());
            }
            catch (Exception ex)
            {
                DebugLog.Log($"[WARN] AiGatewayKeysViewModel.EnrichAccessKeyBreakdowns: {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
            }

            UpdateAccessKeysState(selectedTokenId);
        }

        private async Task RefreshKeysAsync()
        {
            IsLoading = true;
            ErrorMessage = null;
            try
            {
                try
                {
                    // Only a failure here aborts the whole refresh, because it falls to the outer
                    // catch before Keys is cleared, so the old list stays in place.
                    var tokens = await TokenSource();

                    var channelNames = new Dictionary<string, string>();
                    // Channel names are optional; if the lookup fails, the dictionary may be empty
                    // or only partly filled, and items show no names for the missing channels.
                    try
                    {
                        foreach (var channel in await ChannelSource())
                        {
                            // Assigning through the indexer means a duplicate channel id keeps the
                            // last name instead of throwing, as Add would.
                            channelNames[channel.Id] = channel.Name;
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[WARN] AiGatewayKeysViewModel.RefreshKeysAsync (channels): {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
                    }

                    var accountNames = new Dictionary<string, string>();
                    try
                    {
                        foreach (var account in await SubscriptionAccountSource())
                        {
                            // Accounts without an id are skipped because they cannot serve as a
                            // dictionary key.
                            if (!string.IsNullOrEmpty(account.Id))
                            {
                                accountNames[account.Id] = FormatSubscriptionAccountName(account);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"[WARN] AiGatewayKeysViewModel.RefreshKeysAsync (subscription accounts): {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
                    }

                    var bindings = UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings;
                    // A HashSet collapses duplicate key ids, so a key bound to two clients counts
                    // once, and it makes the membership test below cheap.
                    var boundTokenIds = bindings.Values
                        .Select(binding => binding.KeyId)
                        .Where(id => !string.IsNullOrEmpty(id))
                        .ToHashSet();
                    // System tokens never count. For example, a bound system token, a bound user
                    // token and an unbound user token give a count of 1.
                    _boundKeyCount = tokens.Count(token => !token.IsSystem && boundTokenIds.Contains(token.Id));

                    Keys.Clear();
                    foreach (var item in ToItems(tokens, bindings, accountNames))
                    {
                        // Every item shares the same dictionary instance rather than getting its
                        // own copy.
                        item.ChannelNameLookup = channelNames;
                        Keys.Add(item);
                    }
                    OnPropertyChanged(nameof(Keys));
                    // Passes empty lists and a fresh default policy; the selection falls back to
                    // an empty string when _tokenId is null.
                    await EnrichAccessKeyBreakdownsAsync(new List<string>(), new List<string>(), new AiRoutingPolicy(), _tokenId ?? string.Empty);
                }
                catch (Exception ex)
                {
                    // Only an AiGatewayAdminException flagged IsSilentForSubPage keeps the message
                    // off the page; every exception is still logged.
                    if (ex is not AiGatewayAdminException adminException || !adminException.IsSilentForSubPage)
                    {
                        ErrorMessage = ex.Message;
                    }
                    DebugLog.Log($"[WARN] AiGatewayKeysViewModel.RefreshKeysAsync: {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
                }
            }
            finally
            {
                IsLoading = false;
                // Sits in the finally block so the loading flag clears and is announced even when
                // the refresh failed.
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        private async Task LoadSubscriptionAccountsAsync()
        {
            try
            {
                var accounts = await AiGatewayAdminClient.GetSubscriptionAccountsAsync();
                // Applies the same rule as RefreshKeysAsync: accounts without an id are dropped.
                _subscriptionAccounts = accounts.Where(account => !string.IsNullOrEmpty(account.Id)).ToList();
            }
            catch (Exception ex)
            {
                // On failure the list is reset to empty, so the section below is hidden instead of
                // showing stale accounts.
                _subscriptionAccounts = new List<SubscriptionAccount>();
                DebugLog.Log("[WARN] AiGatewayKeysViewModel.LoadSubscriptionAccountsAsync: " + ex.Message, DebugLog.NetworkCategory, DebugLog.ContextGui);
            }

            HasSubscriptionAccountSection = _subscriptionAccounts.Count > 0;
        }

        private async Task<bool> WaitForCreatedTokenAsync(string requestName)
        {
            if (string.IsNullOrWhiteSpace(requestName))
                return false;

            // Matches the first non-system key whose name equals the request exactly, using an
            // ordinal, case-sensitive comparison.
            var createdToken = Keys.FirstOrDefault(key =>
                !key.IsSystem &&
                string.Equals(key.Name, requestName, StringComparison.Ordinal));
            if (createdToken != null)
            {
                SelectKey(createdToken);
                // Returns true only if selecting the key left the page in both adding and editing
                // mode.
                return IsAddingKey && IsEditingKey;
            }

            // One refresh and one retry only, with no polling loop, so a token that appears later
            // is not found.
            await RefreshKeysAsync();
            createdToken = Keys.FirstOrDefault(key =>
                !key.IsSystem &&
                string.Equals(key.Name, requestName, StringComparison.Ordinal));
            if (createdToken != null)
            {
                SelectKey(createdToken);
                return IsAddingKey && IsEditingKey;
            }

            return false;
        }

        /// <summary>
        /// Applies the given write gate lease, blocking creation when the free key limit is reached.
        /// </summary>
        private async Task<bool> RecomputeGateLeaseAsync(AiGatewayWriteGate.Lease lease)
        {
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            var keyCountExceeded = false;
            // The key count is checked only when neither the VIP gate is allowed nor login is
            // required; otherwise keyCountExceeded stays false.
            if (!AiGatewayUiSafety.IsVipGateAllowed && !AiGatewayUiSafety.IsLoginRequired)
            {
                try
                {
                    var tokens = await TokenSource();
                    // The limit is three user keys: with three non-system tokens, 3 >= 3 and
                    // creation is blocked.
                    keyCountExceeded = tokens.Count(t => !t.IsSystem) >= 3;
                }
                catch (Exception ex)
                {
                    // If the token fetch fails, the count is treated as not exceeded, so the lease
                    // is not blocked for this reason.
                    DebugLog.Log($"[WARN] AiGatewayKeysViewModel.RecomputeGateLeaseAsync: {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
                }
            }
            return ApplyLeaseState(AiGatewayWriteGate.EvaluateLease(lease, false, false, keyCountExceeded));
        }

        [CommunityToolkit.Mvvm.Input.RelayCommand]
        private async Task RevokeKeyAsync(string id)
        {
            var confirmed = await _dialogService.ShowConfirmation(
                LanguageManager.GetTranslatedText(VelraNo.Resources.Enums.AiGatewayKeys.Revoke),
                LanguageManager.GetTranslatedText(VelraNo.Resources.Enums.AiGatewayKeys.RevokeConfirmDescription),
                LanguageManager.GetTranslatedText(VelraNo.Resources.Enums.AiGatewayKeys.Revoke),
                true);
            // A dismissed dialog (null) is treated the same as a refusal.
            if (confirmed != true)
            {
                return;
            }

            ErrorMessage = null;
            try
            {
                await AiGatewayAdminClient.RevokeKeyAsync(id);
                // RefreshKeysAsync handles its own errors, so this catch mainly sees failures of
                // the revoke call.
                await RefreshKeysAsync();
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                DebugLog.Log($"[WARN] AiGatewayKeysViewModel.RevokeKeyAsync({id}): {ex.Message}", DebugLog.NetworkCategory, DebugLog.ContextGui);
            }
        }
    }
}
