using System.IO;

namespace VelraNo.Helpers;

// The VelraNo CA certificates that the diagnostics look for in the system trust store.
public static class VelranoCertificateManager
{
    // PEM of the active CA: the app's private CA (PkiHelper), empty until it has been made.
    public static string ActiveCaPemBase64 => File.Exists(PkiHelper.CaCertFile) ? File.ReadAllText(PkiHelper.CaCertFile) : string.Empty;

    // Thumbprint of the CA that earlier versions issued from; this version has none, so it is empty.
    public static string ComputeLegacyCaThumbprint() => string.Empty;
}
