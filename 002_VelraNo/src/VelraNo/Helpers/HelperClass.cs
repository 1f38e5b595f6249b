namespace VelraNo.Helpers
{
    /// <summary>
    /// Folder and file names of the certificates that <see cref="PkiHelper"/> writes, and the usage
    /// purposes that SslViewModel hands back to <see cref="PkiHelper.RequestCertificate"/> when it re-issues one.
    /// Layout under a PKI directory:
    ///   CA/server.ca.cert.pem, CA/server.ca.key.pem           private root CA
    ///   tls-certs/&lt;domain&gt;/&lt;domain&gt;.crt + .key          site (server) certificates
    ///   client-certs|code-certs|smime-certs/&lt;name&gt;/&lt;name&gt;.client.cert.pem …  user certificates (+ .p12)
    /// </summary>
    public static class HelperClass
    {
        // Private root CA.
        public const string Ca_Dir = "CA";
        public const string Server_Ca_Cert = "server.ca.cert.pem";
        public const string Server_Ca_Key = "server.ca.key.pem";

        // Site (TLS server) certificates: tls-certs/<domain>/<domain>.crt and .key (PEM).
        public const string Tls_Certs_Dir = "tls-certs";
        public const string Server_Pem = ".crt";
        public const string Server_Key = ".key";

        // User certificates, one folder per kind.
        public const string Client_Certs_Dir = "client-certs";
        public const string Code_Certs_Dir = "code-certs";
        public const string Smime_Certs_Dir = "smime-certs";
        public const string Client_Pem = "client.cert.pem";
        public const string Code_Pem = "code.cert.pem";
        public const string Cert_Pem_Suffix = ".cert.pem";
        public const string Key_Pem_Suffix = ".key.pem";
        public const string P12_Suffix = ".p12";

        // Usage purposes (AddCertificateModel.UsagePurpose). SMIME is also the marker in the S/MIME file names.
        public const string Client = "Client";
        public const string CodeSigning = "Code Signing";
        public const string ServerandClient = "Server and Client";
        public const string SMIME = "smime";
    }
}
