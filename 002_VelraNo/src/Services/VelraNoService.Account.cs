namespace VelraNo.Services
{
    /// <summary>
    /// Piece of <c>VelraNoService</c> used by the account links (<see cref="VelraNo.Helpers.UriHelper.OpenUpgradeUrl"/>).
    /// Other pieces of this shared class hold the service names (Nginx, Caddy, ...).
    /// </summary>
    public static partial class VelraNoService
    {
        /// <summary>The account API base URL with a trailing slash (override: VELRANO_API_URL, see <see cref="AppSettings.ApiBaseUrl"/>).</summary>
        public static string VELRANO_API_URL => AppSettings.ApiBaseUrl.TrimEnd('/') + "/";

        /// <summary>A random query argument appended to browser links so that no cached page is shown.</summary>
        public static string RAND_NUM => "&rand=" + Random.Shared.Next(100000, 1000000);
    }
}
