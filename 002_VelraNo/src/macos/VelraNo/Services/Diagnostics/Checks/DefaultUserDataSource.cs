/*
 * Reads login, subscription and identity values from shared singletons on every access; Email and
 * Plan fall back to eqy values when null.
 */
using VelraNo.Models;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class DefaultUserDataSource : IUserDataSource
{
    public bool IsLoggedIn => UserDetailsModel.Instance.IsUserLogin;
    public string? Uid => AppSettings.Instance.Uid;
    public bool IsVip => SubscriptionModel.Instance.IsUserVIP;
    public string Email => UserDetailsModel.Instance.Email ?? daa.eqy.Px();
    public string Plan => SubscriptionModel.Instance.Plan ?? daa.eqy.arg();
}
