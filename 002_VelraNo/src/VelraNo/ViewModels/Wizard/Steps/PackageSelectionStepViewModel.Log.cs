using VelraNo.Utils;

namespace VelraNo.ViewModels.Wizard.Steps
{
    public partial class PackageSelectionStepViewModel
    {
        // DebugLog.Log(message, LOG_INSTALLER, LOG_SIGN): the log line's category and source
        private const string LOG_INSTALLER = "Installer";
        private const string LOG_SIGN = DebugLogCategories.Wizard;
    }
}
