namespace VelraNo.ServiceProcessManager.LifecycleHandlers
{
    // Identifies the MariaDB services (ServiceConfigData names "MariaDB <version>") for the lifecycle handler.
    public class MariaDbServiceConfigurationHandler
    {
        public string ServiceNameMatcher => "MariaDB";
    }
}
