/*
 * Opens web addresses with the system's default handler, including an upgrade page tied to the
 * current user's id.
 */
using System.Diagnostics;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Helpers {
    public static class UriHelper {        
        public static void OpenUriByUrl(string url) {
            try {
                // Shell execute lets the operating system pick the handler for the URL. Failures
                // are logged, not thrown.
                Process.Start(new ProcessStartInfo {
                    FileName = url,
                    UseShellExecute = true
                });
            } catch (Exception e) {
                DebugLog.Log("AIAssistantService::OpenUriByUrl 发生错误：" + e.Message);
            }
        }

        public static void OpenUpgradeUrl()
        {
            // With a null Uid, the hash is taken of "TrialUser" while the uid parameter stays
            // empty, giving "uid=&md5=" plus that hash.
            string md5Uid = RsaOaepHelper.Md5Hash(AppSettings.Instance.Uid ?? "TrialUser");
            string urlArg = "uid=" + AppSettings.Instance.Uid + "&md5=" + md5Uid;
            OpenUriByUrl(VelraNoService.VELRANO_API_URL + "ServPackHub/redirect-upgrade?"+ urlArg + VelraNoService.RAND_NUM);
        }
    }
}
