namespace VelraNo.Resources.Languages
{
    /// <summary>
    /// Texts and values BridgeCertService names through its resource class (the resource data is not in the tree):
    /// the certificate form's usage purposes and request methods (AddCertificateModel), the certificates rows'
    /// column values (CertificateNames, Lang), the CA names a bridge call may give, and messages.
    /// </summary>
    public static class CertificateHelper
    {
        // usage purposes (AddCertificateModel's list values)
        public const string RequestTypeServer = "For Local Development";
        public const string RequestTypeUser = "Personal Code";
        public const string RequestTypeClientAndServer = "For LE Legal Certificate";
        public const string RequestTypeCertificateEncryption = "Smime Email";

        // request methods
        public const string RequestTypeAcme = "ACME";
        public const string RequestMethodAutoGen = "LocalMachine";
        public const string CertificateRequestMethodAuto = "self-signed";

        // CA names
        public const string CaLetsEncrypt = "letsencrypt";
        public const string CaLetsEncryptProduction = "letsencrypt_production";
        public const string CaAcmeV2 = "acme_v2";
        public const string CaVelraNoSelfBuilt = "velrano";
        public const string IssuerVelraNo = "VelraNo CA";

        public const string CertificateAlgorithmTypeRsa = "RSA";
        public const string New = "New";
        public const string ReissueScopeAll = "all";
        public const string Empty = "";
        public const string BakSuffix = ".bak";

        // messages (prefix + value + suffix)
        public const string AcmeNotImplementedNetEngineNotReady = "ACME issuing is not available here";
        public const string RequestMethod = "request method ";
        public const string NotOnPhaseEHomeInvalid = " is not supported";
        public const string UsagePurpose = "usage purpose ";
        public const string NotAConfigurableUsagePurpose = " is not a configurable usage purpose";
        public const string Ca = "CA ";
        public const string NotAvailableAcmeNotOnline = " is not available (ACME is not online)";
        public const string CaIssuingAuthority = "issuing authority ";
        public const string InvalidUseCaList = " is invalid (use velrano)";
        public const string ValidityDays = "validity days ";
        public const string HasToBeGreaterThanZero = " has to be greater than zero";
        public const string CertificateSigningFailedPleaseCheckTheLog = "certificate signing failed, please check the log";
        public const string FailedToRemoveTheCertificateDirectoryOnDiskAndCleaningAftDir = "failed to remove the certificate directory ";
        public const string FailedToCleanupTheTemporaryBackupDirBakExCertificateReiss = "failed to clean up the temporary backup directory ";
        public const string CertificateReIssueCertDetailsWasNullSerialNotFoundInTheD = "certificate re-issue: no details for certificate ";
        public const string CommonNameComma = ", common name ";
        public const string NewCrtNewKey = ", new certificate ";
        public const string CertDetailsNullSuffix = " (details were null)";
        public const string G6 = ": ";

        // log category and level
        public const string BridgeCertService = "BridgeCertService";
        public const string Warn = "Warn";
    }
}
