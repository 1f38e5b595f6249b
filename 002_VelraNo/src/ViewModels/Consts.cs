using VelraNo.Services;

namespace VelraNo
{
    /// <summary>
    /// Values the Add-certificate page compares and builds paths from (written from AddCertificateViewModel, its only caller):
    /// the purposes and methods are the values of AddCertificateModel's lists, the plans those of SubscriptionModel.
    /// </summary>
    public static class Consts
    {
        // 用途（AddCertificateModel.UsagePurposeList 的值）
        public const string TslPurposeServer = "For Local Development";
        public const string TslPurposeApp = "For LE Legal Certificate";
        public const string TslPurposeCode = "Personal Code";
        public const string TslPurposeEmail = "Smime Email";

        // 请求方式：ACME 通过 acme.sh 签发（VIP）
        public const string ManualRequest = "ACME";
        public const string ManagedByManual = "acme.sh";
        public const string ManagedByVelraNo = "velrano";

        // 订阅方案（SubscriptionModel.Plan 小写，账户接口给出的方案名）：free 免费，starter/pro 付费
        public const string SubscriptionFree = "free";
        public const string SubscriptionStarter = "starter";
        public const string SubscriptionPro = "pro";

        // 签发机构（AddCertificateModel.IssuerList2 的值）
        public const string IssuerLetsEncrypt = "Let's Encrypt Production";
        public const string IssuerZeroSSL = "ZeroSSL";
        public const string IssuerBuypass = "Buypass";

        // 密钥长度（AddCertificateModel 的曲线/RSA 列表的值）
        public const string ECDSA_P256 = "prime256v1";
        public const string ECDSA_P384 = "secp384r1";
        public const string RSA_2048 = "2048";
        public const string RSA_3072 = "3072";
        public const string RSA_4096 = "4096";
        public const string RSA_8192 = "8192";

        // acme.sh（服务包 "acme"，安装在 PackageInstaller 解压它的位置 package/acme/<主版本>）
        public const string ServicePackageAcme = "acme";
        public static string AcmeHome => VelraNo.PackageManager.PackageInstaller.GetExtractPath(ServicePackageAcme,
            AppSettings.Instance.AllServices.FirstOrDefault(s => s.ServiceName == ServicePackageAcme)?.MajorVersion ?? string.Empty)[1];
        public static string AcmeScript => Path.Combine(AcmeHome, "acme.sh");
        public static string AcmeConfig => Path.Combine(AcmeHome, "config.json");
        public static string AcmeConfigTemplate => Path.Combine(AcmeHome, "config.template.json");
        public static string Acme => Path.Combine(AcmeHome, "acme.log");
        public static string SslDirectory => Path.Combine(AppLayout.VelranoSysSslCaPath, "acme") + Path.DirectorySeparatorChar;
        public const string PrependLetsEncryptShellPath = "letsencrypt";
        public const string PrependZeroSSLShellPath = "zerossl";
        public const string PrependRsaAcmeShellPath = "";
        public const string PrependEccAcmeShellPath = "--keylength ec-384";
    }
}
