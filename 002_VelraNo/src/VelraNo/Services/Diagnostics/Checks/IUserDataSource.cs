/*
 * Read-only user fields: a login flag, uid, VIP flag, email and plan.
 */
namespace VelraNo.Services.Diagnostics.Checks
{
    public interface IUserDataSource
    {
        bool IsLoggedIn { get; }
        string Uid { get; }
        bool IsVip { get; }
        string Email { get; }
        string Plan { get; }
    }
}
