namespace VelraNo.Services
{
    /// <summary>
    /// Texts and literals HostManager names through its resource class (the resource data is not in the tree):
    /// separators, column values of the sites/certificates rows, log titles.
    /// </summary>
    public static class Lang
    {
        public const string Separator_Empty = "";
        public const string Separator_Comma = ",";

        // sites.starred and sites.redirect_code values
        public const string Common_Yes = "Yes";
        public const string Common_No = "No";
        public const string Common_302 = "302";
        public const string WebsiteDetail_RedirectCodePermanent = "301";

        // site value prefix of a custom rewrite rule ("custom/<server>_<name>", RewriteRuleSeeds.SiteValuePrefix)
        public const string WebsiteDetail_RewriteRule_Acme = "custom";

        // certificates row of a site certificate issued by the app's CA (as PostInstall records one)
        public const string Server_SslCertIssuer = "VelraNo CA";
        public const string Certificate_UsagePurpose_Online = "website";
        public const string GeneralLoading_StatusReady = "self-signed";
        public const string Server_VelraNoManaged = "velrano";
        public const string WebsitePage_Certificate_Yellow = "Bad";

        // log titles and lines
        public const string Common_Error = "Error";
        public const string WebsitePage_PageTitle = "Websites";
        public const string WebsitePage_DeleteSSLCertTitle = "Delete SSL certificate";
        public const string WebsitePage_UpdateHostsContentTitle = "Update hosts";
        public const string WebsitePage_UpdateHostsContentSuccess = "The hosts file was updated with the sites' domains.";
        public const string WebsiteDetail_SiteFilesTitle = "Site files";
    }
}
