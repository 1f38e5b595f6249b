namespace VelraNo.ViewModels.Wizard.Steps
{
    public partial class InstallationStepViewModel
    {
        // Telemetry ping labels ("Onboarding xxx step", see WizardStepViewModel.SendPing)
        private const string PING_ACTION_INSTALL = "Onboarding Install step";
        private const string PING_ACTION_INSTALL_SUCCESS = "Onboarding Install Success step";

        // Downloads go to <basePath>/data/temp
        private const string DIRECTORY_DATA = "data";
        private const string DIRECTORY_TEMP = "temp";

        // Waiting for a download still running: at most this many checks, this many milliseconds apart
        private const int DOWNLOAD_TIMEOUT_SECONDS = 300;
        private const int DOWNLOAD_TIMEOUT_CHECK_INTERVAL = 1000;

        // AppSettings property of a default version: <setting key>Version, or these
        private const string PROPERTY_NAME_SUFFIX_VERSION = "Version";
        private const string PROPERTY_NAME_WEBSERVER = "WebServer";
        private const string PROPERTY_NAME_PHP = "PhpVersion";
        private const string PROPERTY_NAME_NODE = "NodeVersion";
    }
}
