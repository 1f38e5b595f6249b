/*
 * Four initialisation states for a wizard step; Pending is zero, the default.
 */
namespace VelraNo.ViewModels.Wizard.Steps
{
    public enum ServiceInitStatus
    {
        Pending,
        Processing,
        Completed,
        Failed,
    }
}
