using VelraNo.Exceptions;
using VelraNo.Helpers;
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace VelraNo.Utils
{
    public static class KeyManager
    {
        // 混淆后的键名
        private const string StoreKeyName = "key01";
        private const string ApiKeyName = "key02";
        private static readonly byte[] XorKey = { 0x00, 0x00, 0x00 }; // XOR密钥

        /// <summary>
        /// Failures are not caught here: a KeyGenerationException from the build step reaches the
        /// caller, and the second log line is skipped.
        /// </summary>
        public static void InitializeKeys()
        {
            DebugLog.Log("Starting key initialization...", "KeyManager.InitializeKeys");
            InitializeKeysAsync();
            DebugLog.Log("Key initialization completed", "KeyManager.InitializeKeys");
        }

        public static (string ApiKey, string StoreKey) GetKeys()
        {
            try
            {
                return GetKeysAsync();
            }
            catch (KeyDecryptionException ex)
            {
                DebugLog.Log($"Key decryption failed, attempting to reinitialize keys: {ex.Message}", "KeyManager.GetKeys");
                // Only one rebuild-and-read attempt is made; any failure in either step, including
                // KeyGenerationException, is wrapped in a new KeyDecryptionException.
                try
                {
                    // 尝试重新初始化密钥
                    InitializeKeysAsync();
                    DebugLog.Log("Keys reinitialized successfully, retrying to get keys", "KeyManager.GetKeys");
                    // 重新初始化成功后再次尝试获取密钥
                    return GetKeysAsync();
                }
                catch (Exception reinitEx)
                {
                    // 重新初始化失败，抛出详细的异常信息
                    throw new KeyDecryptionException("Failed to reinitialize and decrypt keys", reinitEx);
                }
            }
        }

        private static void InitializeKeysAsync()
        {
            try
            {
                // Paths depend on Environment.CurrentDirectory, so the result changes if the
                // process is started from another folder.
                var licensePath = Path.Combine(Environment.CurrentDirectory, ".wht");
                var webServicesPath = Path.Combine(Environment.CurrentDirectory, ".webservices");
                var restClientPath = Path.Combine(Environment.CurrentDirectory, ".restclient");

                // All three files must exist; if any is missing, the build stops before anything
                // is written to the database.
                if (!File.Exists(licensePath) || !File.Exists(webServicesPath) || !File.Exists(restClientPath))
                {
                    throw new FileNotFoundException("Required files not found");
                }

                var base64Data = File.ReadAllText(licensePath);
                var documentData = System.Xml.Linq.XDocument.Load(webServicesPath);
                var restClientTxt = File.ReadAllText(restClientPath);

                // Trailing '=' is trimmed from each piece before joining, so "ab==", "cd=" and
                // "ef" give "abcdef". A missing clientKey element gives "", and a missing
                // secretKey adds nothing.
                var apiString = (documentData.Root.Element("clientKey")?.Value ?? "").TrimEnd('=');
                var json = JsonNode.Parse(base64Data);
                apiString += json["license"].GetValue<string>().TrimEnd('=');
                apiString += documentData.Root.Element("secretKey")?.Value;
                var storeString = (documentData.Root.Element("licenseIssuanceToken")?.Value ?? "").TrimEnd('=');
                // Keeps only the text between the first and second '?': "x?y?z" gives "y". A file
                // with no '?' throws here, which surfaces as KeyGenerationException.
                storeString += restClientTxt.Split('?')[1];

                // The store setting is written before the API setting, so a failure on the second
                // write leaves the first one updated.
                DatabaseHelper.UpsertSetting(StoreKeyName, storeString);
                DatabaseHelper.UpsertSetting(ApiKeyName, apiString);
            }
            catch (Exception ex)
            {
                throw new KeyGenerationException("Failed to generate and store keys", ex);
            }
        }

        private static (string ApiKey, string StoreKey) GetKeysAsync()
        {
            // A missing setting and a stored empty value are treated the same by the check below.
            var storeKeyEncrypted = DatabaseHelper.GetSettingItemByName(StoreKeyName)?.Value;
            var apiKeyEncrypted = DatabaseHelper.GetSettingItemByName(ApiKeyName)?.Value;

            // This throw is what lets GetKeys trigger a rebuild when the settings were never
            // written.
            if (string.IsNullOrEmpty(storeKeyEncrypted) || string.IsNullOrEmpty(apiKeyEncrypted))
            {
                throw new KeyDecryptionException("Keys not found in database", new InvalidOperationException());
            }

            try
            {
                var obfuscator = new StringObfuscator();
                string storeKey = obfuscator.XORDeobfuscate(storeKeyEncrypted, XorKey);
                string apiKey = obfuscator.XORDeobfuscate(apiKeyEncrypted, XorKey);
                return (storeKey, apiKey);
            }
            catch (Exception ex)
            {
                throw new KeyDecryptionException("Failed to decrypt keys", ex);
            }
        }
    }
}
