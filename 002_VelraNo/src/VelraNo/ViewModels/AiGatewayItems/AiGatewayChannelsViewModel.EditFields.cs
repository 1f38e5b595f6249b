/*
 * Holds the state behind the AI gateway channel screens: the list of channels, the fields of the
 * edit and add-channel forms, ledger and sparkline caches, and the flags for probe runs. Most
 * fields use the CommunityToolkit.Mvvm source generator: [ObservableProperty] turns each private
 * field into a public property that raises change notifications, and [NotifyPropertyChangedFor]
 * also re-raises the named computed properties whenever that field changes. The Edit* fields and
 * the NewChannel* fields are two parallel sets, one for changing an existing channel and one for
 * the add flow, and they do not share values. The Begin/End helpers at the end switch the probe
 * flags on and off in pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    /// <summary>
    /// Static and readonly, so the list of wire strings is built once for the type and shared by
    /// every instance; its order is Auto, Subscription, Payg.
    /// </summary>
    private static readonly string[] BillingStructureOptions =
    {
        ProviderBillingHelper.BillingStructurePicker.Auto.ToWire(),
        ProviderBillingHelper.BillingStructurePicker.Subscription.ToWire(),
        ProviderBillingHelper.BillingStructurePicker.Payg.ToWire()
    };

    private static readonly string[] BalanceSourceOptions =
    {
        ProviderOriginSemanticsHelper.Wire.Platform,
        ProviderOriginSemanticsHelper.Wire.Referrer,
        ProviderOriginSemanticsHelper.Wire.Account
    };

    /// <summary>
    /// Four choices, in this order: ProvisionedByReferrer, DerivedFromAccess, Prepaid, Unknown.
    /// </summary>
    private static readonly string[] OssBillingKindOptions =
    {
        ProviderOriginSemanticsHelper.OssBillingKindPicker.ProvisionedByReferrer.ToWire(),
        ProviderOriginSemanticsHelper.OssBillingKindPicker.DerivedFromAccess.ToWire(),
        ProviderOriginSemanticsHelper.OssBillingKindPicker.Prepaid.ToWire(),
        ProviderOriginSemanticsHelper.OssBillingKindPicker.Unknown.ToWire()
    };

    private static readonly string[] QuotaLimitTypeOptions =
    {
        ProviderQuotaHelper.LimitTypes.Custom,
        ProviderQuotaHelper.LimitTypes.Tokens,
        ProviderQuotaHelper.LimitTypes.Requests,
        ProviderQuotaHelper.LimitTypes.Usd,
        ProviderQuotaHelper.LimitTypes.Subscription
    };

    private static readonly string[] QuotaResetPeriodOptions =
    {
        ProviderQuotaHelper.ResetPeriods.Daily,
        ProviderQuotaHelper.ResetPeriods.Weekly,
        ProviderQuotaHelper.ResetPeriods.Monthly,
        ProviderQuotaHelper.ResetPeriods.Yearly
    };

    /// <summary>
    /// Each view model creates its own DialogService.
    /// </summary>
    private readonly DialogService _dialogService = new();

    [ObservableProperty]
    private ObservableCollection<AiChannelViewModel> _channels = new();

    [ObservableProperty]
    private ObservableCollection<AiGatewayChannelItem> _availableChannels = new();

    /// <summary>
    /// A change here also re-raises IsClientDestination, IsProjectDestination and
    /// ChannelSheetTitle, so those three are expected to be derived from this value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsClientDestination), nameof(IsProjectDestination), nameof(ChannelSheetTitle))]
    private string _projectDetailDestination = AiGatewayProjectDetailDestinations.Default;

    /// <summary>
    /// This field is not readonly, so the verify call can be replaced by any function with the same
    /// signature; by default it passes the request and the lease straight to
    /// AiGatewayAdminClient.VerifyOnboardingAsync.
    /// </summary>
    private Func<AiGatewayOnboardingVerifyRequest, AiGatewayWriteGate.Lease, Task<AiGatewayOnboardingVerifyResponse>> _verifyOnboardingAsync =
        (request, lease) => AiGatewayAdminClient.VerifyOnboardingAsync(request, lease);

    private List<AiAllowance> _allowances = new();

    /// <summary>
    /// Setting this re-evaluates ShowModelPricingSection; it starts as an empty string, not null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowModelPricingSection))]
    private string _pricingChannelId = string.Empty;

    [ObservableProperty]
    private string _editName = string.Empty;

    [ObservableProperty]
    private string _editApiKey = string.Empty;

    [ObservableProperty]
    private string _editBaseUrl = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditModelsManualPlaceholder))]
    private string _editProviderType = string.Empty;

    /// <summary>
    /// Starts true, and each change re-raises EditUseCustomModels.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditUseCustomModels))]
    private bool _editCustomModelsEnabled = true;


    // Override billing structure.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditShowSubscriptionExpiresAt))]
    [NotifyPropertyChangedFor(nameof(EditBillingStructureIndex))]
    private string _editBillingStructure = ProviderBillingHelper.BillingStructurePicker.Auto.ToWire();

    // Balance source of the key.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditShowOssBillingKind))]
    [NotifyPropertyChangedFor(nameof(EditBalanceSourceIndex))]
    [NotifyPropertyChangedFor(nameof(EditBalanceSourceHint))]
    private string _editBalanceSource = ProviderOriginSemanticsHelper.Wire.Platform;

    // OSS billing kind.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditOssBillingKindIndex))]
    private string _editOssBillingKind = ProviderOriginSemanticsHelper.OssBillingKindPicker.ProvisionedByReferrer.ToWire();

    [ObservableProperty]
    private string _editSubscriptionExpiresAt = string.Empty;

    // Recurring in-app quota limit mode (discriminator + selectable period).
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditShowQuotaLimit))]
    [NotifyPropertyChangedFor(nameof(EditShowQuotaManualReset))]
    [NotifyPropertyChangedFor(nameof(EditQuotaLimitIsUsd))]
    [NotifyPropertyChangedFor(nameof(EditQuotaTypeIndex))]
    private string _editQuotaLimitType = ProviderQuotaHelper.LimitTypes.Custom;

    /// <summary>
    /// The period also re-raises EditShowQuotaManualReset, so whether the manual reset inputs show
    /// depends on both the limit type and the period.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditQuotaPeriodIndex))]
    [NotifyPropertyChangedFor(nameof(EditShowQuotaManualReset))]
    private string _editQuotaResetPeriod = ProviderQuotaHelper.ResetPeriods.Monthly;

    // Per-cycle cap text.
    [ObservableProperty]
    private string _editQuotaLimit = string.Empty;

    [ObservableProperty]
    private string _editQuotaResetDay = string.Empty;

    [ObservableProperty]
    private string _editQuotaResetTime = string.Empty;

    /// <summary>
    /// Plain fields, not observable, so assigning them raises no notification; their defaults match
    /// the initial editable quota type and period.
    /// </summary>
    private string _editOriginalQuotaLimitType = ProviderQuotaHelper.LimitTypes.Custom;
    private string _editOriginalQuotaResetPeriod = ProviderQuotaHelper.ResetPeriods.Monthly;

    /// <summary>
    /// Readonly, so the collection object is never replaced; chips are added and removed in place,
    /// and bindings to it stay attached.
    /// </summary>
    private readonly ObservableCollection<AiModelChipViewModel> _editModelChips = new();

    [ObservableProperty]
    private string _editOriginalName = string.Empty;

    [ObservableProperty]
    private string _editSearchText = string.Empty;

    /// <summary>
    /// Five separate readonly collections, one per provider grouping, each changed only in place.
    /// </summary>
    private readonly ObservableCollection<AiGatewayProviderItemViewModel> _officialProviders = new();
    private readonly ObservableCollection<AiGatewayProviderItemViewModel> _aggregatorProviders = new();
    private readonly ObservableCollection<AiGatewayProviderItemViewModel> _cloudProviders = new();
    private readonly ObservableCollection<AiGatewayProviderItemViewModel> _localProviders = new();
    private readonly ObservableCollection<AiGatewayProviderItemViewModel> _otherProviders = new();

    /// <summary>
    /// Starts true, and each change re-raises IsGlobalRegion.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGlobalRegion))]
    private bool _globalRegionSelected = true;

    // Drives NextEnabled and the duplicate-name notice under the name input.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextEnabled), nameof(NewChannelNameIsDuplicate))]
    private string _newChannelName = string.Empty;

    /// <summary>
    /// A change of provider type re-evaluates CanDiscoverModels and CanTestConnectivity.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDiscoverModels), nameof(CanTestConnectivity))]
    private string _newChannelProviderType = string.Empty;

    /// <summary>
    /// Like the name, the key re-raises NextEnabled, so a change to either field re-evaluates
    /// whether the add flow can go on.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextEnabled))]
    private string _newChannelApiKey = string.Empty;

    [ObservableProperty]
    private string _newChannelBaseUrl = string.Empty;

    [ObservableProperty]
    private int _newChannelTimeout = 10;

    [ObservableProperty]
    private int _newChannelMaxRetries = 1;


    // initial billing structure override.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelShowSubscriptionExpiresAt))]
    [NotifyPropertyChangedFor(nameof(NewChannelBillingStructureIndex))]
    private string _newChannelBillingStructure = ProviderBillingHelper.BillingStructurePicker.Auto.ToWire();

    [ObservableProperty]
    private string _newChannelSubscriptionExpiresAt = string.Empty;

    // initial balance source.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelShowOssBillingKind))]
    [NotifyPropertyChangedFor(nameof(NewChannelBalanceSourceIndex))]
    private string _newChannelBalanceSource = ProviderOriginSemanticsHelper.Wire.Platform;

    // initial OSS billing kind.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelOssBillingKindIndex))]
    private string _newChannelOssBillingKind = ProviderOriginSemanticsHelper.OssBillingKindPicker.ProvisionedByReferrer.ToWire();

    // Mirrors the edit quota fields above for the add flow.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelShowQuotaLimit))]
    [NotifyPropertyChangedFor(nameof(NewChannelQuotaLimitIsUsd))]
    [NotifyPropertyChangedFor(nameof(NewChannelQuotaTypeIndex))]
    private string _newChannelQuotaLimitType = ProviderQuotaHelper.LimitTypes.Custom;

    /// <summary>
    /// Unlike the edit period, this one re-raises only the period index, because the add flow has
    /// no manual-reset visibility flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelQuotaPeriodIndex))]
    private string _newChannelQuotaResetPeriod = ProviderQuotaHelper.ResetPeriods.Monthly;

    /// <summary>
    /// Kept separate from the edit chips, so the add flow's model list never mixes with the channel
    /// being edited.
    /// </summary>
    private readonly ObservableCollection<AiModelChipViewModel> _newChannelModelChips = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NewChannelUseCustomModels))]
    private bool _newChannelCustomModelsEnabled = true;

    private readonly AiGatewayLedgerUsageCache _ledgerUsageCache = new();
    // Per-channel sparkline cache.
    private readonly AiGatewayChannelSparklineCache _channelSparklineCache = new();
    /// <summary>
    /// Starts as an empty list, so code that reads it before any load sees no channels rather than
    /// null.
    /// </summary>
    private List<AiChannel> _serverChannelsSnapshot = new();
    /// <summary>
    /// The comparer is Ordinal, so "abc" and "ABC" count as two different ids, and adding an id
    /// that is already there leaves the set unchanged.
    /// </summary>
    private readonly HashSet<string> _expandedChannelIds = new(StringComparer.Ordinal);

    /// <summary>
    /// Starts at AiGatewayLedgerRanges.DefaultIndex, and each change re-raises LedgerRangeLabel.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LedgerRangeLabel))]
    private int _ledgerRangeIndex = AiGatewayLedgerRanges.DefaultIndex;

    private readonly ObservableCollection<AiModelPricingRowViewModel> _expandedLedgerRows = new();

    [ObservableProperty]
    private string _ledgerExpandError = string.Empty;

    /// <summary>
    /// The property pattern `is { } models` returns false when Models is null, before Contains
    /// runs. For example, with Models ["gpt-4"] and FocusedModel "GPT-4" the result is false.
    /// </summary>
    private bool ServesFocusedModel(AiChannelViewModel av)
    {
        // Ordinal on purpose: matches must be exact tokens, never case-folded neighbours.
        return av.Models is { } models &&
               models.Contains(FocusedModel, StringComparer.Ordinal);
    }

    /// <summary>
    /// Sets the probing flag and clears any earlier error, so an old message does not stay on
    /// screen during a new probe.
    /// </summary>
    private void BeginProbe()
    {
        IsProbing = true;
        ProbeErrorMessage = null;
    }

    /// <summary>
    /// Only turns the flag off and leaves ProbeErrorMessage as it is, so an error set during the
    /// probe stays visible after it ends.
    /// </summary>
    private void EndProbe()
    {
        IsProbing = false;
    }

    /// <summary>
    /// Works the same way as BeginProbe, but uses the separate capability flag and error field, so
    /// the two kinds of probe do not clear each other's state.
    /// </summary>
    private void BeginCapabilityProbe()
    {
        IsCapabilityProbing = true;
        CapabilityProbeErrorMessage = null;
    }

    /// <summary>
    /// The value of an assignment expression is the value assigned, so this method always returns
    /// false after it clears the flag.
    /// </summary>
    private bool EndCapabilityProbe()
    {
        return IsCapabilityProbing = false;
    }
}
