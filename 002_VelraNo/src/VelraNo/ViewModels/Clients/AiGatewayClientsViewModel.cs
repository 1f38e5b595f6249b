/*
 * Helper context classes let the clients view model carry state into async apply and verify steps
 * and into LINQ predicates. ClientSetupContext connects a client card inside an
 * AiGatewayConnectService scope, then stores the token id and written model in the two
 * per-client-kind dictionaries on jtk. KeyRebindContext instead updates an existing key and
 * reconciles its channel mappings; its VerifyAsync then re-reads the token list to check that the
 * policy and channels took effect. The small match classes hold one value each and compare tokens,
 * cards or channels by ordinal string equality. ReloadAndReselectAsync reloads and then restores a
 * selection while a client is being set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientsViewModel : ViewModelBase
{
    private sealed partial class ClientSetupContext
    {
        /// <summary>
        /// Busy is set and the message cleared before any awaited call. If the check on jtk.jsw
        /// fails, busy is cleared and Failed is returned with no message shown.
        /// </summary>
        internal async Task<AiGatewayBatchClientApplyResult> ApplyAsync()
        {
            jtf.IsBusy = true;
            jtf.SetMessage(null, AiClientMessageLevel.Neutral);
            if (!await jtk.jsw.A(1, jtk.jta))
            {
                jtf.IsBusy = false;
                return AiGatewayBatchClientApplyResult.Failed;
            }

            // The object returned by AiGatewayConnectService.A is disposed when the block ends, on
            // every return path inside it.
            using (AiGatewayConnectService.A(jtk.jta))
            {
                AiClientActionResult result = await jtf.ConnectAsync(jth, jti);
                if (!result.Success)
                {
                    jtf.IsBusy = false;
                    // A null Detail falls back to a text built by B from a fixed prefix, the
                    // card's I18nPrefix and a fixed suffix.
                    jtf.SetMessage(result.Detail ?? AiGatewayClientsViewModel.B(string.Concat(daa.eqy.aGO(), jtf.I18nPrefix, daa.eqy.cZo())), false);
                    return AiGatewayBatchClientApplyResult.Failed;
                }

                await AiGatewayClientsViewModel.A(jtf, result, jtj);
                // A blank TokenId leaves any earlier entry for this client kind in place.
                // WrittenModel is always stored, even when null.
                if (!string.IsNullOrWhiteSpace(result.TokenId))
                {
                    jtk.jtb[jtf.ClientKind] = result.TokenId;
                }

                jtk.jtc[jtf.ClientKind] = result.WrittenModel;
                jtf.SetMessage(result.Detail ?? AiGatewayClientsViewModel.B(string.Concat(daa.eqy.aGO(), jtf.I18nPrefix, daa.eqy.cZO())), true);
                return AiGatewayBatchClientApplyResult.Succeeded(result.TokenId);
            }
        }
    }

    /// <summary>
    /// Rebinds an existing key and reuses all state held by its Setup context.
    /// </summary>
    private sealed class KeyRebindContext
    {
        /// <summary>
        /// Null means reconciliation returned no warning. VerifyAsync treats any non-null value as
        /// not applied.
        /// </summary>
        public string ReconcileWarning;

        public ClientSetupContext Setup;

        /// <summary>
        /// On success IsBusy stays true; only the failure paths here and VerifyAsync clear it.
        /// </summary>
        internal async Task<AiGatewayBatchClientApplyResult> ApplyAsync()
        {
            Setup.jtf.IsBusy = true;
            Setup.jtf.SetMessage(null, AiClientMessageLevel.Neutral);
            try
            {
                // Same awaited check as in ClientSetupContext.ApplyAsync, but with 0 as the first
                // argument.
                if (!await Setup.jtk.jsw.A(0, Setup.jtk.jta))
                {
                    Setup.jtf.IsBusy = false;
                    return AiGatewayBatchClientApplyResult.Failed;
                }

                using (AiGatewayConnectService.A(Setup.jtk.jta))
                {
                    // The key is updated before mappings are reconciled. The dictionaries change
                    // only after both calls return, so an exception from either leaves them
                    // untouched.
                    await AiGatewayAdminClient.UpdateKeyAsync(Setup.jtg.Id, AiGatewayClientsViewModel.A(Setup.jtg, Setup.jtk.jsy), Setup.jtk.jta);
                    ReconcileWarning = await AiGatewayConnectService.ReconcileClientMappingsForChannelsAsync(Setup.jtg.Id, Setup.jtf.ClientKind, Setup.jtk.jsy.ChannelIds);
                    Setup.jtk.jtb[Setup.jtf.ClientKind] = Setup.jtg.Id;
                    // The stored model comes from a lookup by client kind and is null when that
                    // lookup returns null.
                    Setup.jtk.jtc[Setup.jtf.ClientKind] = AiGatewayClientsViewModel.a(Setup.jtf.ClientKind)?.LastWrittenModel;
                    return AiGatewayBatchClientApplyResult.Succeeded(Setup.jtg.Id);
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes a failure message on the card instead of propagating.
                Setup.jtf.IsBusy = false;
                Setup.jtf.SetMessage(AiGatewayClientsViewModel.A(ex), false);
                return AiGatewayBatchClientApplyResult.Failed;
            }
        }

        internal async Task<bool> VerifyAsync()
        {
            try
            {
                List<TokenInfo> tokens = await Setup.jtk.jsw.jof();
                // Picks the first listed token that Setup.A accepts.
                TokenInfo token = tokens.FirstOrDefault(Setup.A);
                // All four checks must hold. A null AllowedChannels counts as empty. SequenceEqual
                // is order-sensitive, so allowed ["x","y"] against selected ["y","x"] gives false.
                bool alreadyApplied = ReconcileWarning == null
                    && token != null
                    && AiGatewayClientsViewModel.A(token.RoutingPolicy, Setup.jtk.jsy)
                    && (token.AllowedChannels ?? new List<string>()).SequenceEqual(Setup.jtk.jsy.ChannelIds, StringComparer.Ordinal);
                Setup.jtf.IsBusy = false;
                if (alreadyApplied)
                {
                    Setup.jtf.SetMessage(AiGatewayClientsViewModel.B(daa.eqy.cze()), true);
                }

                return alreadyApplied;
            }
            catch (Exception ex)
            {
                // A failed token read is only logged and reported as not applied; the card message
                // is left unchanged.
                Setup.jtf.IsBusy = false;
                DebugLog.Log(daa.eqy.DGZ() + Setup.jtg.Id + daa.eqy.auM() + ex.Message, daa.eqy.DGy(), daa.eqy.CWy());
                return false;
            }
        }
    }

    private sealed class ClientKindMatch
    {
        public A.E KindSource;

        /// <summary>
        /// Compares with == on the kind produced by KindSource.a().
        /// </summary>
        internal bool Matches(AiGatewayClientCardViewModel card)
        {
            return card.ClientKind == KindSource.a();
        }
    }

    private sealed class SetupReceiptBuilder
    {
        public AiGatewayClientsViewModel Owner;

        public AiRoutingPolicy Policy;

        public IReadOnlyDictionary<string, AiGatewayConnectService.SetupModelChoice> ModelChoices;

        internal string ResolveChannelName(string channelId)
        {
            ChannelIdMatch match = new ChannelIdMatch();
            match.ChannelId = channelId;
            // Falls back to the raw channel id when no row matches or the matching row has a null
            // name.
            return Owner.SetupRouteChannels.FirstOrDefault(match.Matches)?.Name ?? match.ChannelId;
        }

        internal AiGatewayClientSetupReceiptLine BuildLine(AiGatewayClientCardViewModel card)
        {
            // The ModelChoices indexer throws KeyNotFoundException if the card's client kind has
            // no entry.
            return new AiGatewayClientSetupReceiptLine(card.DisplayName, Owner.A(card, Policy, ModelChoices[card.ClientKind]));
        }
    }

    private sealed class ChannelIdMatch
    {
        public string ChannelId;

        internal bool Matches(AiGatewayRouteChannelRowViewModel row)
        {
            return row.Id == ChannelId;
        }
    }

    private sealed class ChannelSetMatch
    {
        /// <summary>
        /// Set lookup, so each test costs the same regardless of how many ids are selected.
        /// </summary>
        public HashSet<string> ChannelIds;

        internal bool Matches(AiGatewayRoutingConnectChannel channel)
        {
            return ChannelIds.Contains(channel.Id);
        }
    }

    /// <summary>
    /// Finds a card's key by name or by client kind, keeping only tokens that B accepts.
    /// </summary>
    private sealed class CardKeyMatch
    {
        public AiGatewayClientCardViewModel Card;

        internal bool MatchesName(TokenInfo token)
        {
            return string.Equals(token.Name, Card.KeyName, StringComparison.Ordinal) && AiGatewayClientsViewModel.B(token);
        }

        internal bool MatchesKind(TokenInfo token)
        {
            return string.Equals(token.ClientKind, Card.ClientKind, StringComparison.Ordinal) && AiGatewayClientsViewModel.B(token);
        }
    }

    private sealed class BindingKeyMatch
    {
        public AiGatewayClientBinding Binding;

        internal bool Matches(TokenInfo token)
        {
            return string.Equals(token.Id, Binding.KeyId, StringComparison.Ordinal) && AiGatewayClientsViewModel.B(token);
        }
    }

    private sealed class ClientKindNameMatch
    {
        public string ClientKind;

        internal bool Matches(AiGatewayClientCardViewModel card)
        {
            return string.Equals(card.ClientKind, ClientKind, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Bundles routing-apply state so that admin calls made through it share one write-gate lease.
    /// </summary>
    private sealed class RoutingApplyContext
    {
        public AiGatewayClientsViewModel Owner;

        public bool ReconcileMappings;

        public List<string> ChannelIds;

        public HashSet<string> SelectedChannelIds;

        public AiGatewayWriteGate.Lease Lease;

        public Func<RoutingSimulationRequest, Task<RoutingSimulationResponse>> SimulateRouting;

        /// <summary>
        /// Returns at once when ReconcileMappings is false. A warning or exception is only logged,
        /// so the routing apply goes on either way.
        /// </summary>
        internal async Task ReconcileMappingsAsync()
        {
            if (!ReconcileMappings)
            {
                return;
            }

            try
            {
                string warning = await Owner.ad_(Owner.jqj, Owner.jqk.ClientKind, ChannelIds);
                if (warning != null)
                {
                    DebugLog.Log(string.Concat(daa.eqy.DGz(), Owner.jqj, daa.eqy.DgA(), warning), daa.eqy.czf(), daa.eqy.CWy());
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log(string.Concat(daa.eqy.Dga(), ex.Message), daa.eqy.czf(), daa.eqy.CWy());
            }
        }

        internal bool IsSelected(AiChannel channel)
        {
            return SelectedChannelIds.Contains(channel.Id);
        }

        /// <summary>
        /// Passes the held Lease with the request to the admin client.
        /// </summary>
        internal Task<RoutingSimulationResponse> SimulateRoutingAsync(RoutingSimulationRequest request)
        {
            return AiGatewayAdminClient.SimulateRoutingAsync(request, Lease);
        }

        internal Task<TokenInfo> UpdateKeyAsync(string keyId, UpdateTokenRequest request)
        {
            return AiGatewayAdminClient.UpdateKeyAsync(keyId, request, Lease);
        }
    }

    /// <summary>
    /// Same lookups as CardKeyMatch plus lookup by bound key id, but filtered by a rather than B.
    /// </summary>
    private sealed class BoundKeyMatch
    {
        public AiGatewayClientBinding Binding;

        public AiGatewayClientCardViewModel Card;

        internal bool MatchesBoundId(TokenInfo token)
        {
            return string.Equals(token.Id, Binding.KeyId, StringComparison.Ordinal) && AiGatewayClientsViewModel.a(token);
        }

        internal bool MatchesName(TokenInfo token)
        {
            return string.Equals(token.Name, Card.KeyName, StringComparison.Ordinal) && AiGatewayClientsViewModel.a(token);
        }

        internal bool MatchesKind(TokenInfo token)
        {
            return string.Equals(token.ClientKind, Card.ClientKind, StringComparison.Ordinal) && AiGatewayClientsViewModel.a(token);
        }
    }

    private sealed class TokenIdMatch
    {
        public string TokenId;

        internal bool Matches(TokenInfo token)
        {
            // Exact ordinal id match with no further token filter.
            return string.Equals(token.Id, TokenId, StringComparison.Ordinal);
        }
    }

    internal async Task ReloadAndReselectAsync(string selectedId)
    {
        // The reload always runs and is awaited before the guard, so a skipped reselect still
        // leaves fresh data.
        await H();
        // Reselecting needs an active client setup, a non-null jpk and a non-blank id; otherwise
        // the method ends after the reload.
        if (!IsSettingUpClient || jpk == null || string.IsNullOrWhiteSpace(selectedId))
        {
            return;
        }

        // The mode is set before the selection, then h, k and K run in that order.
        jpk.SetMode(daa.eqy.yr());
        jpk.SetSelected(true, selectedId);
        h();
        k();
        K();
    }
}
