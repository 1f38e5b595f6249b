/*
 * Single-method probe reporting whether a certificate with a given thumbprint is installed.
 */
using System.Security.Cryptography.X509Certificates;

namespace VelraNo.Services.Diagnostics
{
    public interface ICertificateStoreProbe
    {
        bool IsInstalled(string thumbprint);
    }
}
