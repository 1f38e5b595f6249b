/*
 * Declares four clock verdicts, a load-and-save contract for ClockIntegrityState, three local
 * trial-period verdicts and two plan-end usability values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Entitlement
{
    public enum ClockVerdict
    {
        Normal,
        ForwardJump,
        RollbackInProcess,
        RollbackAcrossRestart,
    }

    /// <summary>
    /// Load takes no argument and Save takes a whole state, so one store holds a single state.
    /// </summary>
    public interface IClockIntegrityStore
    {
        ClockIntegrityState Load();
        void Save(ClockIntegrityState state);
    }

    public enum LocalTrialPeriodVerdict
    {
        Active,
        Expired,
        NeedsOnlineRecheck,
    }

    public enum LocalPlanEndsAtUsability
    {
        Usable,
        NeedsOnlineRecheck,
    }
}
