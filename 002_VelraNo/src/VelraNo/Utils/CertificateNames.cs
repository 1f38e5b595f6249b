namespace VelraNo.Utils
{
    /// <summary>Values of the <c>cert_status</c> column (SslModel.CertStatus), set by PkiHelper.GetCertificateInfo.</summary>
    public static class CertificationStatus
    {
        public const string New = "New";
        public const string Expired = "Expired";
        public const string Bad = "Bad";
    }

    /// <summary>Values of the <c>request_method</c> column (SslModel.RequestMethod).</summary>
    public static class CertificateRequestMethod
    {
        /// <summary>Issued on this machine by the app's private CA.</summary>
        public const string SelfSigned = "self-signed";
    }

    /// <summary>Values of the <c>managed_by</c> column (SslModel.ManagedBy).</summary>
    public static class CertificateManagedBy
    {
        /// <summary>Issued and renewed by the app's own certificate manager (same value PostInstall records).</summary>
        public const string CertMgrSelfSigned = "velrano";
    }
}
