/*
 * Models the channel routing policy of a gateway key. AiRoutingPolicy is the JSON shape of a
 * policy. AiGatewayRouteChannelState is a read-only row describing one channel, and
 * AiGatewayRoutingPolicyDraft is an editable working copy. A draft is built from a TokenInfo plus
 * the candidate channels and allowances. It takes the key's saved policy, filtered to known
 * channels, or derives an order from AllowedChannels and channel Priority. Callers then use
 * SetMode, SetSelected and MoveChannel, read ChannelStates for display, and call ToRoutingPolicy
 * for the policy to save. The draft's methods keep at most one channel id while in ModeFixed.
 */
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public sealed class AiRoutingPolicy
{
	// the modes the key list names (AiGatewayTokenItem), as the gateway stores them
	public const string WeightedRandomMode = VelraNo.ViewModels.AiGatewayItems.AiGatewayRoutePlanModes.Balanced;
	public const string SpecifiedPriorityMode = VelraNo.ViewModels.AiGatewayItems.AiGatewayRoutePlanModes.Fixed;
	// the three modes, as AiGatewayRoutingPolicyDraft tells them apart (one channel / ordered / spread)
	public static string ModeFixed => daa.eqy.yr();
	public static string ModeFailover => daa.eqy.ys();
	public static string ModeBalanced => daa.eqy.yt();

	[JsonPropertyName("mode")]
	public string Mode { get; set; } = daa.eqy.yr();

	[JsonPropertyName("channelIds")]
	public List<string> ChannelIds { get; set; } = new();

	[JsonPropertyName("lowAllowanceThreshold")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public double? LowAllowanceThreshold { get; set; }

	// the channels a request falls back to (the admin client fills it from the priority order)
	public List<string>? DefaultChannels { get; set; }

	[JsonIgnore]
	public List<string> ChannelPriority => ChannelIds;
}

public sealed class AiGatewayRouteChannelState
{
	public string Id { get; init; } = daa.eqy.Px();

	public string Name { get; init; } = daa.eqy.Px();

	public string ChannelType { get; init; } = daa.eqy.Px();

	public string BaseUrl { get; init; } = daa.eqy.Px();

	public string DisplayStatus { get; init; } = daa.eqy.aqT();

	public bool Enabled { get; init; }

	public AiAllowance? PrimaryAllowance { get; init; }

	public IReadOnlyList<AiAllowance> SecondaryAllowances { get; init; } = Array.Empty<AiAllowance>();

	public int? PolicyRank { get; init; }

	/// <summary>
	/// A channel counts as selected exactly when the draft gave it a rank.
	/// </summary>
	public bool IsSelected => PolicyRank is not null;
}

public sealed class AiGatewayRoutingPolicyDraft
{
	/// <summary>
	/// Copied with ToList in the constructor, so later changes to the caller's sequences do not
	/// reach the draft.
	/// </summary>
	private readonly IReadOnlyList<AiChannel> channels;
	private readonly IReadOnlyList<AiAllowance> allowances;

	public string Mode { get; private set; }
	public List<string> OrderedChannelIds { get; private set; }
	public double LowAllowanceThreshold { get; set; }
	public bool IsLegacy { get; }

	public AiGatewayRoutingPolicyDraft(
		TokenInfo key,
		IEnumerable<AiChannel> channels,
		IEnumerable<AiAllowance> allowances,
		double defaultLowAllowanceThreshold = 0.1)
	{
		this.channels = channels.ToList();
		this.allowances = allowances.ToList();
		// True when the key has no saved policy and the order below is derived from
		// AllowedChannels instead.
		IsLegacy = key.RoutingPolicy is null;
		LowAllowanceThreshold = key.RoutingPolicy?.LowAllowanceThreshold ?? defaultLowAllowanceThreshold;

		var candidateIds = this.channels.Select(channel => channel.Id)
			.ToHashSet(StringComparer.Ordinal);
		if (key.RoutingPolicy is { } policy)
		{
			Mode = policy.Mode;
			// Saved ids that are not candidate channels are dropped, and duplicates keep their
			// first position; with candidates {a, b}, [b, x, b, a] becomes [b, a].
			OrderedChannelIds = policy.ChannelIds
				.Where(candidateIds.Contains)
				.Distinct(StringComparer.Ordinal)
				.ToList();
		}
		else
		{
			// A null list, or one containing the daa.eqy.Rx() value, leaves every channel allowed.
			var allowed = key.AllowedChannels is null
				|| key.AllowedChannels.Contains(daa.eqy.Rx())
				? null
				: key.AllowedChannels.ToHashSet(StringComparer.Ordinal);
			// Higher Priority first, then Name case-insensitively, then Id; for priorities 5
			// "beta", 5 "Alpha", 1 "c" the order is Alpha, beta, c.
			OrderedChannelIds = this.channels
				.Where(channel => allowed is null || allowed.Contains(channel.Id))
				.OrderByDescending(channel => channel.Priority)
				.ThenBy(channel => channel.Name, StringComparer.CurrentCultureIgnoreCase)
				.ThenBy(channel => channel.Id, StringComparer.Ordinal)
				.Select(channel => channel.Id)
				.ToList();
			// Exactly one allowed channel gives the ModeFixed value; any other count, zero
			// included, gives ModeFailover.
			Mode = OrderedChannelIds.Count == 1 ? daa.eqy.yr() : daa.eqy.ys();
		}

		// A saved fixed-mode policy listing several ids keeps only its first.
		if (Mode == daa.eqy.yr() && OrderedChannelIds.Count > 1)
		{
			OrderedChannelIds = OrderedChannelIds.Take(1).ToList();
		}
	}

	public IReadOnlyList<AiGatewayRouteChannelState> ChannelStates
	{
		get
		{
			// Rank is the zero-based index in OrderedChannelIds; ToDictionary needs the ids to be
			// distinct, which the constructor's Distinct and SetSelected's Contains check keep.
			var ranks = OrderedChannelIds
				.Select((id, index) => (id, index))
				.ToDictionary(item => item.id, item => item.index, StringComparer.Ordinal);
			var states = this.channels.Select(channel =>
			{
				// Allowances for this channel of either accepted ResourceType, smallest Capacity
				// first, with the original index breaking ties; the smallest becomes
				// PrimaryAllowance.
				var channelAllowances = allowances
					.Select((allowance, index) => (allowance, index))
					.Where(item => item.allowance.ResourceId == channel.Id
						&& (item.allowance.ResourceType == daa.eqy.aHV()
							|| item.allowance.ResourceType == daa.eqy.aHu()))
					.OrderBy(item => item.allowance.Capacity)
					.ThenBy(item => item.index)
					.Select(item => item.allowance)
					.ToList();
				var state = new AiGatewayRouteChannelState
				{
					Id = channel.Id,
					Name = channel.Name,
					ChannelType = channel.ChannelType,
					BaseUrl = channel.BaseUrl,
					DisplayStatus = channel.DerivedStatus ?? channel.HealthStatus ?? (channel.Enabled ? daa.eqy.aqT() : daa.eqy.agQ()),
					Enabled = channel.Enabled,
					PrimaryAllowance = channelAllowances.FirstOrDefault(),
					SecondaryAllowances = channelAllowances.Skip(1).ToList(),
					PolicyRank = ranks.TryGetValue(channel.Id, out var rank) ? rank : null,
				};
				return state;
			})
			.OrderBy(state => Mode == daa.eqy.yr() ? 0 : (!state.PolicyRank.HasValue ? 1 : 0))
			.ThenBy(state => Mode == daa.eqy.yr() ? int.MaxValue : state.PolicyRank ?? int.MaxValue)
			.ThenBy(state => state.Name, StringComparer.InvariantCultureIgnoreCase)
			.ThenBy(state => state.Id, StringComparer.Ordinal);
			return states.ToList();
		}
	}

	public void SetMode(string mode)
	{
		// Only the ModeFixed, ModeFailover and ModeBalanced values are accepted.
		if (mode != daa.eqy.yr() && mode != daa.eqy.ys() && mode != daa.eqy.yt())
		{
			throw new ArgumentOutOfRangeException(daa.eqy.bOc());
		}

		Mode = mode;
		// Switching to fixed mode keeps only the first ordered id.
		if (mode == daa.eqy.yr() && OrderedChannelIds.Count > 1)
		{
			OrderedChannelIds = OrderedChannelIds.Take(1).ToList();
		}
	}

	public void SetSelected(bool selected, string channelId)
	{
		// Ids not among the draft's channels are ignored without error.
		if (!channels.Any(channel => channel.Id == channelId))
		{
			return;
		}

		// In fixed mode, selecting replaces the single id, while deselecting changes nothing, so
		// the one channel stays.
		if (Mode == daa.eqy.yr())
		{
			if (selected)
			{
				OrderedChannelIds = new List<string> { channelId };
			}
			return;
		}

		if (selected)
		{
			if (!OrderedChannelIds.Contains(channelId))
			{
				// In other modes a newly selected channel joins the end of the order.
				OrderedChannelIds.Add(channelId);
			}
		}
		else
		{
			OrderedChannelIds.RemoveAll(item => item == channelId);
		}
	}

	public void MoveChannel(int sourceIndex, int destinationIndex)
	{
		// Reordering applies only in ModeFailover; out-of-range or equal indices leave the order
		// unchanged.
		if (Mode != daa.eqy.ys()
			|| sourceIndex < 0
			|| sourceIndex >= OrderedChannelIds.Count
			|| destinationIndex < 0
			|| destinationIndex >= OrderedChannelIds.Count
			|| sourceIndex == destinationIndex)
		{
			return;
		}

		var item = OrderedChannelIds[sourceIndex];
		// Removing and then inserting makes destinationIndex the final position; moving 0 to 2 in
		// [a, b, c] gives [b, c, a].
		OrderedChannelIds.RemoveAt(sourceIndex);
		OrderedChannelIds.Insert(destinationIndex, item);
	}

	public AiRoutingPolicy? ToRoutingPolicy()
	{
		// With no channel selected the result is null rather than an empty policy.
		if (OrderedChannelIds.Count == 0)
		{
			return null;
		}
		return new AiRoutingPolicy
		{
			Mode = Mode,
			ChannelIds = Mode == daa.eqy.yr()
				? OrderedChannelIds.Take(1).ToList()
				: OrderedChannelIds.ToList(),
			LowAllowanceThreshold = Mode == daa.eqy.yr() ? null : LowAllowanceThreshold,
		};
	}
}
