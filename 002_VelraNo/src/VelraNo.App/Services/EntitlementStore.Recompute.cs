namespace VelraNo.Services.Entitlement
{
    public sealed partial class EntitlementStore
    {
        /// <summary>
        /// Recompute the VIP verdict on next use and tell the UI, e.g. after the system clock was confirmed
        /// by a trusted server time again (<see cref="ClockIntegrityProbe"/>).
        /// </summary>
        public void Recompute()
        {
            InvalidateVipObservation();
            NotifyVipEntitlementChanged();
        }

        /// <summary>
        /// The signed-in account changed to another one (<see cref="AuthSession"/>): the previous account's licence
        /// is removed from disk and memory, so nothing of it can be observed under the new account.
        /// </summary>
        public void PurgePersistedCacheAndResetObservableState()
        {
            ClearCache();
        }
    }
}
