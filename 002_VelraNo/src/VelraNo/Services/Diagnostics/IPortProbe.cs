/*
 * Probe that returns a port's foreign occupant as a nullable process id and a path.
 */
namespace VelraNo.Services.Diagnostics
{
    public interface IPortProbe
    {
        (int? Pid, string Path) GetForeignOccupant(int port);
    }
}
