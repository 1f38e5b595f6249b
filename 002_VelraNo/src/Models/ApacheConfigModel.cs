/*
 * Holds one editable set of server settings as bindable properties, each seeded with a default
 * read by key through LanguageUtils.GetValue whenever an instance is constructed. The
 * CommunityToolkit source generator turns every [ObservableProperty] field into a public property
 * (httpPort becomes HttpPort). That property's setter raises PropertyChanging and PropertyChanged
 * only when the new value differs, so a bound view refreshes one setting at a time. Three path
 * defaults are passed through PathConvertor before being stored, and a module list is built with a
 * boolean per entry. No value is parsed or checked here, and every setting except AllowSave and
 * Modules is plain text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;
using System.Collections.ObjectModel;

namespace VelraNo.Models
{
    public partial class ApacheConfigModel : ObservableObject
    {
        /// <summary>
        /// The only boolean setting, and it starts true for every new instance; nothing in this
        /// class changes it afterwards, so it stays true until a caller assigns AllowSave.
        /// </summary>
        [ObservableProperty]
        private bool allowSave = true;

        /// <summary>
        /// Ports are held as strings, so HttpPort accepts any text, such as an empty string or
        /// "abc"; turning it into a number and checking its range is left to whatever consumes the
        /// model.
        /// </summary>
        [ObservableProperty]
        private string httpPort = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_HTTP_PORT_DEFAULT_VALUE");

        /// <summary>
        /// Independent of httpPort: nothing here compares the two, so both may hold the same text,
        /// and changing one notifies only under its own property name.
        /// </summary>
        [ObservableProperty]
        private string httpsPort = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_HTTPS_PORT_DEFAULT_VALUE");

        /// <summary>
        /// Like every default in this class, the lookup runs in the field initializer once per new
        /// instance, so a later change in the looked-up source does not reach instances that
        /// already exist.
        /// </summary>
        [ObservableProperty]
        private string serverName = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SERVER_NAME_DEFAULT_VALUE");

        /// <summary>
        /// The looked-up default is passed through PathConvertor.GetFullPathForConfig and its
        /// result is stored; a later assignment to ServerRoot goes straight into the field, so
        /// values set after construction skip that conversion.
        /// </summary>
        [ObservableProperty]
        private string serverRoot = PathConvertor.GetFullPathForConfig(LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SERVER_ROOT_DEFAULT_VALUE"));

        /// <summary>
        /// Stored as text like the other numeric-looking settings; no unit, bound or parsing is
        /// applied in this class.
        /// </summary>
        [ObservableProperty]
        private string timeout = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_TIMEOUT_DEFAULT_VALUE");

        /// <summary>
        /// Generated as MaxKeepAliveRequests; assigning the string it already holds raises no
        /// notification, because the generated setter first compares old and new values with the
        /// default equality comparer.
        /// </summary>
        [ObservableProperty]
        private string maxKeepAliveRequests = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MAX_KEEPALIVE_REQUEST_DEFAULT_VALUE");

        /// <summary>
        /// Read from a different key than keepAlive below, and nothing here keeps the two
        /// consistent with each other.
        /// </summary>
        [ObservableProperty]
        private string keepAliveTimeout = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_KEEPALIVE_TIMEOUT_DEFAULT_VALUE");

        /// <summary>
        /// Generated as AccessFileName, along with partial OnAccessFileNameChanging and
        /// OnAccessFileNameChanged hooks; this class implements none of them, so no extra logic
        /// runs on a change.
        /// </summary>
        [ObservableProperty]
        private string accessFileName = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_ACCEESS_FILE_NAME_DEFAULT_VALUE");

        /// <summary>
        /// Free text rather than an enumeration, so any string can be assigned to UseCanonicalName;
        /// limiting it to accepted choices has to happen in the view or the consumer.
        /// </summary>
        [ObservableProperty]
        private string useCanonicalName = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_USE_CANONICAL_NAME_DEFAULT_VALUE");

        /// <summary>
        /// PropertyChanging fires before the field is overwritten and PropertyChanged after, so a
        /// listener can read the old ServerSignature in the first event and the new one in the
        /// second.
        /// </summary>
        [ObservableProperty]
        private string serverSignature = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SERVER_SIGNATURE_DEFAULT_VALUE");

        /// <summary>
        /// A string, not a bool like allowSave; whatever text is looked up or assigned is kept
        /// verbatim.
        /// </summary>
        [ObservableProperty]
        private string keepAlive = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_KEEPALIVE_DEFAULT_VALUE");

        /// <summary>
        /// Never trimmed or case-normalized here, so a value with a leading space and the same
        /// value without one are stored as different strings.
        /// </summary>
        [ObservableProperty]
        private string hostnameLookups = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_HOSTNAME_LOOKUPS_DEFAULT_VALUE");

        /// <summary>
        /// Changing ServerTokens raises notifications only for that name, not for related settings
        /// such as ServerSignature.
        /// </summary>
        [ObservableProperty]
        private string serverTokens = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SERVER_TOKENS_DEFAULT_VALUE");

        /// <summary>
        /// Any text is accepted for ServerAdmin, with no format check, and an empty string is
        /// stored as is.
        /// </summary>
        [ObservableProperty]
        private string serverAdmin = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SERVER_ADMIN_DEFAULT_VALUE");

        /// <summary>
        /// Plain text, so a consumer that expects one of a fixed set of levels must handle other
        /// values itself.
        /// </summary>
        [ObservableProperty]
        private string logLevel = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_LOG_LEVEL_DEFAULT_VALUE");

        /// <summary>
        /// Each MPM-prefixed setting below is read from its own key; none is derived from another,
        /// so changing one leaves the rest untouched.
        /// </summary>
        [ObservableProperty]
        private string mpmStartServers = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_START_SERVERS_DEFAULT_VALUE");

        /// <summary>
        /// Distinct from mpmThreadsPerChild further down: the two have different keys and different
        /// generated properties, and nothing links them.
        /// </summary>
        [ObservableProperty]
        private string threadsPerChild = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_THREADS_PER_CHILD_DEFAULT_VALUE");

        /// <summary>
        /// Likewise independent of mpmMaxConnectionsPerChild, so an edit to one is not visible
        /// through the other.
        /// </summary>
        [ObservableProperty]
        private string maxRequestsPerChild = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MAX_REQUESTS_PER_CHILD_DEFAULT_VALUE");

        /// <summary>
        /// Minimum and maximum spare threads are separate strings, and this class does not require
        /// the minimum to be the smaller, so "80" and "10" are accepted together.
        /// </summary>
        [ObservableProperty]
        private string mpmMinSpareThreads = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_MIN_SPARE_THREADS_DEFAULT_VALUE");

        /// <summary>
        /// Generated as MpmMaxSpareThreads; the generator only capitalizes the first character, so
        /// the rest of the field name carries over unchanged.
        /// </summary>
        [ObservableProperty]
        private string mpmMaxSpareThreads = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_MAX_SPARE_THREADS_DEFAULT_VALUE");

        /// <summary>
        /// Generated as MpmThreadsPerChild, which cannot clash with ThreadsPerChild because the
        /// prefixed field name differs.
        /// </summary>
        [ObservableProperty]
        private string mpmThreadsPerChild = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_THREADS_PER_CHILD_DEFAULT_VALUE");

        /// <summary>
        /// No arithmetic ties this to the thread counts above, so values that disagree with them
        /// are kept as given.
        /// </summary>
        [ObservableProperty]
        private string mpmMaxRequestWorkers = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_MAX_REQUEST_WORKERS_DEFAULT_VALUE");

        [ObservableProperty]
        private string mpmMaxConnectionsPerChild = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_MPM_MAX_CONNECTIONS_PER_CHILD_DEFAULT_VALUE");

        /// <summary>
        /// Stored unparsed, so an empty string is a valid state for the model.
        /// </summary>
        [ObservableProperty]
        private string sslSessionCacheTimeout = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_SESSION_CACHE_TIMEOUT_DEFAULT_VALUE");

        /// <summary>
        /// Kept as one string; if it lists several entries they are not split here, so changing one
        /// entry means replacing the whole text.
        /// </summary>
        [ObservableProperty]
        private string directoryIndex = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_DIRECTORY_INDEX_DEFAULT_VALUE");

        /// <summary>
        /// Cipher lists are single strings too, and their syntax is not validated in this class.
        /// </summary>
        [ObservableProperty]
        private string sslCipherSuite = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_CIPHER_SUITE_DEFAULT_VALUE");

        /// <summary>
        /// Has its own key apart from sslCipherSuite, and editing one does not copy into the other.
        /// </summary>
        [ObservableProperty]
        private string sslProxyCipherSuite = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_PROXY_CIPHER_SUITE_DEFAULT_VALUE");

        /// <summary>
        /// Held as text like the other switch-like settings, so no boolean conversion happens on
        /// read or write.
        /// </summary>
        [ObservableProperty]
        private string sslHonorCipherOrder = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_HONOR_CIPHER_ORDER_DEFAULT_VALUE");

        /// <summary>
        /// The field keeps its upper-case SNIV letters, so the generated property is
        /// SslStrictSNIVHostCheck and bindings must use that exact spelling.
        /// </summary>
        [ObservableProperty]
        private string sslStrictSNIVHostCheck = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_STRICT_SNI_VHOST_CHECK_DEFAULT_VALUE");

        [ObservableProperty]
        private string protocolsHonorOrder = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_PROTOCOLS_HONOR_ORDER_DEFAULT_VALUE");

        /// <summary>
        /// SslProtocol and SslProxyProtocol mirror the cipher-suite pair above: two keys, two
        /// properties and no link between them.
        /// </summary>
        [ObservableProperty]
        private string sslProtocol = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_PROTOCOL_DEFAULT_VALUE");

        [ObservableProperty]
        private string sslProxyProtocol = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_SSL_PROXY_PROTOCOL_DEFAULT_VALUE");

        /// <summary>
        /// One string however many entries it names, and separate from protocolsHonorOrder above.
        /// </summary>
        [ObservableProperty]
        private string protocols = LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_PROTOCOLS_DEFAULT_VALUE");

        /// <summary>
        /// Unlike serverRoot, this default goes through
        /// PathConvertor.CreateAndGetFullFilePathForConfig, and since that call sits in a field
        /// initializer, whatever it does runs each time an instance is constructed.
        /// </summary>
        [ObservableProperty]
        private string pidFile = PathConvertor.CreateAndGetFullFilePathForConfig(LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_PID_FILE_DEFAULT_VALUE"));

        /// <summary>
        /// Built the same way as pidFile, so each new model makes two
        /// CreateAndGetFullFilePathForConfig calls and one GetFullPathForConfig call; ErrorLog
        /// assigned later bypasses that method.
        /// </summary>
        [ObservableProperty]
        private string errorLog = PathConvertor.CreateAndGetFullFilePathForConfig(LanguageUtils.GetValue("VELRANO_APACHE_CONFIG_ERROR_LOG_DEFAULT_VALUE"));

        /// <summary>
        /// Each entry is built by the ApacheModul constructor from a looked-up string and a
        /// boolean; the first forty get true and every entry after them false. Replacing the
        /// collection through Modules raises PropertyChanged, while adding, removing or moving
        /// items raises CollectionChanged on the collection, so views must listen to both. Every
        /// instance builds its own list, so edits to one model's modules do not reach another's.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ApacheModul> modules = [
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_SO"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CL"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_LBM"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BESFR"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BPRG"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BWG"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BGTFA"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ASBLOCIUOFV"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_IUATM"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_YRFMA"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DSAAZ"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ARPBLOCIOHDM"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BAPBLCOIOIUATMFH"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DEZ"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DA"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_EA"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MEZ"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MIBZ"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_I"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CSLCXMERZDASIU"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AB"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ATP"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUT"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_No"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUBLOCIOE"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GE"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BUAPLIOA"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBINIFM"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_NAFIOU"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIN"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIUAE"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBINFW"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_NIUAXFD"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIFM"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_APXFY"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ATPIUAXFD"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ABI"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GBINEH"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUPBIMRUAXFD"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_HABS"), true),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_NDBT"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GEAXR"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AOUBH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ACLZDTBJCIUMEJAZ"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MNQIURP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XAC"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XALR"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XABM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XALDR"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XAMCEVRWD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ARPBLOCIOPN"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DMK"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_IUAPBOIRPBURFDBPM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XASBYAXFDSCATGRDB"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ATPIUWQD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_HRD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MBER"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUBEH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_APIFM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CWH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBINAZIUMIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIXSAZIUAXFD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBINFDIUMM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_SKIFFOCGPMBIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIB"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MNA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CSPM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_SP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DSAPMBIAXDE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XAMB"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CBBYXAC"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AO"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CNPLU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CNPD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DG"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_EC"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DEF"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_UAAH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ABAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ASUMAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_YAYFD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CABBYAXFD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BMHHHBBGBGIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AXRVMD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AXYM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BUAAD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ACWOBIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AXBIUCIJUIK"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DUAU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AYUCF"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBSUZAD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GBBU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CGBIDH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DK"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_MNIUMIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GGAU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GEUM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DDAM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DAGB"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XBAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_XBBUD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BIYU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BMIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_GEUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BAADP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUEDBD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AIUPZAJH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DMAJ"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ACWAXSBAYM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CHIUA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CQBPBYP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DFAGCACQAWO"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BUBW"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_LTJRLP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_HQ"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_FABLDHG"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CABP"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AUBLIOHDHFEH"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CWBERCHGBSxBKrQ"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ELAFU"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BIUAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CNIPARSBIUMM"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DAFA"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DHD"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ASOPEZaMV"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_BEMAE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_KRIMB"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_CQBzIdE"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_Jr"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AACACBCC"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_ASA_UOPLBa_V"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_JABBABiOHAn"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_DmKoAfdAkX_c_M_zB_C_AKW"), false),
            new(LanguageUtils.GetValue("VELRANO_APACHE_MODULE_AACiCFAXjGx"), false),
        ];

    }
}
