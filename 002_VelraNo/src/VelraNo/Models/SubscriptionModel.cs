/*
 * Keeps one shared subscription state, created lazily on first access and filled from decoded data
 * through SetData. Assigning a different Plan raises a notification and broadcasts a
 * SubscriptionChangedMessage. It then picks the plan colour and diamond text colour from
 * resources. IsUserVIP is read from the shared entitlement store. Each instance listens for
 * VipEntitlementChangedMessage so that bindings re-read that flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Converters;
using VelraNo.Helpers;
using VelraNo.Models.Api;
using VelraNo.ReferenceMessages;
using VelraNo.Services.Entitlement;
using System;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public class SubscriptionModel : ObservableObject, IDecodableData
{
    public static SubscriptionModel Instance => _instance.Value;

    /// <summary>
    /// Lazy&lt;T&gt; with the default mode builds the instance exactly once, even when first
    /// accessed from several threads.
    /// </summary>
    private static readonly Lazy<SubscriptionModel> _instance = new Lazy<SubscriptionModel>(() => new SubscriptionModel());

    [JsonPropertyName("plan")]
    public string Plan { get => _plan; set => SetPlanValue(value); }

    [JsonPropertyName("plan_status")]
    public string PlanStatus { get; set; } = "";

    [JsonPropertyName("is_trial")]
    public bool IsTrial { get; set; } = false;

    [JsonPropertyName("recurring")]
    public bool Recurring { get; set; } = false;

    [JsonPropertyName("billing_cycle")]
    public string? BillingCycle
    {
        get => _billingCycle;
        set
        {
            // The comparison is ordinal, so "Monthly" and "monthly" count as different.
            // Notifications go out only on a real change, and they cover HasBillingCycle too.
            if (!string.Equals(_billingCycle, value, StringComparison.Ordinal))
            {
                _billingCycle = value;
                OnPropertyChanged(nameof(BillingCycle));
                OnPropertyChanged(nameof(HasBillingCycle));
            }
        }
    }

    /// <summary>
    /// Null, empty and whitespace-only cycles all give false.
    /// </summary>
    public bool HasBillingCycle => !string.IsNullOrWhiteSpace(BillingCycle);

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    [JsonPropertyName("plan_starts_at")]
    public DateTime? PlanStartsAt { get; set; }

    [JsonConverter(typeof(NullableDateTimeConverter))]
    [JsonPropertyName("trial_ends_at")]
    public DateTime? TrialEndsAt { get; set; }

    [JsonPropertyName("ends_at")]
    public DateTime? EndsAt { get; set; }

    [JsonIgnore]
    public string PlanColor { get => _plancolor; set => SetPlanColorValue(value); }

    [JsonIgnore]
    public string UserPlanDiamondColor
    {
        get => _planDiamondColor;
        set
        {
            if (_planDiamondColor != value)
            {
                _planDiamondColor = value;
                OnPropertyChanged(nameof(UserPlanDiamondColor));
            }
        }
    }

    [JsonPropertyName("IsUserVIP")]
    public bool IsUserVIP
    {
        // The getter ignores _isUserVip and always asks the entitlement store. Assigning true
        // therefore raises notifications but does not change what readers get.
        get => EntitlementStore.Shared.IsVipEntitled();
        set
        {
            if (_isUserVip != value)
            {
                _isUserVip = value;
                OnPropertyChanged(nameof(IsUserVIP));
                OnPropertyChanged(nameof(NotVIP));
            }
        }
    }

    public bool NotVIP => !IsUserVIP;

    [JsonPropertyName("LastCheckedAt")]
    public DateTime? LastCheckedAt { get; set; }

    [JsonPropertyName("NextCheckAt")]
    public DateTime? NextCheckAt { get; set; }

    private string _plan = "plus";

    private string _plancolor;

    /// <summary>
    /// Resolved at construction time so it matches the default "plus" plan. The default plan never
    /// passes through SetPlanValue, so _plancolor starts as null.
    /// </summary>
    private string _planDiamondColor = ResourceHelper.GetColorResource("DiamondTextPlus").ToString();

    private bool _isUserVip = false;

    private string? _billingCycle;

    /// <summary>
    /// The attribute lets System.Text.Json build instances through this private constructor. Each
    /// deserialized instance therefore also registers with the messenger.
    /// </summary>
    [JsonConstructor]
    SubscriptionModel()
    {
        // WeakReferenceMessenger holds the recipient weakly, so this registration alone does not
        // keep an instance alive.
        WeakReferenceMessenger.Default.Register<VipEntitlementChangedMessage>(this, OnEntitlementChanged);
    }

    /// <summary>
    /// Copies the decoded plan fields into this instance. Colours, the VIP flag and the check times
    /// are not copied. Plan goes through its setter, so the message and colours update only if the
    /// plan differs.
    /// </summary>
    public void SetData(SubscriptionModel data)
    {
        Plan = data.Plan;
        PlanStatus = data.PlanStatus;
        IsTrial = data.IsTrial;
        Recurring = data.Recurring;
        BillingCycle = data.BillingCycle;
        Quantity = data.Quantity;
        PlanStartsAt = data.PlanStartsAt;
        TrialEndsAt = data.TrialEndsAt;
        EndsAt = data.EndsAt;
    }

    private void SetPlanValue(string value)
    {
        if (_plan != value)
        {
            _plan = value;

            OnPropertyChanged(nameof(Plan));

            // The message goes out before the colours are updated, so a receiver that reads
            // PlanColor right away still sees the previous colour.
            WeakReferenceMessenger.Default.Send(new SubscriptionChangedMessage() { Plan = value });

            // The match ignores case, so "Max" and "MAX" both take the max branch. Any name other
            // than plus or max gets the basic colours.
            switch (value.ToLower())
            {
                case "plus":
                    PlanColor = ResourceHelper.GetColorResource("DiamondPlus").ToString();
                    UserPlanDiamondColor = ResourceHelper.GetColorResource("DiamondTextPlus").ToString();
                    break;
                case "max":
                    PlanColor = ResourceHelper.GetColorResource("DiamondMax").ToString();
                    UserPlanDiamondColor = ResourceHelper.GetColorResource("DiamondTextMax").ToString();
                    IsUserVIP = true;
                    break;
                default:
                    PlanColor = ResourceHelper.GetColorResource("DiamondBasic").ToString();
                    UserPlanDiamondColor = ResourceHelper.GetColorResource("DiamondTextBasic").ToString();
                    IsUserVIP = true;
                    break;
            }
        }
    }

    private void SetPlanColorValue(string value)
    {
        if (_plancolor != value)
        {
            _plancolor = value;
            OnPropertyChanged(nameof(PlanColor));
        }
    }

    /// <summary>
    /// Both parameters are discarded. The handler only tells bindings to re-read the store-backed
    /// VIP properties.
    /// </summary>
    void OnEntitlementChanged(object _, VipEntitlementChangedMessage __)
    {
        OnPropertyChanged(nameof(IsUserVIP));
        OnPropertyChanged(nameof(NotVIP));
    }
}
