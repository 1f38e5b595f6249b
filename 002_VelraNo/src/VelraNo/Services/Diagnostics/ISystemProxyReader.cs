/*
 * Reader that returns the system proxy settings as one SystemProxySettings value.
 */
namespace VelraNo.Services.Diagnostics
{
    public interface ISystemProxyReader
    {
        SystemProxySettings Read();
    }
}
