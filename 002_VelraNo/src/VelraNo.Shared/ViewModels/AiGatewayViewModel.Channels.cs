using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayChannelsViewModel : ViewModelBase
{
    // ---------- 编辑抽屉 ----------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSaveEdit))]
    private bool _isDestinationDraftInitializing;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditAllowanceStatusText))]
    [NotifyPropertyChangedFor(nameof(BalanceUiLastRefreshStatus))]
    [NotifyPropertyChangedFor(nameof(IsAllowanceLoading))]
    private AllowanceLoadState _allowanceState;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditingExistingChannel))]
    private string _editingChannelId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DrawerTitle))]
    [NotifyPropertyChangedFor(nameof(IsEditDrawerOpen))]
    private AiChannelViewModel? _editingChannel;

    [ObservableProperty]
    private bool _editAdvancedSettingsExpanded;

    [ObservableProperty]
    private string _editName = "";

    [ObservableProperty]
    private string _editBaseUrl = "";

    [ObservableProperty]
    private string _editApiKey = "";

    [ObservableProperty]
    private int _editPriority;

    [ObservableProperty]
    private int _editWeight;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditEnabledText))]
    private bool _editEnabled = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditingChannelTypeDisplayName))]
    private string _editingChannelType;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDiscoverEditModels))]
    private bool _isEditDiscovering;

    [ObservableProperty]
    private string? _editDiscoverError;

    [ObservableProperty]
    private string _editModelsManual = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanTestEditModel))]
    private bool _editUseAllModels;

    [ObservableProperty]
    private double _editRateMultiplier = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditQuotaStructure))]
    [NotifyPropertyChangedFor(nameof(IsEditTokensStructure))]
    private string _editBillingStructure;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRefreshEditBalance))]
    [NotifyPropertyChangedFor(nameof(IsEditBalanceDisplayReadOnly))]
    [NotifyPropertyChangedFor(nameof(ShowEditAuthenticationBalanceUrlOrTokenHint))]
    private string _editBalanceSource;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditOssBillingKindDisplay))]
    private string _editOssBillingKind;

    [ObservableProperty]
    private string _editSubscriptionExpiresAt = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowEditQuotaResetSection))]
    [NotifyPropertyChangedFor(nameof(ShowEditQuotaPeriodRow))]
    [NotifyPropertyChangedFor(nameof(ShowEditTokensUsedRow))]
    [NotifyPropertyChangedFor(nameof(IsEditQuotaLimitEnabled))]
    private string _editQuotaType = "";

    [ObservableProperty]
    private double _editQuotaLimitUsd;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQuotaPeriodPickerEnabled))]
    [NotifyPropertyChangedFor(nameof(ShowEditQuotaPeriodRow))]
    private string _editQuotaPeriod;

    [ObservableProperty]
    private bool _isResettingQuota;

    [ObservableProperty]
    private string _quotaResetError;

    [ObservableProperty]
    private string _editBalanceDisplay = "";

    [ObservableProperty]
    private bool _editShowBalance;

    [ObservableProperty]
    private string _editBalanceUpdatedAtDisplay = "";

    [ObservableProperty]
    private bool _editShowBalanceUpdatedAt;

    [ObservableProperty]
    private bool _isRefreshingBalance;

    // ---------- 「添加频道」向导 ----------

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWizardSelectProviderPageVisible))]
    [NotifyPropertyChangedFor(nameof(IsWizardProvidePageVisible))]
    [NotifyPropertyChangedFor(nameof(WizardTitle))]
    [NotifyPropertyChangedFor(nameof(WizardPrimaryButtonText))]
    [NotifyPropertyChangedFor(nameof(IsWizardBackButtonVisible))]
    [NotifyPropertyChangedFor(nameof(CanWizardProceed))]
    [NotifyPropertyChangedFor(nameof(IsWizardMode))]
    [NotifyPropertyChangedFor(nameof(IsEditFormVisible))]
    [NotifyPropertyChangedFor(nameof(IsProviderGridVisible))]
    [NotifyPropertyChangedFor(nameof(DrawerSubtitle))]
    [NotifyPropertyChangedFor(nameof(DrawerTitle))]
    private int _wizardStep;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredProviders))]
    [NotifyPropertyChangedFor(nameof(HasNoFilteredProviders))]
    [NotifyPropertyChangedFor(nameof(FilteredRecommendedProviders))]
    [NotifyPropertyChangedFor(nameof(FilteredInternationalProviders))]
    [NotifyPropertyChangedFor(nameof(FilteredChinaProviders))]
    [NotifyPropertyChangedFor(nameof(FilteredLocalProviders))]
    [NotifyPropertyChangedFor(nameof(FilteredCustomProviders))]
    private string? _providerSearchText = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanWizardProceed))]
    [NotifyPropertyChangedFor(nameof(HasSelectedProvider))]
    [NotifyPropertyChangedFor(nameof(SelectedProviderName))]
    [NotifyPropertyChangedFor(nameof(SelectedProviderDescription))]
    [NotifyPropertyChangedFor(nameof(SelectedProviderIconPath))]
    private AiGatewayProviderItemViewModel? _selectedProvider;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsGlobalRegion))]
    private bool _isChinaRegion;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanWizardProceed))]
    [NotifyPropertyChangedFor(nameof(NewChannelNameError))]
    private string _newChannelName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNewChannelApiKey))]
    [NotifyPropertyChangedFor(nameof(CanDiscoverNewChannelModels))]
    private string _newChannelApiKey = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanWizardProceed))]
    private string _newChannelBaseUrl = "";

    [ObservableProperty]
    private string _newChannelModelsManual = "";

    [ObservableProperty]
    private int _newChannelPriority;

    [ObservableProperty]
    private int _newChannelWeight;

    [ObservableProperty]
    private double _newChannelRateMultiplier = 1;
}
