/*
 * Holds the form state for requesting a certificate, and keeps the visible inputs, the offered
 * choices and the permission to send a request in step with each other. The setters form a chain:
 * UsagePurpose sets RequestMethod, RequestMethod resets AlgorithmType and Issuer, AlgorithmType
 * resets KeyLength, and Issuer toggles the email and EAB sections. The Issuer setter and the
 * setters of user-entered fields call CheckRequirement, which recomputes CanRequest and the two
 * validation messages from the current values. Option lists are fixed collections exposed
 * read-only. AlgorithmList and EccValueList switch between the ACME lists and the local lists
 * according to RequestMethod, and every change is announced through ObservableObject.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;

namespace VelraNo.Models;

public partial class AddCertificateModel : ObservableObject
{
    /// <summary>
    /// Fixed choices for the purpose combo. The UsagePurpose setter and CheckRequirement branch on
    /// the purpose string, so any change here must be matched there.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _usagePurposeList =
    [
        new("ForLocal", "For Local Development"),
        new("ForLEGalCertificate", "For LE Legal Certificate"),
        new("PersonalCode", "Personal Code"),
        new("SmimeEmail", "Smime Email")
    ];

    /// <summary>
    /// Request methods. UsagePurpose forces index 0 for every purpose other than local development,
    /// and AlgorithmList, EccValueList, RequestMethod and CheckRequirement branch on the string
    /// "ACME".
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _requestMethodList =
    [
        new("LocalMachine", "LocalMachine"),
        new("LetsEncryptManual", "ACME")
    ];

    /// <summary>
    /// Issuer choices for the non-ACME path. Its single "-" entry is what RequestMethod assigns to
    /// Issuer when the method is not ACME.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _issuerList =
    [
        new("-", "-")
    ];

    /// <summary>
    /// Issuer choices for ACME, addressed by position. Index 2 turns on the EAB section in the
    /// Issuer setter, indices 0 and 1 show the email box, and RequestMethod picks index 1 as the
    /// ACME default, so reordering entries changes behaviour.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _issuerList2 =
    [
        new("LetsEncryptProduction", "Let's Encrypt Production"),
        new("Let's Encrypt Staging", "Let's Encrypt Staging"),
        new("ZeroSSL", "ZeroSSL")
    ];

    /// <summary>
    /// Algorithms offered for the local request method, exposed as VelraNoAlgorithmList.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _serBayAlgorithmList =
    [
        new("ECDSA", "ECDSA")
    ];

    /// <summary>
    /// Algorithms offered when RequestMethod is "ACME".
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _acmeAlgorithmList =
    [
        new("ECDSA", "ECDSA"),
        new("RSA", "RSA")
    ];

    /// <summary>
    /// Curves for the local method. Index 1 is the one AlgorithmType picks as its reset value.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _serBayEccValueList =
    [
        new("prime256v1", "prime256v1"),
        new("secp384r1", "secp384r1"),
        new("secp521r1", "secp521r1")
    ];

    /// <summary>
    /// Curves for ACME. Index 1 also holds secp384r1 here, so the reset in AlgorithmType lands on
    /// the same curve for either method.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _acmeEccValueList =
    [
        new("prime256v1", "prime256v1"),
        new("secp384r1", "secp384r1")
    ];

    /// <summary>
    /// RSA key sizes. AlgorithmType resets KeyLength to index 2 for any algorithm other than ECDSA,
    /// so 4096 must stay in that slot.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _rsaValueList =
    [
        new("1024", "1024"),
        new("2048", "2048"),
        new("4096", "4096")
    ];

    /// <summary>
    /// DNS providers for ACME validation. The dns_ strings here match the cases in the
    /// DnsApiProvider setter, which picks a help address for each one.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _dnsApiProviderList =
    [
        new("Alibaba Cloud (Aliyun)", "dns_ali"),
        new("UCloud UDNS", "dns_uclouddns"),
        new("ByteDance Cloud (Volcengine)", "dns_volcengine"),
        new("Cloudflare", "dns_cf"),
        new("GoDaddy", "dns_gd"),
        new("Tencent Cloud (DNSPod China)", "dns_tencent"),
        new("Tencent Cloud (DNSPod International)", "dns_dp"),
        new("AWS", "dns_aws"),
        new("Tencent Cloud (Tencent Cloud DNS Private)", "dns_tencentcloud"),
        new("Google Cloud DNS", "dns_gcloud"),
        new("Azure DNS", "dns_azure"),
        new("Gandi LiveDNS", "dns_gandi_livedns"),
        new("Linode", "dns_linode_v4"),
        new("Huawei Cloud", "dns_huaweicloud"),
        new("NameCheap", "dns_namecheap"),
        new("htMail", "dns_htmail"),
        new("AWS Doubles", "dns_aws_double"),
        new("ZeroSSL", "dns_zzz"),
        new("DNS Provider A", "dns_provider_a"),
        new("DNS Provider B", "dns_provider_b")
    ];

    // 算法
    private string _algorithmType = string.Empty;

    // 证书域名
    private string _commonName = string.Empty;

    // 备用名（SAN）
    private string _domains = string.Empty;

    // ACME 签发机构
    private string _issuer = string.Empty;

    // DNS 服务商
    private string _dnsApiProvider = "dns_cf";

    // 曲线
    private string _keyLength = string.Empty;

    // 用途
    private string _usagePurpose = string.Empty;

    // 请求方式
    private string _requestMethod = string.Empty;

    // 启用请求方式
    private bool _isEnableRequestMethod;

    // Email 地址
    private string _emailAddress = string.Empty;

    /// <summary>
    /// Required by CheckRequirement whenever UsagePurpose is not local development; the
    /// UsagePurpose setter shows the password box in that same case.
    /// </summary>
    private string _password = string.Empty;

    // EAB Key Id（ZeroSSL）
    private string _eabKeyId = string.Empty;

    // EAB HMAC
    private string _eabHmacKey = string.Empty;

    // API 授权码
    private string _dnsApiTokens = string.Empty;

    // 是否可以申请
    private bool _canRequest;

    // 是否显示 Email
    private bool _isShowEmailBox;

    // 是否显示域名
    private bool _isShowDomainBox;

    // 是否显示密码框
    private bool _isShowPasswordBox;

    // 是否显示 ACME 内容
    private bool _isShowAcemContent;

    /// <summary>
    /// Set by AlgorithmType: true only when the algorithm is ECDSA, so the curve choices are shown.
    /// </summary>
    private bool _isShowEccValue;

    // 是否显示 EBA 内容
    private bool _isShowEabContent;

    // 是否显示 DNS APi Token
    private bool _isShowDnsApiToken;

    // 错误消息
    [ObservableProperty]
    private string _domainValidationError = string.Empty;

    /// <summary>
    /// The toolkit generates DnsApiTokensValidationError with change notification. CheckRequirement
    /// clears it on every call and fills it only when the token contains square brackets.
    /// </summary>
    [ObservableProperty]
    private string _dnsApiTokensValidationError = string.Empty;

    [ObservableProperty]
    private string _requestLog = string.Empty;

    [ObservableProperty]
    private bool _isRequesting;

    [ObservableProperty]
    private string _requestStatus = string.Empty;

    /// <summary>
    /// Receives the help address chosen by the DnsApiProvider setter, or empty for an unknown
    /// provider. It stays empty until that setter runs, because the field default for the provider
    /// does not go through the setter.
    /// </summary>
    [ObservableProperty]
    private string _dnsApiTokensWatermark = string.Empty;

    // 是否本地为日志模式
    [ObservableProperty]
    private bool _isEnableDebug;

    /// <summary>
    /// Changing the algorithm always resets KeyLength, so it never holds a value from the other
    /// algorithm's list. ECDSA shows the curves and picks EccValueList[1] (secp384r1); anything
    /// else hides them and picks RsaValueList[2] (4096).
    /// </summary>
    public string AlgorithmType
    {
        get => _algorithmType;
        set
        {
            _algorithmType = value;
            OnPropertyChanged(nameof(AlgorithmType));

            if (value == "ECDSA")
            {
                // 显示 ECDSA 的值.
                IsShowEccValue = true;

                // 重置 KeyLength.
                KeyLength = EccValueList[1].Value; // secp384r1.
                return;
            }

            // 隐藏 ECDSA 的值.
            IsShowEccValue = false;

            // 重置 KeyLength.
            KeyLength = RsaValueList[2].Value; // 4096
        }
    }

    /// <summary>
    /// Combined label: for example, AlgorithmType "ECDSA" with KeyLength "secp384r1" gives "ECDSA
    /// secp384r1". It raises no notification of its own, so readers must re-read it after either
    /// part changes.
    /// </summary>
    public string AlgorithmString => AlgorithmType + " " + KeyLength;

    // 算法列表的值（AddCertificateViewModel 比较用）
    public string AlgorithmRSA => "RSA";

    public string AlgorithmECDSA => "ECDSA";

    /// <summary>
    /// Every edit re-runs CheckRequirement. An empty common name is the first check, and it blocks
    /// the request without any message.
    /// </summary>
    public string CommonName
    {
        get => _commonName;
        set
        {
            _commonName = value;
            OnPropertyChanged(nameof(CommonName));
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// Comma-separated alternative names. Only the first entry is validated against a leading
    /// wildcard, and UsagePurpose clears this field for any purpose other than local development.
    /// </summary>
    public string Domains
    {
        get => _domains;
        set
        {
            _domains = value;
            OnPropertyChanged(nameof(Domains));
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// Null or empty values are ignored, so the previous issuer stays in place. Otherwise the value
    /// is matched by position in the ACME issuer list: index 2 shows the EAB fields and hides
    /// email, indices 0 and 1 hide EAB and show email, and anything else, such as "-", hides both.
    /// Every accepted value ends with CheckRequirement, because the EAB and email rules depend on
    /// it.
    /// </summary>
    public string Issuer
    {
        get => _issuer;
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            _issuer = value;
            OnPropertyChanged(nameof(Issuer));

            if (value == _issuerList2[2].Value)
            {
                // ZeroSSL.
                IsShowEabContent = true;

                // 隐藏 Email
                IsShowEmailBox = false;
                this.CheckRequirement();
                return;
            }

            IsShowEabContent = false;

            if (value == _issuerList2[0].Value || value == _issuerList2[1].Value)
            {
                // 显示 Email
                IsShowEmailBox = true;
                this.CheckRequirement();
                return;
            }

            // 隐藏 Email
            IsShowEmailBox = false;
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// Stores the provider and puts a matching help address into DnsApiTokensWatermark. An unknown
    /// value, null included, falls to the default case and gives an empty watermark. Several
    /// providers share one address, and this setter does not re-run CheckRequirement.
    /// </summary>
    public string DnsApiProvider
    {
        get => _dnsApiProvider;
        set
        {
            _dnsApiProvider = value;
            OnPropertyChanged(nameof(DnsApiProvider));

            string url;

            switch (value)
            {
                case "dns_ali":
                    url = "https://help.aliyun.com/zh/dns/api-reference/manage-an-access-control-policy";
                    break;
                case "dns_uclouddns":
                    url = "https://console.ucloud.cn/api/manage";
                    break;
                case "dns_volcengine":
                    url = "https://doc.volcengine.com/docs/6755/1144998?lang=zh";
                    break;
                case "dns_cf":
                    url = "https://dash.cloudflare.com/profile/api-tokens";
                    break;
                case "dns_gd":
                    url = "https://developer.godaddy.com/keys";
                    break;
                case "dns_tencent":
                    url = "https://console.cloud.tencent.com/";
                    break;
                case "dns_dp":
                case "dns_tencentcloud":
                case "dns_htmail":
                    url = "https://docs.dnspod.cn/api/5f561da9e1ba390e1f100946/";
                    break;
                case "dns_aws":
                    url = "https://console.aws.amazon.com/iam/home?#security_credential";
                    break;
                case "dns_gcloud":
                    url = "https://cloud.google.com/";
                    break;
                case "dns_azure":
                    url = "https://portal.azure.com/";
                    break;
                case "dns_gandi_livedns":
                    url = "https://admin.gandi.net/organizations/account/pat";
                    break;
                case "dns_linode_v4":
                case "dns_huaweicloud":
                    url = "https://cloud.linode.com/profile/tokens";
                    break;
                case "dns_namecheap":
                    url = "https://ap.www.namecheap.com/settings/tools/apiaccess/";
                    break;
                case "dns_aws_double":
                    url = "https://console.aws.amazon.com/iam/home?#security_credential";
                    break;
                case "dns_zzz":
                    url = "https://developers.cloudflare.com/fundamentals/api/get-started/create-token/";
                    break;
                case "dns_provider_a":
                    url = "https://provider-a.example/api-tokens";
                    break;
                case "dns_provider_b":
                    url = "https://provider-b.example/api-tokens";
                    break;
                default:
                    url = string.Empty;
                    break;
            }

            DnsApiTokensWatermark = url;
        }
    }

    /// <summary>
    /// Null or empty values are ignored and keep the last key length, so only a real choice
    /// overrides the resets in AlgorithmType.
    /// </summary>
    public string KeyLength
    {
        get => _keyLength;
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            _keyLength = value;
            OnPropertyChanged(nameof(KeyLength));
        }
    }

    /// <summary>
    /// An empty purpose is stored but changes nothing else. Any other purpose first unlocks the
    /// request method and hides the password box. For every purpose except local development, it
    /// then forces RequestMethod to the first list entry, which runs that setter's own resets. Only
    /// after that does it hide the domain box, lock the method, show the password box and clear
    /// Domains. Because these steps follow the RequestMethod assignment, they override the
    /// visibility it set; the email box is decided last.
    /// </summary>
    public string UsagePurpose
    {
        get => _usagePurpose;
        set
        {
            _usagePurpose = value;
            OnPropertyChanged(nameof(UsagePurpose));

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            IsEnableRequestMethod = true;

            IsShowPasswordBox = false;

            if (value != "For Local Development")
            {
                RequestMethod = _requestMethodList[0].Value;

                IsShowDomainBox = false;

                IsEnableRequestMethod = false;

                IsShowPasswordBox = true;

                // Clearing Domains also runs CheckRequirement through its setter.
                Domains = string.Empty;
            }
            else
            {
                IsShowDomainBox = true;
            }

            if (value == "For LE Legal Certificate")
            {
                IsShowEmailBox = true;
                return;
            }

            IsShowEmailBox = false;
        }
    }

    /// <summary>
    /// The method is stored before anything else, because AlgorithmList and EccValueList read it
    /// and the AlgorithmType reset below looks up EccValueList. The reset runs even for an empty
    /// value, which then returns before touching visibility or Issuer.
    /// </summary>
    public string RequestMethod
    {
        get => _requestMethod;
        set
        {
            _requestMethod = value;
            OnPropertyChanged(nameof(RequestMethod));

            // These lists are computed from RequestMethod and have no setters, so their change
            // must be raised here for bound combos to reload.
            OnPropertyChanged(nameof(AlgorithmList));

            OnPropertyChanged(nameof(EccValueList));

            // 重置类型
            AlgorithmType = "ECDSA";

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // ACME shows its own section, the domain box and the token box, and defaults Issuer to
            // index 1 of the ACME list. That Issuer assignment also runs CheckRequirement.
            if (value == "ACME")
            {
                IsShowAcemContent = true;

                IsShowDomainBox = true;

                IsShowDnsApiToken = true;

                // 签发机构.
                Issuer = _issuerList2[1].Value; // Let's Encrypt Staging.
                return;
            }

            // Any other method hides the ACME parts and the email box, then sets the domain box
            // from the purpose before the issuer is reset to "-".
            IsShowDnsApiToken = false;

            IsShowAcemContent = false;

            IsShowEmailBox = false;

            // 显示域名（用途：本地开发环境）
            if (UsagePurpose == "For Local Development")
            {
                IsShowDomainBox = true;
            }
            else if (UsagePurpose == "For LE Legal Certificate")
            {
                IsShowEmailBox = true;

                IsShowDomainBox = false;
            }
            else
            {
                IsShowDomainBox = false;
            }

            // 签发机构.
            Issuer = _issuerList[0].Value;
        }
    }

    // 证书管理
    public string ManagedBy { get; set; } = string.Empty;

    public bool IsEnableRequestMethod
    {
        get => _isEnableRequestMethod;
        set
        {
            _isEnableRequestMethod = value;
            OnPropertyChanged(nameof(IsEnableRequestMethod));
        }
    }

    /// <summary>
    /// Required for the legal-certificate purpose, and for ACME while the email box is visible.
    /// </summary>
    public string EmailAddress
    {
        get => _emailAddress;
        set
        {
            _emailAddress = value;
            OnPropertyChanged(nameof(EmailAddress));
            this.CheckRequirement();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged(nameof(Password));
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// EabKeyId and EabHmacKey must both be non-empty only when Issuer equals the literal checked
    /// in CheckRequirement.
    /// </summary>
    public string EabKeyId
    {
        get => _eabKeyId;
        set
        {
            _eabKeyId = value;
            OnPropertyChanged(nameof(EabKeyId));
            this.CheckRequirement();
        }
    }

    public string EabHmacKey
    {
        get => _eabHmacKey;
        set
        {
            _eabHmacKey = value;
            OnPropertyChanged(nameof(EabHmacKey));
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// Tokens for the chosen DNS provider. They are required for ACME and rejected if they contain
    /// '[' or ']'.
    /// </summary>
    public string DnsApiTokens
    {
        get => _dnsApiTokens;
        set
        {
            _dnsApiTokens = value;
            OnPropertyChanged(nameof(DnsApiTokens));
            this.CheckRequirement();
        }
    }

    /// <summary>
    /// Within this class, only CheckRequirement writes this value.
    /// </summary>
    public bool CanRequest
    {
        get => _canRequest;
        set
        {
            _canRequest = value;
            OnPropertyChanged(nameof(CanRequest));
        }
    }

    public bool IsShowEmailBox
    {
        get => _isShowEmailBox;
        set
        {
            _isShowEmailBox = value;
            OnPropertyChanged(nameof(IsShowEmailBox));
        }
    }

    public bool IsShowDomainBox
    {
        get => _isShowDomainBox;
        set
        {
            _isShowDomainBox = value;
            OnPropertyChanged(nameof(IsShowDomainBox));
        }
    }

    public bool IsShowPasswordBox
    {
        get => _isShowPasswordBox;
        set
        {
            _isShowPasswordBox = value;
            OnPropertyChanged(nameof(IsShowPasswordBox));
        }
    }

    public bool IsShowAcemContent
    {
        get => _isShowAcemContent;
        set
        {
            _isShowAcemContent = value;
            OnPropertyChanged(nameof(IsShowAcemContent));
        }
    }

    public bool IsShowEccValue
    {
        get => _isShowEccValue;
        set
        {
            _isShowEccValue = value;
            OnPropertyChanged(nameof(IsShowEccValue));
        }
    }

    public bool IsShowEabContent
    {
        get => _isShowEabContent;
        set
        {
            _isShowEabContent = value;
            OnPropertyChanged(nameof(IsShowEabContent));
        }
    }

    public bool IsShowDnsApiToken
    {
        get => _isShowDnsApiToken;
        set
        {
            _isShowDnsApiToken = value;
            OnPropertyChanged(nameof(IsShowDnsApiToken));
        }
    }

    /// <summary>
    /// JsonIgnore keeps these fixed option lists out of System.Text.Json output.
    /// </summary>
    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> UsagePurposeList => _usagePurposeList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> RequestMethodList => _requestMethodList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> IssuerList => _issuerList;

    public ObservableCollection<ComboItemModel<string>> IssuerList2 => _issuerList2;

    /// <summary>
    /// Chosen by RequestMethod on each read. The RequestMethod setter raises its change
    /// notification, because nothing else would.
    /// </summary>
    [JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> AlgorithmList =>
        RequestMethod == "ACME" ? AcmeAlgorithmList : VelraNoAlgorithmList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> VelraNoAlgorithmList => _serBayAlgorithmList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> AcmeAlgorithmList => _acmeAlgorithmList;

    [JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> EccValueList =>
        RequestMethod == "ACME" ? AcmeEccValueList : VelraNoEccValueList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> VelraNoEccValueList => _serBayEccValueList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> AcmeEccValueList => _acmeEccValueList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> RsaValueList => _rsaValueList;

    [JsonIgnore] public ObservableCollection<ComboItemModel<string>> DnsApiProviderList => _dnsApiProviderList;

    /// <summary>
    /// Recomputes CanRequest from scratch. Both messages are cleared first, so a message from an
    /// earlier call disappears once the input changes. Checks run in a fixed order, and the first
    /// failure sets CanRequest to false and returns, so at most one message is set per call. Only
    /// the domain check and the token check produce a message; other failures just disable the
    /// request.
    /// </summary>
    private void CheckRequirement()
    {
        // 检查证书域名
        DomainValidationError = string.Empty;

        // 检查 DNS API Token
        DnsApiTokensValidationError = string.Empty;
        if (string.IsNullOrEmpty(CommonName))
        {
            CanRequest = false;
            return;
        }

        if (UsagePurpose == "For LE Legal Certificate" && string.IsNullOrEmpty(EmailAddress))
        {
            CanRequest = false;
            return;
        }

        if (UsagePurpose != "For Local Development" && string.IsNullOrEmpty(Password))
        {
            CanRequest = false;
            return;
        }

        if (UsagePurpose == "For Local Development" && string.IsNullOrEmpty(Domains))
        {
            CanRequest = false;
            return;
        }

        // Validate domain names.
        if (UsagePurpose == "For Local Development" && !string.IsNullOrEmpty(Domains))
        {
            // Only the trimmed text before the first comma is checked. For example, "*.dev.local,
            // a.local" is rejected, while "a.local, *.dev.local" passes.
            var firstDomain = Domains.Split(',')[0].Trim();

            if (firstDomain.StartsWith("*.") || firstDomain.StartsWith("*.") || firstDomain.StartsWith("*."))
            {
                this.DomainValidationError = LanguageManager.GetTranslatedText("InvalidDomainName");

                CanRequest = false;

                return;
            }
        }

        if (RequestMethod == "ACME" && string.IsNullOrEmpty(DnsApiTokens))
        {
            CanRequest = false;
            return;
        }

        if (RequestMethod == "ACME" && !string.IsNullOrEmpty(DnsApiTokens))
        {
            // Square brackets anywhere in the token text are rejected with a translated message;
            // for example, "[abc]" fails.
            if (DnsApiTokens.Contains('[') || DnsApiTokens.Contains(']'))
            {
                this.DnsApiTokensValidationError = LanguageManager.GetTranslatedText("InvalidDnsApiTokenFormat");

                CanRequest = false;

                return;
            }
        }

        // Uses visibility as the rule: an email is needed only while the email box is shown, and
        // the Issuer setter controls that box.
        if (RequestMethod == "ACME" && IsShowEmailBox && string.IsNullOrEmpty(EmailAddress))
        {
            CanRequest = false;
            return;
        }

        // Validation for ZeroSSL.
        if (Issuer == "ZeroSSL")
        {
            if (string.IsNullOrEmpty(EabKeyId) || string.IsNullOrEmpty(EabHmacKey))
            {
                CanRequest = false;
                return;
            }
        }

        // Reached only when every check above has passed.
        CanRequest = true;
    }
}
