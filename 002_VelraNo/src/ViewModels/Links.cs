namespace VelraNo.ViewModels
{
    /// <summary>The acme.sh DNS-API documentation page of each DNS provider (AddCertificateViewModel.OpenDocument).</summary>
    public static class Links
    {
        public const string AcmeProxyDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_acmeproxy";
        public const string AliDnsDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_ali";
        public const string AwsDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_aws";
        public const string AzureDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_azure";
        public const string CloudflareDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_cf";
        public const string CpanelDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_cpanel";
        public const string DesecDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_desec";
        public const string DinahostingDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_dinahosting";
        public const string IspConfigDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_ispconfig";
        public const string GandiDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_gandi_livedns";
        public const string GcoreDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_gcore";
        public const string GodaddyDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_gd";
        public const string HuaweicloudDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_huaweicloud";
        public const string HetznerDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_hetzner";
        public const string LinodeDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_linode_v4";
        public const string NamecheapDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_namecheap";
        public const string SpaceshipDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_spaceship";
        public const string TencentcloudDocsLink = "https://github.com/acmesh-official/acme.sh/wiki/dnsapi#dns_tencent";
    }
}
