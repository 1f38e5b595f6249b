namespace VelraNo.Services.Entitlement
{
    /// <summary>
    /// Texts of the entitlement store, the licence cache and the licence verifier.
    /// </summary>
    internal static partial class Strings
    {
        // DebugLog category labels (the "file" part of the log line)
        public const string DebugLog_Root = "Entitlement";
        public const string DebugLog_License = "LicenseCache";

        // First line of the signed canonical text of a v4 licence (LicenseVerifier.Canonical)
        public const string F_daa_models_EntitlementLicense_v1 = "daa.models.EntitlementLicense.v1";

        // File name of the licence-cache degraded marker (DatabaseLicenseCache.DegradedMarkerPath)
        public const string F_d_irectoryDatabase = DatabaseLicenseCache.DegradedMarkerFileName;

        public const string F_ban_7_license_cache_unreadable = "License cache could not be read: ";

        public const string F_entitlement_legacy_cache_not_replayed = "Cached license has no owner; it is not used until a signed-in account adopts it";
        public const string F_entitlement_license_cache_unreadable = "License cache unreadable; starting degraded without a license";
        public const string F_entitlement_degraded_marker_unknown = "Degraded marker state unknown; starting degraded";
        public const string F_entitlement_degraded_marker_obstructed = "Degraded marker path does not hold a readable file; marker ignored";
        public const string F_entitlement_degraded_marker_unparseable = "Degraded marker unparseable; starting degraded";
        public const string F_entitlement_degraded_marker_unresolved = "Degraded marker unresolved (a license write did not finish); starting degraded";
        public const string F_entitlement_degraded_marker_mismatch_prefix = "Degraded marker does not name the cached license (cache ";
        public const string F_entitlement_degraded_marker_mismatch_suffix = "); starting degraded";

        public const string F_daa_lio_roomier_persist_slot_freed = "License write failed; clearing the stale cache entry succeeded";
        public const string F_daa_lio_roomier_persist_slot_locked = "License write failed; the stale cache entry could not be cleared either";
        public const string F_daa_lio_storage_unwritable = "License storage is not writable";
        public const string F_daa_lio_storage_budget_exhausted = "License stored, but the degraded marker path is obstructed";
        public const string F_daa_lio_license_cache_disabled = "License stored, but the degraded marker could not be resolved; license cache disabled";
        public const string F_entitlement_storage_unwritable_notice = "Membership data could not be saved on this computer. Check the free disk space and the permissions of the app's data folder.";

        public const string F_daa_lio_ruv_entitlement_license_persist_degraded_mark = "License not stored; entitlement marked degraded";
        public const string F_daa_lio_ruv_entitlement_license_persist_outcome = "License stored, but the session changed before it was applied";

        public const string F_daa_lio_enw_entitlement_legacy_replay_declined = "Owner-less cached license declined: it is not a valid VIP license for this machine";
        public const string F_daa_lio_enw_entitlement_legacy_adopted = "Owner-less cached license adopted for the signed-in account";
        public const string F_daa_lio_enw_entitlement_legacy_rest = "Owner-less cached license verified but could not be stored for the signed-in account";

        public const string F_daa_lio_clear_timeout = "License cache could not be cleared; entitlement marked degraded";
        public const string F_daa_lio_owner_clear_restore_failed = "License cache of the current account could not be cleared; entitlement marked degraded";

        public const string F_entitlement_vip_clock_untrusted = "System clock not trusted; VIP entitlement refused";
        public const string F_entitlement_verdict_clock_untrusted = "System clock not trusted; credential verdict ClockUntrusted";
    }
}
