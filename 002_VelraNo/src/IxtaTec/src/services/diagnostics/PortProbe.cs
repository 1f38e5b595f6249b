/*
 * Finds the foreign process holding a port and looks up its executable path only when a PID is
 * found; otherwise both are null.
 */
using VelraNo.Utils;

namespace VelraNo.Services.Diagnostics
{
    public sealed class PortProbe : IPortProbe
    {
        public (int? Pid, string Path) GetForeignOccupant(int port) {
            var pid = ProcessManager.GetForeignProcessIdByPort(port);
            var path = pid.HasValue ? ProcessManager.GetProcessPathByPid(pid.Value) : null;
            return (pid, path);
        }
    }
}
