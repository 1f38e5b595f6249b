namespace VelraNo.Models;

// Site enums. The sites table stores them as their numbers (web_protocol, website_type,
// web_server_type, php_rewrite_rule, ssl_mode), so the numbers must not change.
// Alias members keep the other spellings the callers use.

/// <summary>
/// Web server a site runs on. DEFAULT (= default(WebServerType)) follows the global web server setting.
/// </summary>
public enum WebServerType
{
    DEFAULT = 0,
    NGINX = 1,
    APACHE = 2,
    CADDY = 3,

    Default = DEFAULT,
    Unspecified = DEFAULT
}

/// <summary>
/// Protocols a site listens on.
/// </summary>
public enum HostProtocolType
{
    Http = 0,
    Https = 1,
    HttpHttps = 2,

    HTTP = Http,
    HTTPS = Https
}

/// <summary>
/// Kind of site. Row ID 1 (the default service site) is stored as 2 = Rproxy.
/// </summary>
public enum WebsiteType
{
    Php = 0,
    Static = 1,
    Rproxy = 2,
    Redirect = 3,

    PHP = Php
}

/// <summary>
/// Where a site's certificate comes from: the app's own CA (issued locally), files the user picks, or ACME.
/// </summary>
public enum SSLMode
{
    VelraNo_CA = 0,
    Custom = 1,
    ACME = 2,

    Internal = VelraNo_CA,
    Auto = VelraNo_CA,
    Locally_signed = VelraNo_CA
}

/// <summary>
/// Built-in PHP rewrite rules (frameworks). None and PHP add no rewrite; PHP with a
/// <c>PhpRewriteRuleName</c> marks a rule template chosen by name.
/// No alias members here: callers enumerate the values and use the names as rule names.
/// </summary>
public enum PhpRewriteRule
{
    None = 0,
    PHP = 1,
    Laravel,
    Symfony,
    ThinkPHP,
    CodeIgniter,
    Yii2,
    WordPress,
    Drupal,
    Joomla,
    Typecho,
    Grav,
    CraftCMS,
    Statamic,
    Magento,
    Shopware,
    PrestaShop,
    OpenCart,
    DiscuzQ,
    DiscuzX,
    Flarum,
    PhpBB,
    MediaWiki,
    DokuWiki,
    Nextcloud,
    Moodle,
    SuiteCRM,
    Matomo,
    Friendica,
    YOURLS,
    Showkase
}

/// <summary>
/// Outcome of saving a site (HostManager, the bridge).
/// </summary>
public enum WebsiteSaveStatus
{
    Ok = 0,
    CertGenFailed,
    VipRequired,
    AcmeCertNotSelected,
    ReloadFailed,
    AlreadyExists
}
