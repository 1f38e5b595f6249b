using System;
using System.Security.Cryptography.X509Certificates;

namespace VelraNo.Services.Diagnostics;

public sealed class CertificateStoreProbe : ICertificateStoreProbe
{
    public bool IsInstalled(string thumbprint)
    {
        // Non-Windows has no LocalMachine/Root trust store to enumerate, so
        // report not-installed rather than attempt an unsupported store open.
        if (!OperatingSystem.IsWindows()) return false;

        try
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(
                X509FindType.FindByThumbprint,
                thumbprint,
                validOnly: false
            );
            return found.Count > 0;
        }
        catch
        {
            return false;
        }
    }
}
