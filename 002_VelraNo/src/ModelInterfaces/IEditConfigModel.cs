/*
 * Contract exposing a service name and whether that service is installed.
 */
namespace VelraNo.ModelInterfaces
{
    public interface IEditConfigModel
    {
        string ServiceName { get; set; }
        bool IsInstalled { get; set; }
    }
}
