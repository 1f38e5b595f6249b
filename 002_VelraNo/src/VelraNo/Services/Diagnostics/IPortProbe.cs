namespace VelraNo.Services.Diagnostics
{
    public interface IPortProbe
    {
        (int? Pid, string? ProcessName) GetForeignOccupant(int port);
    }
}
