namespace VelraNo.ServiceProcessManager;

// Actions of ServiceManager.ManageServiceAsync (PostgreSQLConfigViewModel).
public static class ServiceOperation
{
    public const string Stop = "stop";
}
