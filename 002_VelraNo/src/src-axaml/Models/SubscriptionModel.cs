/*
 * Holds a billing cycle; setting it also raises change for HasBillingCycle, false when null or
 * empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class SubscriptionModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBillingCycle))]
    private string _billingCycle;

    public bool HasBillingCycle => !string.IsNullOrEmpty(BillingCycle);
}
