using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using VelraNo.Utils;

namespace VelraNo.Helpers
{
    public static class ImageHelper
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// Downloads the image at <paramref name="url"/> (http/https) and decodes it; null when there is no URL,
        /// the download fails or the data is not an image.
        /// </summary>
        public static async Task<Bitmap?> LoadFromWeb(string? url)
        {
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                return null;
            }

            try
            {
                byte[] data = await Http.GetByteArrayAsync(uri);
                using var stream = new MemoryStream(data);
                return new Bitmap(stream);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Image download failed for {uri.Host}: {ex.GetType().Name}", "ImageHelper.LoadFromWeb");
                return null;
            }
        }
    }
}
