using System.Globalization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Messages;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services.Entitlement;

namespace VelraNo.ViewModels;

/// <summary>
/// Fills the user details (UserDetailsView) from the signed-in user (<see cref="UserDetailsModel"/>) and the
/// subscription (<see cref="SubscriptionModel"/>), and follows their changes.
/// </summary>
public partial class UserDetailsViewModel
{
    public UserDetailsViewModel()
    {
        Data = UserDetailsModel.Instance;
        UserPlan = PlanText();
        MemberSinceText = MemberSince(Data.CreatedAt);
        AvatarImageBitmap = Data.AvatarImageBitmap;
        IsStorageUnwritable = EntitlementStore.Shared.IsStorageUnwritable;

        WeakReferenceMessenger.Default.Register<UserDetailsViewModel, UserDetailsModelAvatarUpdatedMessage>(this,
            (r, m) => Dispatcher.UIThread.Post(() => r.AvatarImageBitmap = UserDetailsModel.Instance.AvatarImageBitmap));
        WeakReferenceMessenger.Default.Register<UserDetailsViewModel, SubscriptionChangedMessage>(this,
            (r, m) => Dispatcher.UIThread.Post(() => r.UserPlan = PlanText()));
        WeakReferenceMessenger.Default.Register<UserDetailsViewModel, VipEntitlementChangedMessage>(this,
            (r, m) => Dispatcher.UIThread.Post(() => r.UserPlan = PlanText()));
        WeakReferenceMessenger.Default.Register<UserDetailsViewModel, EntitlementStorageUnwritableMessage>(this,
            (r, m) => Dispatcher.UIThread.Post(() => r.IsStorageUnwritable = true));
    }

    // The plan name only counts while the membership is entitled (EntitlementStore); otherwise the user has the free plan.
    private static string PlanText()
    {
        var subscription = SubscriptionModel.Instance;
        if (!subscription.IsUserVIP || string.IsNullOrWhiteSpace(subscription.Plan))
        {
            return "Free";
        }

        string plan = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(subscription.Plan.ToLowerInvariant());
        return subscription.IsTrial ? plan + " (trial)" : plan;
    }

    private static string MemberSince(DateTime? createdAt) =>
        createdAt?.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.CurrentCulture) ?? string.Empty;
}
