namespace VelraNo.Models
{
    // Live state of a managed service process, as reported by the service manager.
    public enum ServiceStatus
    {
        Unknown,
        Running,
        Stopped,
        NotInstalled
    }
}
