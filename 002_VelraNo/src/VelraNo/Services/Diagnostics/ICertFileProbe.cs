/*
 * Single-method probe reporting whether a certificate file exists at a path.
 */
namespace VelraNo.Services.Diagnostics
{
    public interface ICertFileProbe
    {
        bool Exists(string path);
    }
}
