using System.Text;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Helpers
{
    /// <summary>The demo website's welcome page.</summary>
    public static class HtmlRenderer
    {
        /// <summary>Writes index.html with the given lines into the demo website's root folder.</summary>
        public static void GenerateWelcomePage(StringBuilder body)
        {
            var root = Path.Combine(AppSettings.basePath, Constant.WWW_PATH, Constant.DEFAULT_ROOT_PATH);
            Directory.CreateDirectory(root);
            File.WriteAllText(Path.Combine(root, "index.html"),
                $"<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>{Constant.VELRANO_WEBSITE_NAME}</title></head>\n<body>\n{body}</body>\n</html>\n");
        }
    }
}
