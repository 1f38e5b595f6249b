namespace VelraNo.Utils
{
    /// <summary>
    /// Certificate paths in the tunnel configs.
    /// </summary>
    public static class CertificateConst
    {
        /// <summary>
        /// Folder that certificate paths of older (macOS) databases start with; FrpTemplateEngine moves such
        /// paths to this install's certs folder. Paths that PkiHelper/acme.sh store are absolute and stay as they are.
        /// </summary>
        public const string LOCALHOST_CERT_FOLDER = "/Users/Shared/VelraNo/";
    }
}
