/*
 * Pairs a token id with the channel ids it may use and turns that list into a lookup set, where
 * null means no channel restriction applies.
 */
using System;
using System.Collections.Generic;
using VelraNo.Helpers;

namespace VelraNo.Models
{
    public sealed class AiGatewayKeyAllowlist
    {
        public AiGatewayKeyAllowlist(string tokenId, List<string> allowedChannels)
        {
            TokenId = tokenId;
            AllowedChannels = allowedChannels;
        }

        public string TokenId { get; }

        public List<string> AllowedChannels { get; }

        /// <summary>
        /// Null when no channel restriction applies (null/empty list or the allow-all sentinel);
        /// otherwise the allowed channel ids.
        /// </summary>
        public HashSet<string> RestrictedChannelIds
        {
            get
            {
                if (AllowedChannels is null || AllowedChannels.Count == 0)
                {
                    return null;
                }
                // The sentinel anywhere in the list lifts the restriction. For example, a list
                // holding the sentinel and "a" returns null, and "a" is ignored.
                if (AllowedChannels.Contains(AiGatewayScope.ApiKeyAllowAllSentinel))
                {
                    return null;
                }
                // A new set is built on every read. It uses ordinal comparison, so ids match
                // case-sensitively, and duplicate list entries collapse into one.
                return new HashSet<string>(AllowedChannels, StringComparer.Ordinal);
            }
        }
    }
}
