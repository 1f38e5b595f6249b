/*
 * Holds the bindable state for a key-management panel: the loading state, a panel that shows a
 * newly issued token in plain form, and the add/edit dialog's name, description, route mode, model
 * chips, subscription account, expiry and rate-limit inputs. Each settable property goes through
 * SetProperty, which stores the value and raises a change notification only when the value
 * differs, so bindings refresh only on real changes. A few setters chain extra effects, such as
 * hiding the expiry picker or notifying dependent error properties. Properties with private
 * setters can only be changed from inside this class.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayKeysViewModel : ViewModelBase
{
    /// <summary>
    /// Starts as true through the initializer below, so the panel reports loading until something
    /// sets it to false.
    /// </summary>
    public bool IsLoading
    {
        get => field;
        set => SetProperty(ref field, value);
    }
    = true;

    public bool IsNewKeyVisible
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public string PlaintextPanelTitle
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Holds the issued key in plain text for the panel whose visibility is kept in
    /// IsNewKeyVisible.
    /// </summary>
    public string NewKeyToken
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// 复制新密钥。
    /// </summary>
    public IAsyncRelayCommand CopyNewKeyCommand { get; }

    /// <summary>
    /// 关闭明文面板。
    /// </summary>
    public IRelayCommand DismissNewKeyCommand { get; }

    /// <summary>
    /// Get-only, so it can be assigned only during construction and the command instance never
    /// changes afterwards.
    /// </summary>
    public IRelayCommand GoToClientsCommand { get; }

    /// <summary>
    /// 是否处于「添加密钥」模式（区分行 Edit 与顶部 + 新增）。
    /// </summary>
    public bool IsAddingKey
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// 编辑面板标题：新建为「新建密钥」、编辑为「密钥详情」，随 <see cref="IsAddingKey"/> 切换。
    /// </summary>
    public string KeyDialogTitle => IsAddingKey ? "新建密钥" : "密钥详情";

    /// <summary>
    /// 名称输入框绑定值。
    /// </summary>
    public string? NewKeyName { get => _newKeyName; set => SetProperty(ref _newKeyName, value); }

    /// <summary>
    /// 备注输入框绑定值。
    /// </summary>
    public string? NewKeyDescription { get => _newKeyDescription; set => SetProperty(ref _newKeyDescription, value); }

    /// <summary>
    /// 没有任何可选的权限对象。
    /// </summary>
    public bool HasNoPermissionData => !HasChannels && !HasModels && !HasSubscriptionAccountSection;

    /// <summary>
    /// Channel 候选数大于 0。
    /// </summary>
    public bool HasChannels { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// 路由模式状态。
    /// </summary>
    public bool RouteFixed { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// Each route mode is a separate flag with its own setter, and none of these setters clears the
    /// other two modes when one is set.
    /// </summary>
    public bool RouteFailover { get => field; set => SetProperty(ref field, value); }

    public bool RouteBalanced { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// The collection instance is fixed and rows are added or removed in place, which
    /// ObservableCollection reports to bindings.
    /// </summary>
    public ObservableCollection<AiGatewayRouteChannelRowViewModel> RouteChannels { get; } = [];

    /// <summary>
    /// 高级权限开关。
    /// </summary>
    public bool ShowAdvancedKeyOptions
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// 当前选择的 model 数大于 0。
    /// </summary>
    public bool HasModels { get => field; set => SetProperty(ref field, value); }

    /// <summary>
    /// 标题徽章提示文本。
    /// </summary>
    public string? ChipHintText { get => field; private set => SetProperty(ref field, value); }

    /// <summary>
    /// Dialog 内「清除」按钮绑定。
    /// </summary>
    public IRelayCommand ClearAllModelsCommand { get; }

    /// <summary>
    /// 可选模型 chip 集合。
    /// </summary>
    public ObservableCollection<AiGatewayKeyChipViewModel> AvailableModelChips { get; }
        = [];

    /// <summary>
    /// Together with HasChannels and HasModels, this flag feeds HasNoPermissionData, which is
    /// worked out on each read rather than stored.
    /// </summary>
    public bool HasSubscriptionAccountSection
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public string? SubscriptionAccountLabel
    {
        get => field;
        private set => SetProperty(ref field, value);
    }

    public ObservableCollection<SubscriptionAccountOptionVm> SubscriptionAccountOptions { get; }
        = [];

    /// <summary>
    /// Null when no account option is picked.
    /// </summary>
    public SubscriptionAccountOptionVm? SelectedSubscriptionAccount
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public bool CanPinSubscriptionAccount
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public string? SubscriptionAccountHint
    {
        get => field;
        private set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Changing this to true also hides the expiry picker, while changing it to false leaves the
    /// picker as it is and does not touch ExpiryDate.
    /// </summary>
    public bool NeverExpires
    {
        get => field;
        set
        {
            // SetProperty returns false for an unchanged value, so assigning true again has no
            // further effect.
            if (SetProperty(ref field, value) && value)
            {
                ShowExpiryPicker = false;
            }
        }
    }

    /// <summary>
    /// The setter is private, so only this class decides when the picker shows, and the change
    /// visible here is the NeverExpires setter hiding it.
    /// </summary>
    public bool ShowExpiryPicker
    {
        get => field;
        private set => SetProperty(ref field, value);
    }

    public DateTime? ExpiryDate
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Limit inputs are kept as strings rather than numbers, and each one is paired with its own
    /// nullable error string.
    /// </summary>
    public string NewKeyRpm { get => _newKeyRpm; set => SetProperty(ref _newKeyRpm, value); }

    public string? NewKeyRpmError
    {
        get => field;
        set
        {
            // The dependent properties are notified only when the error text really changed, so
            // bindings re-read HasNewKeyRpmError and NewKeyRpmErrorVisibility together with it.
            if (SetProperty(ref field, value))
            {
                OnPropertyChanged(nameof(HasNewKeyRpmError));
                OnPropertyChanged(nameof(NewKeyRpmErrorVisibility));
            }
        }
    }

    public string NewKeyTpm { get => _newKeyTpm; set => SetProperty(ref _newKeyTpm, value); }

    public string? NewKeyTpmError
    {
        get => field;
        set
        {
            // Follows the RPM error pattern for the TPM input.
            if (SetProperty(ref field, value))
            {
                OnPropertyChanged(nameof(HasNewKeyTpmError));
                OnPropertyChanged(nameof(NewKeyTpmErrorVisibility));
            }
        }
    }

    public string NewKeyRpd { get => _newKeyRpd; set => SetProperty(ref _newKeyRpd, value); }

    public string? NewKeyRpdError
    {
        get => field;
        set
        {
            // Follows the RPM error pattern for the RPD input.
            if (SetProperty(ref field, value))
            {
                OnPropertyChanged(nameof(HasNewKeyRpdError));
                OnPropertyChanged(nameof(NewKeyRpdErrorVisibility));
            }
        }
    }

    public string NewKeyTpd { get => _newKeyTpd; set => SetProperty(ref _newKeyTpd, value); }

    public string? NewKeyTpdError
    {
        get => field;
        set
        {
            // Follows the RPM error pattern for the TPD input.
            if (SetProperty(ref field, value))
            {
                OnPropertyChanged(nameof(HasNewKeyTpdError));
                OnPropertyChanged(nameof(NewKeyTpdErrorVisibility));
            }
        }
    }
}
