using VelraNo.Helpers;

namespace VelraNo.Utils
{
    public static partial class ProcessManager
    {
        // Opens the URL in the default browser
        public static void OpenUrlInBrowser(string url)
        {
            UriHelper.OpenUriByUrl(url);
        }
    }
}
