namespace VelraNo.Models;

public partial record EntitlementLicense
{
    /// <summary>Paid tier; entitled whatever the plan status.</summary>
    public const string VipTier = "vip";

    /// <summary>Trial of the paid tier; entitled while the plan is active or canceled (until expiry).</summary>
    public const string VipTrialTier = "vip_trial";

    /// <summary>Monthly paid tier; entitled while the plan is active or canceled (until expiry).</summary>
    public const string VipMonthTier = "vip_month";
}
