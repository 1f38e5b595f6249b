using System;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Utils;
using VelraNo.ViewModels;

namespace VelraNo.Models;

/// <summary>
/// One site (a row of the sites table): the websites page list item, and what HostManager, the
/// vhost templates, the tunnels and the bridge read and save.
/// </summary>
public partial class WebsiteNavItemModel : ObservableObject
{
    // PHP X.Y's FastCGI server listens on 127.0.0.1:90XY (ServiceConfigData: 5.3 → 9053 … 8.6 → 9086).
    private const string PhpFastCgiHost = "127.0.0.1";
    private const int PhpFastCgiBasePort = 9000;
    private static readonly Regex PhpMajorVersionRegex = new(@"(\d+)\.(\d+)", RegexOptions.Compiled);

    /// <summary>Global default PHP version, used when the site has none of its own.</summary>
    private readonly string _defaultPhpVersion = string.Empty;

    /// <summary>The websites page that listed this site (null for rows read outside the page).</summary>
    public WebsiteViewModel? Owner { get; }

    [ObservableProperty] private long? _id;
    [ObservableProperty] private string _name = string.Empty;
    /// <summary>Comma-separated domains; the first one names the vhost and certificate files.</summary>
    [ObservableProperty] private string _domains = string.Empty;
    [ObservableProperty] private bool _isEnabled;
    /// <summary>Selected in the page list.</summary>
    [ObservableProperty] private bool _isActive;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHttps))]
    private HostProtocolType _webProtocol = HostProtocolType.Http;

    [ObservableProperty] private WebsiteType _websiteType = WebsiteType.Php;
    [ObservableProperty] private WebServerType _webServerType = WebServerType.DEFAULT;

    /// <summary>PHP version as stored in the sites table (the PHP service's display name).</summary>
    [ObservableProperty] private string _phpVersion = string.Empty;
    /// <summary>The installed PHP service matching <see cref="PhpVersion"/>; null when it is not known.</summary>
    [ObservableProperty] private VersionItem? _phpVersionItem;
    [ObservableProperty] private PhpRewriteRule _phpRewriteRule = PhpRewriteRule.None;
    /// <summary>Rewrite rule chosen by name (built-in or custom template); see RewriteRuleManager.</summary>
    [ObservableProperty] private string _phpRewriteRuleName = string.Empty;

    [ObservableProperty] private bool _isCustomPort;
    [ObservableProperty] private string _httpPort = "80";
    [ObservableProperty] private string _httpsPort = "443";

    [ObservableProperty] private SSLMode _sslMode = SSLMode.VelraNo_CA;
    /// <summary>ID of the bound row in the certificates table (empty when none).</summary>
    [ObservableProperty] private string _sslId = string.Empty;
    [ObservableProperty] private string _sslCertPath = string.Empty;
    [ObservableProperty] private string _sslKeyPath = string.Empty;
    /// <summary>The certificate an ACME site uses (resolved from <see cref="SslId"/>).</summary>
    [ObservableProperty] private SslModel? _acmeCertificateItem;

    [ObservableProperty] private string _publicRootPath = string.Empty;
    [ObservableProperty] private string _starred = string.Empty;

    [ObservableProperty] private bool _isFullyCustomMode;
    /// <summary>Saved full vhost config of a fully-custom site.</summary>
    [ObservableProperty] private string _fullyCustomCode = string.Empty;
    /// <summary>Config being edited; copied to <see cref="FullyCustomCode"/> when the site is saved.</summary>
    [ObservableProperty] private string _customConfgFileConent = string.Empty;

    [ObservableProperty] private string _redirectCode = string.Empty;
    [ObservableProperty] private string _redirectURL = string.Empty;
    [ObservableProperty] private string _proxyHost = string.Empty;
    [ObservableProperty] private string _proxyPort = string.Empty;

    [ObservableProperty] private bool _isCorsEnabled;
    /// <summary>CORS settings as JSON (what the cors_factor column holds).</summary>
    [ObservableProperty] private string _cors = string.Empty;
    [ObservableProperty] private CorsModel _corsFactor = new();

    [ObservableProperty] private string _websiteGroupId = string.Empty;
    [ObservableProperty] private bool _isDeletable = true;
    [ObservableProperty] private bool _isEditable = true;
    [ObservableProperty] private DateTime _createdAt = DateTime.Now;
    [ObservableProperty] private DateTime _updatedAt = DateTime.Now;

    /// <summary>True when the site serves HTTPS (alone or beside HTTP).</summary>
    public bool IsHttps => WebProtocol is HostProtocolType.Https or HostProtocolType.HttpHttps;

    public WebsiteNavItemModel()
    {
    }

    /// <summary>A site read from the sites table (arguments in the table's column order).</summary>
    public WebsiteNavItemModel(long id, string? name, string? domains, long webProtocol, long websiteType,
        long webServerType, string? phpVersion, long phpRewriteRule, bool isCustomPort, string? httpPort,
        string? httpsPort, long sslMode, string? sslId, string? sslKeyPath, string? sslCertPath,
        string? publicRootPath, string? starred, bool isFullyCustomMode, string? fullyCustomCode,
        string? redirectCode, string? redirectURL, string? proxyHost, string? proxyPort, bool isCorsEnabled,
        string? corsFactor, string? websiteGroupId, bool isEnabled, bool isDeletable, bool isEditable,
        string? createdAt, string? updatedAt, string? defaultPHPVersion)
        : this(null, id, name, domains, webProtocol, websiteType, webServerType, phpVersion, phpRewriteRule,
            isCustomPort, httpPort, httpsPort, sslMode, sslId, sslKeyPath, sslCertPath, publicRootPath, starred,
            isFullyCustomMode, fullyCustomCode, redirectCode, redirectURL, proxyHost, proxyPort, isCorsEnabled,
            corsFactor, websiteGroupId, isEnabled, isDeletable, isEditable, createdAt, updatedAt, defaultPHPVersion)
    {
    }

    /// <summary>A site read from the sites table for the websites page.</summary>
    public WebsiteNavItemModel(WebsiteViewModel? websiteViewModel, long id, string? name, string? domains,
        long webProtocol, long websiteType, long webServerType, string? phpVersion, long phpRewriteRule,
        bool isCustomPort, string? httpPort, string? httpsPort, long sslMode, string? sslId, string? sslKeyPath,
        string? sslCertPath, string? publicRootPath, string? starred, bool isFullyCustomMode,
        string? fullyCustomCode, string? redirectCode, string? redirectURL, string? proxyHost, string? proxyPort,
        bool isCorsEnabled, string? corsFactor, string? websiteGroupId, bool isEnabled, bool isDeletable,
        bool isEditable, string? createdAt, string? updatedAt, string? defaultPHPVersion)
    {
        Owner = websiteViewModel;
        _defaultPhpVersion = defaultPHPVersion ?? string.Empty;

        Id = id;
        Name = name ?? string.Empty;
        Domains = domains ?? string.Empty;
        WebProtocol = (HostProtocolType)webProtocol;
        WebsiteType = (WebsiteType)websiteType;
        WebServerType = (WebServerType)webServerType;
        PhpVersion = phpVersion ?? string.Empty;
        PhpRewriteRule = (PhpRewriteRule)phpRewriteRule;
        IsCustomPort = isCustomPort;
        HttpPort = httpPort ?? string.Empty;
        HttpsPort = httpsPort ?? string.Empty;
        SslMode = (SSLMode)sslMode;
        SslId = sslId ?? string.Empty;
        // The stored paths win over those of the resolved ACME certificate.
        SslKeyPath = sslKeyPath ?? string.Empty;
        SslCertPath = sslCertPath ?? string.Empty;
        PublicRootPath = publicRootPath ?? string.Empty;
        Starred = starred ?? string.Empty;
        IsFullyCustomMode = isFullyCustomMode;
        FullyCustomCode = fullyCustomCode ?? string.Empty;
        CustomConfgFileConent = FullyCustomCode;
        RedirectCode = redirectCode ?? string.Empty;
        RedirectURL = redirectURL ?? string.Empty;
        ProxyHost = proxyHost ?? string.Empty;
        ProxyPort = proxyPort ?? string.Empty;
        IsCorsEnabled = isCorsEnabled;
        Cors = corsFactor ?? string.Empty;
        CorsFactor = ParseCors(Cors);
        WebsiteGroupId = websiteGroupId ?? string.Empty;
        IsEnabled = isEnabled;
        IsDeletable = isDeletable;
        IsEditable = isEditable;
        CreatedAt = ParseDate(createdAt);
        UpdatedAt = ParseDate(updatedAt);
    }

    /// <summary>
    /// PHP version the site runs ("8.4"): its own version, else the global default. Empty when neither names one.
    /// </summary>
    public string GetPHPVersion()
    {
        foreach (var candidate in new[] { PhpVersionItem?.VersionNumber, PhpVersion, _defaultPhpVersion })
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }

            var match = PhpMajorVersionRegex.Match(candidate);
            if (match.Success)
            {
                return match.Value;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// FastCGI address of the site's PHP version ("127.0.0.1:9084" for 8.4); PHP's stock 9000 when no version is known.
    /// </summary>
    public string GetPHPVersionAsPort()
    {
        var match = PhpMajorVersionRegex.Match(GetPHPVersion());
        var port = PhpFastCgiBasePort;
        if (match.Success)
        {
            port += int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) * 10
                    + int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        }

        return $"{PhpFastCgiHost}:{port}";
    }

    /// <summary>Sets the SSL mode without the page's interaction (bridge / HostManager requests).</summary>
    public void SetSslModeHeadless(SSLMode sslMode)
    {
        SslMode = sslMode;
    }

    /// <summary>
    /// Turns fully-custom mode on or off without the page's editor. Turning it on starts the config being
    /// edited from the saved one, so a save keeps the stored config unless new code is given.
    /// </summary>
    public void SetFullyCustomModeHeadless(bool isFullyCustomMode)
    {
        IsFullyCustomMode = isFullyCustomMode;
        if (isFullyCustomMode && string.IsNullOrEmpty(CustomConfgFileConent))
        {
            CustomConfgFileConent = FullyCustomCode;
        }
    }

    partial void OnPhpVersionChanged(string value)
    {
        if (PhpVersionItem?.VersionDisplayName != value)
        {
            PhpVersionItem = FindPhpVersionItem(value);
        }
    }

    partial void OnPhpVersionItemChanged(VersionItem? value)
    {
        if (value != null && value.VersionDisplayName != PhpVersion)
        {
            PhpVersion = value.VersionDisplayName;
        }
    }

    partial void OnSslModeChanged(SSLMode value) => ResolveAcmeCertificate();

    partial void OnSslIdChanged(string value) => ResolveAcmeCertificate();

    partial void OnAcmeCertificateItemChanged(SslModel? value)
    {
        if (value == null || SslMode != SSLMode.ACME)
        {
            return;
        }

        // Binding the site to the chosen certificate.
        SslId = value.Id.ToString(CultureInfo.InvariantCulture);
        SslCertPath = value.CertFile;
        SslKeyPath = value.CertKeyFile;
    }

    /// <summary>An ACME site's certificate is the certificates row named by <see cref="SslId"/>.</summary>
    private void ResolveAcmeCertificate()
    {
        if (SslMode != SSLMode.ACME)
        {
            return;
        }

        if (!long.TryParse(SslId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sslId) || sslId <= 0)
        {
            AcmeCertificateItem = null;
            return;
        }

        if (AcmeCertificateItem?.Id == sslId)
        {
            return;
        }

        try
        {
            AcmeCertificateItem = DatabaseHelper.GetCertificateById(sslId);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Reading certificate {sslId} of site '{Name}' failed: {ex.Message}",
                nameof(ResolveAcmeCertificate), @"Models/Sites/WebsiteNavItemModel.cs");
            AcmeCertificateItem = null;
        }
    }

    private VersionItem? FindPhpVersionItem(string phpVersion)
    {
        if (string.IsNullOrWhiteSpace(phpVersion))
        {
            return null;
        }

        try
        {
            return DatabaseHelper.GetSelectedPhpVersionForWebsite(phpVersion);
        }
        catch (Exception ex)
        {
            DebugLog.Log($"Reading PHP version '{phpVersion}' of site '{Name}' failed: {ex.Message}",
                nameof(FindPhpVersionItem), @"Models/Sites/WebsiteNavItemModel.cs");
            return null;
        }
    }

    private static CorsModel ParseCors(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new CorsModel();
        }

        try
        {
            return JsonSerializer.Deserialize<CorsModel>(json) ?? new CorsModel();
        }
        catch (JsonException ex)
        {
            DebugLog.Log($"Invalid CORS settings '{json}': {ex.Message}", nameof(ParseCors),
                @"Models/Sites/WebsiteNavItemModel.cs");
            return new CorsModel();
        }
    }

    private static DateTime ParseDate(string? value)
    {
        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : DateTime.Now;
    }
}
