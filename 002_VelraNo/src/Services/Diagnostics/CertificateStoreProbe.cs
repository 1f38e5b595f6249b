using System;
using System.Security.Cryptography.X509Certificates;

namespace VelraNo.Services.Diagnostics;

public sealed class CertificateStoreProbe : ICertificateStoreProbe
{
    public bool IsInstalled(string thumbprint)
    {
        // On Linux LocalMachine/Root is the system trust store (OpenSSL's CA bundle, which
        // update-ca-certificates writes); it is read-only there, which is all this needs.
        if (string.IsNullOrEmpty(thumbprint)) return false;

        // Any failure to open or search the store reports false, the same as a missing
        // certificate. validOnly false also matches expired or untrusted certificates.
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
